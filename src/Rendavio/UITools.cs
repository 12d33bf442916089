/*
 * Scales a RectTransform uniformly so its height matches its parent's; for example, a parent
 * height of 200 and a child height of 100 give a scale of 2 on every axis. Width is not
 * considered, and a child height of zero yields an infinite factor.
 */
using UnityEngine;

namespace Rendavio
{
    public static class UITools
    {
        public static void FitToParentHomothetically(GameObject goChild, GameObject goParent)
        {
            RectTransform rectTransformChild = goChild.GetComponent<RectTransform>();
            RectTransform rectTransformParent = goParent.GetComponent<RectTransform>();

            FitToParentHomothetically(rectTransformChild, rectTransformParent);
        }

        public static void FitToParentHomothetically(RectTransform rectTransformChild, RectTransform rectTransformParent)
        {
            float scaleFactor = rectTransformParent.rect.size.y/ rectTransformChild.rect.size.y;
            Vector3 scale = Vector3.one*scaleFactor;
            rectTransformChild.localScale = scale;
        }
    }
}
