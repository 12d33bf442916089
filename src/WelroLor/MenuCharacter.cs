/*
 * A menu character the player can spin around its up axis through the rotation controller
 * interface, which then eases back to its pre-drag rotation. StartControlledRotation stores that
 * rotation, RotateAroundUp applies the drags, and StopControlledRotation starts a reset that
 * ManualUpdate advances each frame.
 */
using Rendavio;
using UnityEngine;


namespace WelroLor
{
	[SelectionBase]
	public class MenuCharacter : BaseCharacter, MightyRotationController.IMRCTarget
	{
		[SerializeField]
		private Material m_characterMaterial;
		private static float s_resetDuration = 0.8f;
		/// <summary>
		/// The inverse of the reset duration, so the timer gains deltaTime / 0.8 per frame and
		/// reaches 1 after 0.8 of accumulated deltaTime.
		/// </summary>
		private static float s_resetTimerRatio = 1f / s_resetDuration;
		private bool m_isResetingRotation;
		private float m_resetRotationTimer;
		private Quaternion m_startRotation = Quaternion.identity;

		public override bool HasEquipment => true; // menu character should have an equipped weapon
		public override bool HasShadow => false;
		public override Material CharacterMaterial => m_characterMaterial;

		public override void ManualUpdate()
		{
			base.ManualUpdate();
			UpdateMRCTarget();
		}

		public override void UnEquipSlot(GearSlot gearSlot)
		{
			base.UnEquipSlot(gearSlot);
			if(gearSlot == GearSlot.MainHand)
			{
				// Removing the main-hand weapon falls back to one-hand sword animations.
				VisualComponent.SetWeaponType(GearType.OneHandSword);
			}
		}

		public void StartControlledRotation()
		{
			// A drag that starts during a reset keeps the earlier start rotation, so the reset
			// target stays the same.
			if(m_isResetingRotation == false)
			{
				m_startRotation = transform.rotation;
			}
		}

		public void RotateAroundUp(float angle)
		{
			if(m_isResetingRotation)
			{
				// already resetting, don't keep updating the rotation
				return;
			}
			transform.rotation = transform.rotation * Quaternion.AngleAxis(angle, Vector3.up);
		}

		public void StopControlledRotation()
		{
			m_isResetingRotation = true;
			m_resetRotationTimer = 0f;
		}

		private void UpdateMRCTarget()
		{
			if(m_isResetingRotation)
			{
				m_resetRotationTimer = Mathf.Clamp01(m_resetRotationTimer + Time.deltaTime * s_resetTimerRatio);
				// Slerps from the current rotation each frame with a rising t, so the motion
				// speeds up. At t = 0.5 it covers half the remaining gap, and at 1 it snaps
				// exactly to the start rotation.
				transform.rotation = Quaternion.SlerpUnclamped(transform.rotation, m_startRotation, m_resetRotationTimer);
				if(m_resetRotationTimer >= 1f)
				{
					m_isResetingRotation = false;
					transform.rotation = m_startRotation;
				}
			}
		}

		public void ApplyTransformsToGearVisuals()
		{
		}
	}
}
