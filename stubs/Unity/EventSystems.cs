// Stand-in for Unity's EventSystems drag-and-drop interfaces (not Unity). The host plays a drag:
// OnBeginDrag and OnDrag on the dragged object, OnDrop on the object under the pointer at release,
// then OnEndDrag on the dragged object, as Unity's input module does.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public static class ExecuteEvents
    {
        /// <summary>The first object from <paramref name="start"/> up its parents with a handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject start) where T : IEventSystemHandler
        {
            for (var t = start?.transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.GetComponents<T>().Any()) return t.gameObject;
            return null;
        }

        /// <summary>Host: plays a whole drag of <paramref name="dragged"/> released over <paramref name="target"/> (null: over nothing).</summary>
        public static void Drag(GameObject dragged, GameObject target)
        {
            var handlerObject = GetEventHandler<IBeginDragHandler>(dragged) ?? GetEventHandler<IDragHandler>(dragged);
            // The pointer reaches only UI under a Canvas (GraphicRaycaster).
            if (handlerObject != null && handlerObject.GetComponentInParent<Canvas>() == null) handlerObject = null;
            if (handlerObject == null) { Debug.LogWarning($"{dragged?.name} cannot be dragged"); return; }
            var data = new PointerEventData { pointerDrag = handlerObject, position = handlerObject.transform.position };
            foreach (var h in handlerObject.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            data.position = target != null ? (Vector2)target.transform.position : data.position + new Vector2(10000, 10000);
            foreach (var h in handlerObject.GetComponents<IDragHandler>()) h.OnDrag(data);
            data.pointerEnter = target;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            var dropObject = GetEventHandler<IDropHandler>(target);
            if (dropObject != null) foreach (var h in dropObject.GetComponents<IDropHandler>()) h.OnDrop(data);
            if (handlerObject) foreach (var h in handlerObject.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        }
    }
}
