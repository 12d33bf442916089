/*
 * Gives this object a random uniform scale when it starts, after Awake forces the minimum to at
 * least 1 and the maximum to at least the minimum.
 */
using UnityEngine;

namespace Assets.Scripts.Tools.Tests
{
    public class RandomScaleBehaviour : MonoBehaviour
    {
        [HideInInspector, Range(1, 20)]
        public float MinRandomScale;
        [HideInInspector, Range(1, 20)]
        public float MaxRandomScale;

        void Start()
        {
            RandomizeScale();
        }

        public void Awake()
        {
            if(MinRandomScale <= 0)
            {
                MinRandomScale = 1f;
            }

            if(MaxRandomScale < MinRandomScale)
            {
                MaxRandomScale = MinRandomScale;
            }
        }

        public void RandomizeScale()
        {
            transform.localScale = GetRandomScale();
        }

        private Vector3 GetRandomScale()
        {
            // Both bounds are clamped to 1 again, and the single value drawn is used on all three
            // axes.
            var newScale = Random.Range(Mathf.Max(MinRandomScale, 1), Mathf.Max(MaxRandomScale, 1));
            return new Vector3(newScale, newScale, newScale);
        }
    }
}
