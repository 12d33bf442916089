// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems): the current EventSystem
// with its selected object, pointer event data, the handler interfaces, and a raycast that finds the UI
// graphics under a screen point from their rectangles (there is no rendering to ask).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        // The first enabled event system on an active object.
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }

        GameObject m_Selected;
        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_Selected == selected) return;
            m_Selected = selected;
            if (selected == null) return;
            var data = new BaseEventData(this);
            foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled) h.OnSelect(data);
        }

        // The graphics under the pointer that can take rays (raycastTarget, on a canvas with a
        // GraphicRaycaster, not behind a CanvasGroup that stops rays), front-most first. Overlay
        // canvases are assumed: a rectangle's world corners are its screen corners.
        /// <summary>Whether the pointer is over a graphic that takes rays: the touch of that finger id in this frame,
        /// else the mouse.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 position = Input.mousePosition;
            for (int i = 0; i < Input.touchCount; ++i)
                if (Input.GetTouch(i).fingerId == pointerId) position = Input.GetTouch(i).position;
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, hits);
            return hits.Count > 0;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var corners = new Vector3[4];
            var hits = new List<Graphic>();
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
                foreach (Graphic g in raycaster.GetComponentsInChildren<Graphic>())
                {
                    if (!g.enabled || !g.raycastTarget || hits.Contains(g) || !CanvasGroup.AllowFrom(g.transform, group => group.blocksRaycasts)) continue;
                    g.rectTransform.GetWorldCorners(corners);
                    Vector2 p = eventData.position;
                    if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y) hits.Add(g);
                }
            // Later in the hierarchy is drawn over earlier.
            foreach (Graphic g in hits.AsEnumerable().Reverse())
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }
    }
}
