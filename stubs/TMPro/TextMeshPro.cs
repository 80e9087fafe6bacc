// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TMP_FontAsset): text, font and spacing kept; no mesh is built.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected Vector4 m_margin;

        /// <summary>
        /// The setter only stores the string; the real TMP_Text setter also marks the text for a
        /// new layout and mesh.
        /// </summary>
        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public virtual Vector4 margin { get => m_margin; set => m_margin = value; }

        public void UpdateFontAsset() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
