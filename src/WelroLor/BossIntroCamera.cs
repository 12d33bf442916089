/*
 * Moves the camera through a boss intro made of three chained sub-states: a scroll from the
 * current position to a point framing the enemies, a showcase that spawns the enemies one after
 * another, and a scroll back. Start must run before ManualUpdate, because it computes the travel
 * vector and enters the first sub-state. Each ManualUpdate forwards to the current sub-state's
 * Update, which writes the camera position and look target through ref parameters. Transitions go
 * through SetSubState, and the end of the scroll-out tells the game that the intro is over.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	public sealed class BossIntroCamera : AbstractBossIntroState
	{
		/// <summary>
		/// Tuning values read once by the constructor and copied into the private fields, so edits
		/// made after construction have no effect on this state.
		/// </summary>
		[Serializable]
		public class BasicBossIntroParam
		{
			public float ScrollInDuration = 1.0f;
			public AnimationCurve ScrollCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
			public float ShowcaseDuration = 1.0f;
			public Vector3 SwhocasePositionOffset = Vector3.zero;
			public AnimationCurve OffestCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
			public float ScrollOutDuration = 1.0f;
		}

		/// <summary>
		/// A sub-state is a bundle of three optional callbacks; SetSubState and UpdateSubState skip
		/// any that are null.
		/// </summary>
		private class SubFSMState
		{
			public delegate void StartSignature(ref Vector3 position, ref Vector3 target);
			public delegate void UpdateSignature(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget);

			public Action				Start;
			public UpdateSignature		Update;
			public Action				End;

			public SubFSMState(Action start = null, UpdateSignature update = null, Action end = null)
			{
				this.Start = start;
				this.Update = update;
				this.End = end;
			}
		}

		// attr
		private Camera     m_mainCameraReference;

		/// <summary>
		/// Camera position captured in Start; both scroll phases interpolate outward from it and
		/// back to it.
		/// </summary>
		private Vector3 m_startPosition;
		private Vector3 m_travellingVector;

		// in & out animation curve & duration
		private float m_scrollInDuration = 3.0f;
		private AnimationCurve m_scrollCurve;
		private Vector3 m_showcasePositionOffset;
		private AnimationCurve m_offsetCurve;

		/// <summary>
		/// Camera manager forward captured in Start; setting target to the position plus this
		/// vector keeps the view direction fixed while scrolling.
		/// </summary>
		private Vector3 m_savedForward;

		#region subFSMState

		//* sub-states
		private SubFSMState m_currentState;
		
		// state scrollIn
		private SubFSMState m_scrollInState;
		private float m_scrollInTimer;

		// state bossShowcase
		private SubFSMState m_bossShowcaseState;
		private float m_bossShowcaseTimer;

		private float m_bossShowcaseDuration = 3.0f;
		/// <summary>
		/// Index of the last enemy spawned during the showcase; -1 means none yet.
		/// </summary>
		private int m_currentEnemyDisplayIndex = -1;
		/// <summary>
		/// Enemies spawned without render during one showcase update and shown at the start of the
		/// next, or in EndBossShowcase.
		/// </summary>
		private List<Enemy> m_enemiesWaitingToBeShown = new List<Enemy>();

		// state scrollOut
		private SubFSMState m_scrollOutState;
		private float m_scrollOutTimer;

		private float m_scrollOutDuration = 2.0f;



		#endregion

		/// <summary>
		/// The manager must be a MightyCameraManager, otherwise the as-cast yields null and reading
		/// BasicIntroParameters throws.
		/// </summary>
		public BossIntroCamera(CameraManager manager, GameObject linkedEntity)
			: base(manager, linkedEntity)
		{
			this.m_mainCameraReference = manager.GetComponent<Camera>();
			var camParam = (manager as MightyCameraManager).BasicIntroParameters;

			//  in & out animation curve & duration
			this.m_scrollInDuration = camParam.ScrollInDuration;
			this.m_bossShowcaseDuration = camParam.ShowcaseDuration;
			this.m_scrollOutDuration = camParam.ScrollOutDuration;
			this.m_scrollCurve = camParam.ScrollCurve;
			this.m_showcasePositionOffset = camParam.SwhocasePositionOffset;
			this.m_offsetCurve = camParam.OffestCurve;

			this.InitializeSubState();
		}


		override public void Start(ref Vector3 newPos, ref Vector3 newTarget)
		{
			this.m_startPosition = newPos;

			// Averages the enemy positions, e.g. (0,0,0) and (4,0,2) give a middle of (2,0,1).
			Vector3 middle = Vector3.zero;
			for (int i = 0; i < this.m_enemies.Count; ++i) {
				middle += this.m_enemies[i].transform.position;
			}

			middle /= (float)this.m_enemies.Count;
			this.m_savedForward = this.m_cameraManager.transform.forward;

			Transform player = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.transform;
			
			// Keeps the camera-to-player framing around the enemies: camera (0,10,-5) and player
			// at the origin give end (2,10,-4) for the middle above.
			Vector3 offset = this.m_mainCameraReference.transform.position - player.position;
			Vector3 end = middle + offset;
			this.m_travellingVector = end - this.m_startPosition;
			
			this.SetSubState(this.m_scrollInState);
		}

		override public void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
		{
			this.UpdateSubState(linkedEntity, ref newPos, ref newTarget);
		}

		/// <summary>
		/// Stop performs no cleanup; the end-of-intro work is triggered from UpdateScrollOut
		/// instead.
		/// </summary>
		override public void Stop()
		{
		}

		// ________________________________________________for sub-fsm_____________________________________________________
		private void InitializeSubState()
		{
			this.m_scrollInState = new SubFSMState(this.StartScrollIn, this.UpdateScrollIn, null);
			this.m_bossShowcaseState = new SubFSMState(this.StartBossShowcase, this.UpdateBossShowcase, this.EndBossShowcase);
			this.m_scrollOutState = new SubFSMState(this.StartScrollOut, this.UpdateScrollOut, null);
		}

		/// <summary>
		/// Runs the outgoing state's End before the incoming state's Start, so EndBossShowcase
		/// finishes spawning before the scroll-out begins.
		/// </summary>
		private void SetSubState(SubFSMState next)
		{
			if (this.m_currentState != null && this.m_currentState.End != null) {
				this.m_currentState.End();
			}
			this.m_currentState = next;
			if (this.m_currentState.Start != null) {
				this.m_currentState.Start();
			}
		}

		/// <summary>
		/// Assumes a current state exists, which only holds once Start has run.
		/// </summary>
		private void UpdateSubState(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
		{
			if (this.m_currentState.Update != null) {
				this.m_currentState.Update(linkedEntity, ref newPosition, ref target);
			}
		}

		// ________________________________________________for sub-fsm-state_______________________________________________________
		// init
		private void StartScrollIn()
		{
			this.m_scrollInTimer = 0.0f;
		}

		private void UpdateScrollIn(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
		{
			this.m_scrollInTimer += Time.deltaTime;
			float normalizedT = Mathf.Clamp01(this.m_scrollInTimer / this.m_scrollInDuration);

			// At t = 1 with the default curves, this reaches start + travel + showcase offset.
			// UpdateBossShowcase never assigns newPosition or target.
			newPosition = this.m_startPosition
				+ this.m_travellingVector * this.m_scrollCurve.Evaluate(normalizedT)
				+ this.m_showcasePositionOffset * this.m_offsetCurve.Evaluate(normalizedT);

			target = newPosition + this.m_savedForward;
			// The switch happens on the same frame the position reaches t = 1.
			if (this.m_scrollInTimer >= this.m_scrollInDuration) {
				this.SetSubState(this.m_bossShowcaseState);
			}
		}




		public void StartBossShowcase()
		{
			this.m_bossShowcaseTimer = 0.0f;
			this.m_currentEnemyDisplayIndex = -1;
		}




		private void UpdateBossShowcase(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
		{
			// Showing last update's queue before spawning new enemies delays each enemy's render
			// by one update.
			foreach (Enemy enemyWaiting in this.m_enemiesWaitingToBeShown) {
				this.ShowEnemy(enemyWaiting);
			}
			this.m_enemiesWaitingToBeShown.Clear();

			this.m_bossShowcaseTimer += Time.deltaTime;

			// Doubling the progress reaches every enemy by half the showcase duration. With 4
			// enemies, a duration of 2 and a timer of 0.5, the progress is 0.5 and upIndex is
			// 0.5*4-1 = 1. The int cast truncates toward zero, so -0.6 becomes 0 and the first
			// enemy spawns on the first update with a positive timer.
			float enemyIndex = this.m_bossShowcaseTimer / this.m_bossShowcaseDuration * 2.0f;
			enemyIndex = Mathf.Clamp01(enemyIndex);

			int upIndex = (int)(enemyIndex * m_enemies.Count - 1.0f);
			if (upIndex > this.m_currentEnemyDisplayIndex) {
				this.m_currentEnemyDisplayIndex++;
				// Spawns every index after the last one shown, up to upIndex inclusive, so a long
				// frame can spawn several enemies at once.
				for (int i = this.m_currentEnemyDisplayIndex ; i <= upIndex ; i++) {
					Enemy enemy = this.m_enemies[i];

					this.SpawnEnemyWithoutRender(enemy);
					this.m_enemiesWaitingToBeShown.Add(enemy);
				}
				this.m_currentEnemyDisplayIndex = upIndex;
			}

			if (this.m_bossShowcaseTimer >= this.m_bossShowcaseDuration) {
				this.SetSubState(this.m_scrollOutState);
			}
		}

		/// <summary>
		/// Spawns any enemies the timer never reached and then shows every pending one immediately,
		/// so all enemies are visible before the scroll-out.
		/// </summary>
		private void EndBossShowcase()
		{
			// spawn the last enemies
			if (this.m_currentEnemyDisplayIndex < this.m_enemies.Count) {
				this.m_currentEnemyDisplayIndex++;
				for (int i = this.m_currentEnemyDisplayIndex ; i < this.m_enemies.Count ; i++) {
					Enemy enemy = this.m_enemies[i];

					this.SpawnEnemyWithoutRender(enemy);
					this.m_enemiesWaitingToBeShown.Add(enemy);
				}
			}

			foreach (Enemy enemyWaiting in this.m_enemiesWaitingToBeShown) {
				this.ShowEnemy(enemyWaiting);
			}
			this.m_enemiesWaitingToBeShown.Clear();
		}




		public void StartScrollOut()
		{
			this.m_scrollOutTimer = 0.0f;
		}

		public void UpdateScrollOut(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
		{
			this.m_scrollOutTimer += Time.deltaTime;
			// Reversing t retraces the scroll-in path back to m_startPosition; with a duration of
			// 2 and a timer of 0.5, t is 0.75.
			float normalizedT = 1.0f - Mathf.Clamp01((this.m_scrollOutTimer / this.m_scrollOutDuration));

			newPosition = this.m_startPosition
				+ this.m_travellingVector * this.m_scrollCurve.Evaluate(normalizedT)
				+ this.m_showcasePositionOffset * this.m_offsetCurve.Evaluate(normalizedT);

			target = newPosition + this.m_savedForward;
			if (this.m_scrollOutTimer > this.m_scrollOutDuration) {
				this.EndBossIntro();
			}
		}

		#region end boss intro

		// end
		private void EndBossIntro()
		{
			// Enemy animations are ended before the game is told the intro is complete and the
			// StopBossIntro signal is sent.
			this.EndEnemiesAnimations();
			
			SingletonMonoBehaviour<MightyBaseGame>.Instance.BossIntroComplete();
			SingletonMonoBehaviour<MightyBaseGame>.Instance.SetSignal(GameSignals.StopBossIntro);
		}


		#endregion
	}
}
