// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent) and UnityEngine.EventSystems
// (pointer handlers, PointerEventData, EventSystem).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners added in code are not serialized, so a clone of its owner starts without them.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        /// <summary>
        /// Takes no note of the event system and holds no pointer state, unlike Unity's
        /// PointerEventData, which carries position, button and more.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// The first enabled EventSystem on an active object.
        /// </summary>
        public static EventSystem current => FindObjectsOfType<EventSystem>(false).FirstOrDefault(e => e.enabled);

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object, while Unity also sends deselect and select events to the
        /// handlers.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
