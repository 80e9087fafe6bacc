// Stand-in for UnityEngine.EventSystems: the current EventSystem keeps the selection and sends select/deselect to handlers.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public class UIBehaviour : MonoBehaviour {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        static EventSystem() { Engine.OnReset += s_EventSystems.Clear; }

        public static EventSystem current {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            set { s_EventSystems.Remove(value); s_EventSystems.Insert(0, value); }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        void OnEnable() => s_EventSystems.Add(this);
        void OnDisable() => s_EventSystems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (m_SelectionGuard) {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) {
                m_SelectionGuard = false;
                return;
            }
            Send<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
            m_CurrentSelected = selected;
            Send<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(pointer));
            m_SelectionGuard = false;
        }

        static void Send<T>(GameObject go, Action<T> call) {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) call(handler);
        }
    }

    public class BaseEventData {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
}
