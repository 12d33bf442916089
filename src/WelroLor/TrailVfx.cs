/*
 * Shows a trail object by activating it and hides it by deactivating it, gated by the same VFX
 * level check as the other effects; it starts hidden and ignores color.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class TrailVfx : MonoBehaviourExtended, VfxComponentBase
    {
        #region Serialized
        public int LodLevel = 0;
        #endregion Serialized
    
        // Use this for initialization
        public void Start()
        {
            gameObject.SetActive(false);
        }

        public void SetColor(Color color)
        {
        }

        public void ActivateVFX()
        {
            if (!IsDeviceSupported())
            {
                return;
            }
            gameObject.SetActive(true);
        }

        public void EndVfx()
        {
            gameObject.SetActive(false);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// Zeroing the local position and parenting with worldPositionStays false leaves the trail
        /// exactly at the attachment's origin; Detach keeps the world position instead.
        /// </summary>
        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            // snap right away so that the subsequent update call isn't glitched (light passthrough)
            transform.localPosition = Vector3.zero;
            transform.SetParent(attachmentTransform, false);
        }

        public void Detach()
        {
            transform.SetParent(WelroLorEntitiesManager.Instance.transform, true);
        }

        public bool IsDeviceSupported()
        {
            return LodLevel <= MightyDeviceParams.Instance.VfxLodLevel;
        }
    }
}
