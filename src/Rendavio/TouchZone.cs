using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// A zone of the screen that takes touches, given as a rectangle in screen fractions (the whole
    /// screen by default).
    /// </summary>
    public class TouchZone : MonoBehaviourExtended
    {
        [SerializeField]
        private Rect m_screenZone = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        public bool Contains(Vector2 screenPosition)
        {
            float x = screenPosition.x / Screen.width;
            float y = screenPosition.y / Screen.height;
            return x >= m_screenZone.xMin && x < m_screenZone.xMax && y >= m_screenZone.yMin && y < m_screenZone.yMax;
        }
    }
}
