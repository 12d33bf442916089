/*
 * Abstract ScriptableObject base for the affliction effect assets. It stores the shared duration,
 * VFX prefab and attach bone, and each subclass reports its AfflictionType and builds its runtime
 * IAffliction.
 */
using Mighty.Tools;
using UnityEngine;

namespace WelroLor
{
    public abstract class AfflictionEffectData : ScriptableObject
    {
        public bool m_IsSourceSpecific;

        [FormulaVariable("AfflictEffect_Duration", "Affliction duration")]
        public float m_Duration = 1f;

        public GameObject m_VfxPrefab;

        public AfflictionBone m_AfflictionBone;

        public abstract AfflictionType GetAfflictionType();

        public abstract IAffliction GenerateAffliction(AfflictionData afflictionData);
    }
}
