using UnityEngine;

namespace WelroLor
{
    // Parent Action Vfx data used as a base for Effect and Animation vfx data
    // VfxData seperated to effect and animation in the case that future effect / animation type specific data is needed later on 
    [System.Serializable]
    public class ActionVfxData
    {
        public GameObject m_fxObject = null;
        public bool m_isAttached = true;
        public string m_boneName;
        public bool m_useCustomStartColor = false;
        public Color m_startColor = Color.white;
    }

    // Effect Action Vfx data
    [System.Serializable]
    public class EffectVfxData : ActionVfxData
    {
        public bool m_cameraOriented = false;
        /// <summary>
        /// These timestamps are limited to the 0..1 range in the inspector.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float m_startTimeStamp = 0.0f;
        [Range(0.0f, 1.0f)]
        public float m_endTimeStamp = 0.0f;
    }

    // Animation Action Vfx data
    [System.Serializable]
    public class AnimationVfxData : ActionVfxData
    {
        public bool m_useCharacterRotation = false;
    }

    // Prepare Vfx Data
    [System.Serializable]
    public class PrepareVfxData : ActionVfxData
    {
        public PrepareVfxType m_startDuringAnim;
    }
}
