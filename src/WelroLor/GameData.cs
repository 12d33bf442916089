using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class GameData : MightyScriptableObject
	{
		/// <summary>
		/// Tuning values for rolls and camera shake read by gameplay code.
		/// </summary>
		public bool DebugRollDistance;

		[Header("Roll Data")]
		/// <summary>
		/// Roll initial distance
		/// </summary>
		public float m_rollInitialDistance = 4f;

		/// <summary>
		/// Roll initial duration
		/// </summary>
		public float m_rollInitialDuration = 0.23f;

		/// <summary>
		/// Roll final distance
		/// </summary>
		public float m_rollFinalDistance = 1f;

		/// <summary>
		/// Roll final duration
		/// </summary>
		public float m_rollFinalDuration = 0.15f;

		[Header("Shake Data")]

		/// <summary>
		/// Camera shake springiness
		/// </summary>
		public float m_baseShakeDamping = 0.1f;

		/// <summary>
		/// Camera shake total duration
		/// </summary>
		public float m_baseShakeDuration = 0.2f;

		/// <summary>
		/// Camera shake percent intensity for critical hits
		/// </summary>
		public float m_baseShakeFactorCriticalHit = 0.4f;

		/// <summary>
		/// Camera shake percent intensity for regular hits
		/// </summary>
		public float m_baseShakeFactorRegularHit = 0.2f;

		/// <summary>
		/// Multiplier applied under the STR buff.
		/// </summary>
		public float m_boostFactorSTRBuff = 2f;
	}
}
