using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// This is intended to be use when rotating an object around itself.
	/// </summary>
	[Serializable]
	public class MightyRotationController : IControllable
	{
		/// <summary>
		/// This interface is needed by the controller to know how to rotate the target.
		/// </summary>
		public interface IMRCTarget
		{
			void StartControlledRotation();
			void RotateAroundUp(float angle);
			void StopControlledRotation();
		}
		
		[NonSerialized]
		private IMRCTarget m_controlledTarget = null;

		public IMRCTarget ControlledTarget
		{
			get
			{
				return m_controlledTarget;
			}
			// Assigning a target stops the old one first, then starts the new one, and drops any
			// touch in progress.
			set
			{
				// Stop rotation current target
				if (m_controlledTarget != null)
				{
					m_controlledTarget.StopControlledRotation();
				}

				m_controlledTarget = value;

				if (m_controlledTarget != null)
				{
					m_controlledTarget.StartControlledRotation();
				}
				
				ResetInputs();
			}
		}

		#region Rotation data
		
		[SerializeField]
		private float m_acceleration = 1000f;

		[SerializeField]
		private float m_deceleration = 2000f;
		
		// -1 to move avatar in the same direction as the swipe
		// +1 to move world in the same direction as the swipe
		private float m_orientationSign = -1f;

		#endregion

		#region Inputs

		private bool m_isControlling = false;

		private int m_currentControlInput = 0;
		private float m_lastInputX = 0f;

		#endregion

		/// <summary>
		/// This should be called in the frame update to update the target's rotation
		/// </summary>
		public void ManualUpdate()
		{
			if (ControlledTarget == null)
			{
				return;
			}

			float deltaTime = Time.deltaTime;

			// A swipe this frame adds to the speed; with no swipe the speed decays toward zero.
			if (Mathf.Abs(m_move) > 0f)
			{
				// Dividing the pixel delta by deltaTime turns it into a per-second rate, then it
				// is scaled by screen width so the same swipe fraction gives the same spin on any
				// resolution.
				float acceleration = m_move / deltaTime;
				m_move = 0f;

				acceleration *= Mathf.Deg2Rad * m_orientationSign * m_acceleration / Screen.width;

				m_speed += acceleration;
			}
			else
			{
				// When the speed flips sign it is clamped to zero, so deceleration stops the spin
				// instead of reversing it. Mathf.Sign(0) is 1, so zero speed stays at zero.
				float sign = Mathf.Sign(m_speed);
				m_speed += sign * -1 * m_deceleration * deltaTime;

				if (Mathf.Sign(m_speed) != sign)
				{
					m_speed = 0;
				}
			}

			m_controlledTarget.RotateAroundUp(m_speed * deltaTime);
		}
		
		/// <summary>
		/// Accumulates horizontal movement since the last frame; ManualUpdate consumes and clears
		/// it.
		/// </summary>
		private void OnMoved(float x)
		{
			float deltaMove = x - m_lastInputX;
			m_lastInputX = x;

			m_move += deltaMove;
		}
		
		private float m_move = 0f;
		private float m_speed = 0f;

		#region IControllable implementation

		public bool IgnoreUI
		{
			get { 
				return false;
			}
		}

		public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
		{
			// Only the first touch drives the rotation; other touches are ignored until it is
			// released.
			if (m_isControlling)
			{
				return;
			}
			
			if (ControlledTarget == null)
			{
				return;
			}

			m_isControlling = true;

			m_currentControlInput = inputId;
			m_lastInputX = position.x;
		}

		public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
		{
			if (! m_isControlling)
			{
				return;
			}
			
			if (m_currentControlInput != inputId)
			{
				return;
			}
		}

		public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
		{
			if (! m_isControlling)
			{
				return;
			}
			
			if (m_currentControlInput != inputId)
			{
				return;
			}

			OnMoved(position.x);
		}

		public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
		{
			if (! m_isControlling)
			{
				return;
			}
			
			if (m_currentControlInput != inputId)
			{
				return;
			}

			// The final position is applied before releasing so the last bit of the swipe still
			// adds spin.
			OnMoved(position.x);
			ResetInputs();
		}

		public void ResetInputs()
		{
			m_isControlling = false;
		}

		#endregion
	}
}
