// Stand-in for UnityEngine.EventSystems: the current EventSystem keeps the selection; the pointer handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public class UIBehaviour : MonoBehaviour {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
        GameObject m_CurrentSelected;

        static EventSystem() { Engine.OnReset += s_EventSystems.Clear; }

        public static EventSystem current {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            set { s_EventSystems.Remove(value); s_EventSystems.Insert(0, value); }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        void OnEnable() => s_EventSystems.Add(this);
        void OnDisable() => s_EventSystems.Remove(this);

        /// <summary>
        /// This only stores the object; the real EventSystem also sends deselect and select events
        /// to the old and the new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => m_CurrentSelected = selected;
    }

    public class PointerEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}
