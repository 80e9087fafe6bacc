// Stand-in for UnityEngine.UI layout and scrolling (VerticalLayoutGroup, ScrollRect): settings and scroll position kept; nothing laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        [SerializeField] protected bool m_ReverseArrangement;

        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ScrollRect : UIBehaviour {
        float m_VerticalNormalizedPosition;

        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = value; }
    }
}
