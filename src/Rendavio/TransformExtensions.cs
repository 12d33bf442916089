using UnityEngine;

namespace Rendavio
{
    public static class TransformExtensions
    {
        /// <summary>
        /// The transform as a RectTransform (UI objects), or null.
        /// </summary>
        public static RectTransform GetRectTransform(this Transform transform)
        {
            return transform as RectTransform;
        }
    }
}
