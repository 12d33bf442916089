/*
 * Pet asset bundling visuals, VFX, animation controllers, a behavior tree, speed and radius; the
 * affix definition is serialized as a GUID string whose LoadOnDemand attribute names the
 * non-serialized AffixDefinition field.
 */
using BehaviorDesigner.Runtime;
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class PetData : MightyScriptableObject
    {
        public GameObject Visual;
        public ActionVfxData Vfx;
        public Sprite Thumbnail;

        public RuntimeAnimatorController GameAnimationController;
        public RuntimeAnimatorController MenuAnimationController;
        public ExternalBehavior ExternalBehavior;

        public float VfxScaleInMenu = 1f;

        [NonSerialized]
        public AffixDefinition AffixDefinition;
        [SerializeField]
        [LoadOnDemand("AffixDefinition")]
        private string m_affixGUID;

        // Parameters
        public float MaxSpeed = 8f;
        public float Radius = 1f;
    }
}
