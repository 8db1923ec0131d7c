// Stand-in for Unity's event system (UnityEngine.EventSystems): the EventSystem that runs its input module
// each frame and raycasts through the enabled raycasters, pointer event data, raycast results, and
// ExecuteEvents sending pointer events to the handler components of a GameObject or its parents.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        static EventSystem()
        {
            Engine.resetters.Add(() => { systems.Clear(); raycasters.Clear(); });
        }

        // The first enabled event system; only it processes input.
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        internal static void AddRaycaster(BaseRaycaster raycaster)
        {
            if (!raycasters.Contains(raycaster)) raycasters.Add(raycaster);
        }

        internal static void RemoveRaycaster(BaseRaycaster raycaster) => raycasters.Remove(raycaster);

        protected override void OnEnable() => systems.Add(this);
        protected override void OnDisable() => systems.Remove(this);

        protected virtual void Update()
        {
            if (current != this) return;
            // Unlike Unity, no input module is updated or activated first here, and none is
            // checked for support or readiness: the first active and enabled module on this object
            // processes, and the rest are skipped.
            foreach (BaseInputModule module in gameObject.GetComponents<BaseInputModule>())
            {
                if (module.isActiveAndEnabled)
                {
                    module.Process();
                    return;
                }
            }
        }

        // Every enabled raycaster's hits: within one raycaster the higher depth (drawn on top) first, then the
        // nearest first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in raycasters.ToArray())
            {
                if (raycaster.isActiveAndEnabled) raycaster.Raycast(eventData, raycastResults);
            }
            // Unity's comparer also orders hits from different raycasters by camera depth, sort
            // and render order priority, sorting layer and sorting order. This one uses only depth
            // within one raycaster, then distance, then index.
            raycastResults.Sort((a, b) =>
                a.depth != b.depth && a.module == b.module ? b.depth.CompareTo(a.depth) :
                a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.index.CompareTo(b.index));
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
            {
                if (candidate.gameObject != null) return candidate;
            }
            return new RaycastResult();
        }

        // Exit for what the pointer left, enter for what it is now over, up to their common parent.
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (GameObject hovered in currentPointerData.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
                }
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }
            if (currentPointerData.pointerEnter == newEnterTarget) return;

            Transform common = null;
            for (Transform t = currentPointerData.pointerEnter != null ? currentPointerData.pointerEnter.transform : null; t != null && common == null; t = t.parent)
            {
                for (Transform u = newEnterTarget.transform; u != null; u = u.parent)
                {
                    if (u == t) common = t;
                }
            }
            if (currentPointerData.pointerEnter != null)
            {
                for (Transform t = currentPointerData.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }
            currentPointerData.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public abstract Camera eventCamera { get; }

        protected override void OnEnable() => EventSystem.AddRaycaster(this);
        protected override void OnDisable() => EventSystem.RemoveRaycaster(this);
    }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is ignored here, while Unity keeps it on the event data.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public Vector3 worldPosition;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, PointerEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter(e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit(e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown(e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp(e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick(e);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, e) => h.OnInitializePotentialDrag(e);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag(e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag(e);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag(e);

        // The target's active and enabled components that handle T.
        static List<T> Handlers<T>(GameObject target)
        {
            var handlers = new List<T>();
            if (target != null)
            {
                // Only MonoBehaviour components count here. Unity also sends to other components
                // that implement the handler interface, and checks the enabled state only of those
                // that are Behaviours.
                foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
                {
                    if (behaviour is T handler && behaviour.isActiveAndEnabled) handlers.Add(handler);
                }
            }
            return handlers;
        }

        // Sends the event to each handler on the target; false if it has none.
        public static bool Execute<T>(GameObject target, PointerEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Engine.Fail(e); }
            }
            return handlers.Count > 0;
        }

        // Sends the event to the first of the root and its parents that handles it, and returns that object.
        public static GameObject ExecuteHierarchy<T>(GameObject root, PointerEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            Execute(handler, eventData, callbackFunction);
            return handler;
        }

        // The first of the root and its parents that handles T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            }
            return null;
        }
    }
}
