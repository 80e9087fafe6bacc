// Stand-in for UnityEngine.RectTransform: anchored position on the local position (centred anchors), size kept.
namespace UnityEngine {
    public partial class RectTransform {
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }
}
