/*
 * Effect assets for healing, movement alteration, shields, spawning and teleporting; each one
 * creates its matching logic object. MovementEffectData is the value passed to targets for
 * movement changes, with equality over all six fields. MovementEffect produces a copy of it scaled
 * by the effect's power and duration ratios.
 */
using System.Collections.Generic;

using UnityEngine;

using Rendavio;
using Mighty.Tools;


namespace WelroLor {
    [System.Serializable]
    public class HealEffect : ActionEffect {
        [FormulaVariable("HealEffect_HealParametersValue", "Valeur du soin")]
        public float m_HealParametersValue = 0f;
        public HealParametersType m_HealParametersType = HealParametersType.Relative;


        public HealEffect() {            
        }

        
        public override ActionEffectLogic CreateActionEffectLogic() {
            return new HealEffectLogic(this);
        }
    }

    [System.Serializable]
    public struct MovementEffectData {
        public bool IsRelative;
        public float Value;
        public float Duration;
        public PoolableComposedVfx Vfx;
        public bool Infinite;
        public bool IsSilentBuff;

        /// <summary>
        /// Infinite and IsSilentBuff start false; the other four fields come from the arguments.
        /// </summary>
        public MovementEffectData(bool isRelative, float value, float duration, PoolableComposedVfx vfx) {
            IsRelative = isRelative;
            Value = value;
            Duration = duration;
            Vfx = vfx;
			Infinite = false;
			IsSilentBuff = false;
        }

        public MovementEffectData(MovementEffectData data) {
            IsRelative = data.IsRelative;
            Value = data.Value;
            Duration = data.Duration;
            Vfx = data.Vfx;
			Infinite = data.Infinite;
			IsSilentBuff = data.IsSilentBuff;
        }
        
        public override int GetHashCode() {
            // Multiplication binds tighter than XOR, so each field's hash is scaled by its own
            // prime before the XOR; a null Vfx contributes 0.
            return IsRelative.GetHashCode() ^ 17 * Value.GetHashCode() ^ 59 * Duration.GetHashCode() ^ 103 * (Vfx != null ? Vfx.GetHashCode() : 0) ^ 157 * Infinite.GetHashCode() ^ 251 * IsSilentBuff.GetHashCode();
        }

        public override bool Equals(object obj){
            // The argument is unboxed directly, so null or an object of another type throws
            // instead of returning false.
            MovementEffectData other = (MovementEffectData)obj;
            return other.IsRelative == IsRelative && other.Value == Value && other.Duration == Duration && other.Vfx == Vfx && other.Infinite == Infinite && other.IsSilentBuff == IsSilentBuff;
        }

        public override string ToString() {
            // Relative values are prefixed with x and additive ones with +; an infinite effect
            // prints Infinite in place of its duration in seconds.
            return string.Format("[{0}{1} Duration: {2} {3}]", IsRelative ? "x" : "+", NumberFormatter.FormatNumberMaxTwoDigits(Value), Infinite ? "Infinite" : NumberFormatter.FormatNumberMaxTwoDigits(Duration) + " seconds", IsSilentBuff ? "Silent" : "With icon");
        }
    };

    [System.Serializable]
    public sealed class MovementEffect : ActionEffect {
        /// <summary>
        /// The default is additive, value 0, one second and no VFX.
        /// </summary>
        public MovementEffectData m_MovementEffectData = new MovementEffectData(false, 0, 1, null);


        public MovementEffect() {
        }

        public override ActionEffectLogic CreateActionEffectLogic() {
            return new MovementEffectLogic(this);
        }

        /// <summary>
        /// Works on a copy, leaving the asset's data untouched. Example: Value 0.5 with PowerRatio
        /// 2 gives 1, and Duration 4 with DurationRatio 0.5 gives 2 seconds. A DurationRatio of 0
        /// or below sets Infinite regardless of the stored flag.
        /// </summary>
        public MovementEffectData GetAlteredEffectData() {
            MovementEffectData alteredEffectdata = new MovementEffectData(m_MovementEffectData);
            alteredEffectdata.Value *= PowerRatio;
            alteredEffectdata.Duration *= DurationRatio;
            alteredEffectdata.Infinite = DurationRatio <= 0;
            return alteredEffectdata;
        }
    }

    [System.Serializable]
    public class ShieldEffect : ActionEffect {
        public ShieldData m_shieldData;

        public ShieldEffect() : base() {
        }

        public override ActionEffectLogic CreateActionEffectLogic() {
            return new ShieldEffectLogic(this);
        }
    }

    [System.Serializable]
    public class SpawnData {
        public GameObject m_poolableCharacterPrefab;
        /// <summary>
        /// This offset is rotated by the spawner's rotation before being added to its position.
        /// </summary>
        public Vector3 m_localPosition;
        /// <summary>
        /// A limit of 0 or less means no cap on live spawns from this entry.
        /// </summary>
        public int m_limit;

        public SpawnData() {
        }
    }

    [System.Serializable]
    public class SpawnEffect : ActionEffect {
        public List<SpawnData> m_spawnData = new List<SpawnData>();

        public SpawnEffect() {
        }

        public override ActionEffectLogic CreateActionEffectLogic() {
            return new SpawnEffectLogic(this);
        }
    }

    [System.Serializable]
    public class TeleportEffect : ActionEffect {
        public TeleportEffect() {
        }

        public override ActionEffectLogic CreateActionEffectLogic() {
            return new TeleportEffectLogic(this);
        }
    }
}
