/*
 * Runs the first-dungeon primary tutorial as a state machine that walks the player through moving,
 * attacking, using a skill and dodging a boss attack, then reports completion to its owning
 * tutorial. The outer class gives the tutorial's ID, reports it ready once the MightyBaseGame
 * singleton exists, and builds the nested TutorialFSM. In each state, the enter handler registers
 * one-shot callbacks on watcher components, and those callbacks set State to move on. The watchers
 * are either game-level or MightyTutorialCharacterWatcherComponent instances added to the player,
 * an enemy or the boss. Update handlers count inactivity with TimeManager.GameDeltaTime and fall
 * back to an earlier hint state once it exceeds MaximumInactivity, while leave handlers hide the
 * UI and destroy the watchers their state added. Tuning values and character IDs come from
 * TutorialsData.Primary_FirstDungeon.
 */
namespace WelroLor
{
	using Rendavio;
	using System;
	using UnityEngine;
	
	public sealed class MightyTutorial_FirstDungeon : MightyTutorial
	{
		/// <summary>
		/// Passes both arguments to MightyTutorial; this class keeps no state of its own outside
		/// the nested machine.
		/// </summary>
		public MightyTutorial_FirstDungeon( MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting ) : base ( managerReference, shouldSkipSceneInitilizationWaiting ) { }
		
		
		public override bool IsPrimaryTutorial()
		{
			return true;
		}
		
		
		public override bool IsTutorialReady()
		{
			// The tutorial counts as ready as soon as the MightyBaseGame singleton has been
			// created.
			return SingletonMonoBehaviour< MightyBaseGame >.IsCreated();
		}
		
		
		public override int GetTutorialId()
		{
			return (int)TutorialPrimary.FirstDungeon;
		}
		
		
		protected override FlexibleFSM CreateFSM( bool shouldSkipSceneInitilizationWaiting )
		{
			return new TutorialFSM( this, shouldSkipSceneInitilizationWaiting );
		}
		
		
		/// <summary>
		/// Every handler casts the running game with "as MightyTutorialGame", so it assumes the
		/// game is one; otherwise the cast yields null and the next member access throws.
		/// </summary>
		private sealed class TutorialFSM : FlexibleFSM
		{  
			public TutorialFSM( MightyTutorial_FirstDungeon tutorialRef, bool shouldSkipSceneInitilizationWaiting )
			{
				m_tutorialRef = tutorialRef;
				// The OnEnter, OnUpdate and OnLeave handlers below are never called directly in
				// this class, so they are reached only through the states built here from
				// TutorialState.
				CreateStatesFromEnum( typeof( TutorialState ) );
				InitialState = (int) TutorialState.WaitIntroductionCompletion;
			}
			
			
			private void UpdateTimer( ref float timer )
			{
				// Accumulates game time, not Unity's unscaled time, into the given timer field.
				timer += TimeManager.GameDeltaTime;
			}
			
			
			/// <summary>
			/// Called through uiManager.m_onInputPositionRefresh from ReachEnemyPack until the game
			/// completes. It keeps a value clamped to [-m_inputOutOfPositionMax,
			/// m_inputOutOfPositionMax], raising it by one GameDeltaTime per call while the input
			/// is in the upper half of the canvas and lowering it otherwise. Example with max 1:
			/// starting from 0, one second of upper-half input reaches 1 and shows the message,
			/// then two seconds of lower-half input reach -1 and hide it again.
			/// </summary>
			public void NoticeInputPosition( Vector2 position )
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				// Scales the position component-wise into canvas units so it can be compared with
				// CanvasSize.
				var actualPosition = Vector2.Scale( position, uiManager.ScreenToCanvasFactor );
				var previous = m_inputOutOfPositionValue;
				
				if ( uiManager.CanvasSize.y * 0.5f < actualPosition.y )
				{
					m_inputOutOfPositionValue = Mathf.Min( m_inputOutOfPositionMax, m_inputOutOfPositionValue + TimeManager.GameDeltaTime );
					
					// Comparing against the previous value makes the message and tracking event
					// fire only on the call that reaches the limit, not on every later call that
					// stays clamped there.
					if ( previous < m_inputOutOfPositionMax && m_inputOutOfPositionValue >= m_inputOutOfPositionMax )
					{
						uiManager.ShowInputMessage();
						MightyTutorialTracking.SendTutorialEvent(
							MightyTutorialTracking.TutorialStep.HandPositionTutorialDisplayed,
							MightyTutorialTracking.TutorialStepType.Optional );
					}
				}

				else
				{
					m_inputOutOfPositionValue = Mathf.Max( -m_inputOutOfPositionMax, m_inputOutOfPositionValue - TimeManager.GameDeltaTime );
					
					// Mirrors the check above, so the hide fires once when the value first reaches
					// the lower limit.
					if ( previous > -m_inputOutOfPositionMax && m_inputOutOfPositionValue <= -m_inputOutOfPositionMax )
					{
						uiManager.HideInputMessage();
						MightyTutorialTracking.SendTutorialEvent(
							MightyTutorialTracking.TutorialStep.HandPositionTutorialCompleted,
							MightyTutorialTracking.TutorialStepType.Optional );
					}
				}
			}
			
			
			private void OnEnterWaitIntroductionCompletion()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				game.TutorialWatcherComponent.RegisterConsumableCallback( OnIntroductionCompleted );
			}
			
			
			private void OnIntroductionCompleted()
			{
				State = (int) TutorialState.WaitCameraIntroductionCompletion;
			}
			
			
			private void OnEnterWaitCameraIntroductionCompletion()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				// Registers on the watcher reached through TutorialModeLogic, not on
				// game.TutorialWatcherComponent as the previous state does.
				game.TutorialModeLogic.TutorialWatcherComponent.RegisterConsumableCallback( OnCameraIntroductionCompleted );
			}


			private void OnCameraIntroductionCompleted()
			{
				State = (int) TutorialState.PrepareFirstMovement;
			}
			
			
			private void OnEnterPrepareFirstMovement()
			{
				// Any TutorialState value handed to State keeps its handlers working, but
				// FindFirstEnemy must return a character for the enemy's ID in the tutorial data,
				// or AddComponent below throws on null.
				m_firstEnemy = FindFirstEnemy();
				m_firstEnemyWatcher = m_firstEnemy.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				// The enemy watcher stays alive through both FirstMovement and ReachFirstEnemy, so
				// whichever of the two is active when the enemy gets a target is the one left for
				// PrepareFirstAttack.
				m_firstEnemyWatcher.RegisterConsumableCallback( OnFirstEnemyReached, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.HasTarget );
				// PrepareFirstMovement is a pass-through state: it sets up the enemy watcher and
				// immediately moves on.
				State = (int) TutorialState.FirstMovement;
			}
			
			
			private void OnFirstEnemyReached()
			{
				State = (int) TutorialState.PrepareFirstAttack;
			}
			
			
			private GameCharacter FindFirstEnemy()
			{
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				var tutorialData = m_tutorialRef.TutorialManager.TutorialsData;
				var firstEnemy = entityManager.GetCharacter( tutorialData.Primary_FirstDungeon.FirstEnemyId );
				
				return firstEnemy;
			}
			
			
			private void OnEnterReachFirstEnemy()
			{
				// Entered from OnFirstMovementStart once the player first moves; the hint stays
				// visible until MoveDuration worth of movement has been reported.
				m_firstMovementLastInputTimer = 0;
				m_firstMovementDuration = m_tutorialRef.TutorialManager.TutorialsData.Primary_FirstDungeon.MoveDuration;
				
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				m_playerWatcher = entityManager.HumanPlayer.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				m_playerWatcher.RegisterConsumableCallback( OnMovementDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsMoving );
			}
			
			
			/// <summary>
			/// Two separate checks run here: accumulated movement hides the hint, and too long
			/// without movement falls back to FirstMovement, which shows the hint again and adds a
			/// fresh player watcher.
			/// </summary>
			private void OnUpdateReachFirstEnemy()
			{
				UpdateTimer( ref m_firstMovementLastInputTimer );
				var tutorialData = m_tutorialRef.TutorialManager.TutorialsData;
				
				// For example, with MoveDuration 2, OnMovementDone keeps subtracting frame times
				// until the value drops below 0. The hint is then hidden here, and setting the
				// value to float.MaxValue keeps this branch from running again.
				if ( m_firstMovementDuration < 0.0f )
				{
					m_firstMovementDuration = float.MaxValue;
					
					var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
					var uiManager = game.MightyTutorialUIManager;
					uiManager.HideInputMessage();
					uiManager.HideInputArea();
				}
				
				if ( m_firstMovementLastInputTimer > tutorialData.Primary_FirstDungeon.MaximumInactivity )
				{
					State = (int) TutorialState.FirstMovement;
				}
			}
			
			
			private void OnLeaveReachFirstEnemy()
			{
				// Destroys only the player watcher; the first enemy's watcher must survive so
				// OnFirstEnemyReached can still fire.
				MonoBehaviour.Destroy( m_playerWatcher );
				m_playerWatcher = null;
			}
			
			
			private void OnMovementDone()
			{
				// The movement is not over yet, re-register as asynchronous callback:
				m_firstMovementLastInputTimer = 0.0f;
				// The duration is reduced by Unity's unscaled frame time, while the inactivity
				// timer above uses TimeManager.GameDeltaTime.
				m_firstMovementDuration -= Time.unscaledDeltaTime;
				m_playerWatcher.RegisterConsumableCallback( OnMovementDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsMoving );
			}
			
			
			private void OnEnterFirstMovement()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				uiManager.ShowInputMessage();
				uiManager.ShowInputArea();
				uiManager.StartMovementTutorialAnimation();
				
				m_firstMovementLastInputTimer = 0;
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				m_playerWatcher = entityManager.HumanPlayer.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				// This watcher is one-shot: the first time the player moves, it switches to
				// ReachFirstEnemy, whose own watcher then tracks further movement.
				m_playerWatcher.RegisterConsumableCallback( OnFirstMovementStart, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsMoving );
				
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.MoveTutorialDisplayed,
					MightyTutorialTracking.TutorialStepType.Forced );
			}
			
			
			private void OnUpdateFirstMovement()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				// Refreshed every frame while the movement hint is shown.
				uiManager.MoveThumbHandler();
			}
			
			
			private void OnLeaveFirstMovement()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				// Uses the movement-specific stop call, while the attack, skill and dodge states
				// use StopTutorialAnimation.
				uiManager.StopMovementTutorialAnimation();
				
				MonoBehaviour.Destroy( m_playerWatcher );
				m_playerWatcher = null;
				
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.MoveTutorialCompleted,
					MightyTutorialTracking.TutorialStepType.Forced );
			}
			
			
			private void OnFirstMovementStart()
			{
				State = (int) TutorialState.ReachFirstEnemy;
			}
			
			
			private void OnEnterPrepareFirstAttack()
			{
				// Unlink first enemy's watcher
				MonoBehaviour.Destroy( m_firstEnemyWatcher );
				m_firstEnemyWatcher = null;
				m_firstEnemy = null;
				
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				// Clears any movement hint still shown, whether or not ReachFirstEnemy had already
				// hidden it.
				uiManager.HideInputMessage();
				uiManager.HideInputArea();
				
				// Another pass-through state that leads straight to FirstAttack.
				State = (int) TutorialState.FirstAttack;
			}
			
			
			private void OnEnterReachSecondFloor()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				// The floor callback is registered here, on entry to ReachSecondFloor, and is not
				// removed by OnLeaveReachSecondFloor.
				game.TutorialWatcherComponent.RegisterConsumableCallback( OnSecondFloorReached );
			
				m_firstAttackLastInputTimer = 0;
				// Mirrors ReachFirstEnemy: OnAttackDone subtracts frame times from AttackDuration,
				// and the hint is hidden once it goes negative.
				m_firstAttackDuration = m_tutorialRef.TutorialManager.TutorialsData.Primary_FirstDungeon.AttackDuration;
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				m_playerWatcher = entityManager.HumanPlayer.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				m_playerWatcher.RegisterConsumableCallback( OnAttackDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsAttacking );
			}
			
			
			private void OnUpdateReachSecondFloor()
			{
				UpdateTimer( ref m_firstAttackLastInputTimer );
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				
				if ( m_firstAttackDuration < 0.0f )
				{
					m_firstAttackDuration = float.MaxValue;
					
					var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
					var uiManager = game.MightyTutorialUIManager;
					uiManager.HideInputMessage();
					uiManager.HideInputArea();
				}
				
				var currentFloor = MightyBaseGame.Instance.CurrentLevel.CurrentFloor;
				// Looks up the room the player stands in on the current floor by the player's room
				// index.
				var humanPlayerRoom = currentFloor.Rooms[ entityManager.HumanPlayer.CurrentRoomIndex ];
				
				// The inactivity fallback applies only in rooms with a spawner. The timer keeps
				// running elsewhere, so a player who walks idle into a spawner room after
				// MaximumInactivity is sent back to FirstAttack on that frame.
				if ( humanPlayerRoom.HasSpawner() )
				{
					var tutorialData = m_tutorialRef.TutorialManager.TutorialsData;
				
					if ( m_firstAttackLastInputTimer > tutorialData.Primary_FirstDungeon.MaximumInactivity )
					{
						State = (int) TutorialState.FirstAttack;
					}
				}
			}
			
			
			private void OnLeaveReachSecondFloor()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				uiManager.HideInputMessage();
				uiManager.HideInputArea();
				
				MonoBehaviour.Destroy( m_playerWatcher );
				m_playerWatcher = null;
			}
			
			
			private void OnSecondFloorReached()
			{
				State = (int) TutorialState.ReachEnemyPack;
			}
			
			
			private void OnAttackDone()
			{
				// The attack is not over yet, re-register as asynchronous callback:
				m_firstAttackLastInputTimer = 0.0f;
				// Same duration accounting as OnMovementDone, driven by the IsAttacking state
				// instead of IsMoving.
				m_firstAttackDuration -= Time.unscaledDeltaTime;
				m_playerWatcher.RegisterConsumableCallback( OnAttackDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsAttacking );
			}
			
			
			private void OnEnterFirstAttack()
			{
				MightyTutorialUIManager uiManager = ( SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame ).MightyTutorialUIManager;
				
				uiManager.ShowInputMessage();
				uiManager.ShowInputArea();
				uiManager.StartAttackTutorialAnimation();
				
				m_firstAttackLastInputTimer = 0;
				
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				m_playerWatcher = entityManager.HumanPlayer.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				// The first reported attack moves on to ReachSecondFloor, where a new player
				// watcher counts further attacks.
				m_playerWatcher.RegisterConsumableCallback( OnFirstAttackStart, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsAttacking );
				
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.AttackTutorialDisplayed,
					MightyTutorialTracking.TutorialStepType.Forced );
			}		
			
			
			private void OnLeaveFirstAttack()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				uiManager.StopTutorialAnimation();
				
				MonoBehaviour.Destroy( m_playerWatcher );
				m_playerWatcher = null;
				
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.AttackTutorialCompleted,
					MightyTutorialTracking.TutorialStepType.Forced );
			}
			
			
			private void OnFirstAttackStart()
			{
				// Resets the inactivity timer before the switch, although OnEnterReachSecondFloor
				// resets it as well.
				m_firstAttackLastInputTimer = 0.0f;
				State = (int) TutorialState.ReachSecondFloor;
			}
			
			
			private void OnEnterReachEnemyPack()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				var uiManager = game.MightyTutorialUIManager;
				// From here until OnGameCompleted unsubscribes it, every input position refresh
				// feeds NoticeInputPosition.
				uiManager.m_onInputPositionRefresh += NoticeInputPosition;
				
				m_firstEnemy = FindEnemyPackLeader();
				// Reuses the m_firstEnemy fields for the pack leader, so this watcher must be
				// destroyed on leave before another enemy is assigned.
				m_firstEnemyWatcher = m_firstEnemy.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				m_firstEnemyWatcher.RegisterConsumableCallback( OnEnemyPackReached, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.HasTarget );
			}
			
			
			private void OnLeaveReachEnemyPack()
			{
				MonoBehaviour.Destroy( m_firstEnemyWatcher );
				m_firstEnemyWatcher = null;
				m_firstEnemy = null;
			}
			
			
			private void OnEnemyPackReached()
			{
				State = (int) TutorialState.ActivateSkill;
			}
			
			
			private GameCharacter FindEnemyPackLeader()
			{
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				var tutorialData = m_tutorialRef.TutorialManager.TutorialsData;
				// Looks up the leader by the EnemyPackLeaderId from the tutorial data; a missing
				// character makes the caller's AddComponent throw on null.
				var enemyPackLeader = entityManager.GetCharacter( tutorialData.Primary_FirstDungeon.EnemyPackLeaderId );
				
				return enemyPackLeader;
			}
			
			
			private void OnEnterActivateSkill()
			{
				m_firstSkillLastInputTimer = 0;
				MightyActionTrackingMarkers trackingMarkers;
				trackingMarkers.SourceType = MightyActionTrackingSourceType.Player;
				trackingMarkers.IsSkill = false;
				HumanGamePlayer humanPlayer = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance.HumanPlayer;
				// Applies the CooldownElapsedAffliction configured in the tutorial data to the
				// player at modifier scale 1.0, with tracking markers that report a player source
				// and a non-skill action.
				humanPlayer.AfflictionComponent.Afflict( SingletonMonoBehaviour< MightyTutorialManager >.Instance.TutorialsData.Primary_FirstDungeon.CooldownElapsedAffliction, new AfflictionDataModifiers( 1.0f ), humanPlayer.CurrentStats, new ActionFormReport(), trackingMarkers, 0 );
					
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				uiManager.RestoreSkillButtonVisibility();
				
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				// Watches skill slot 0; the progress callback treats a value of exactly 0 as the
				// skill being used.
				entityManager.HumanPlayer.RegisterSkillCooldownProgressWatcher( 0, OnSkillProgressChanged_Activate );
			}
			
			
			private void OnUpdateActivateSkill()
			{
				// Despite its name, this holds the index of the current floor's last room:
				// RoomCount minus one.
				int currentFloorIndex = SingletonMonoBehaviour< MightyBaseGame >.Instance.CurrentLevel.CurrentFloor.RoomCount - 1;
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				
				// Directly go to the last floor step if player reached last room
				if ( currentFloorIndex == entityManager.HumanPlayer.CurrentRoomIndex )
				{
					State = (int) TutorialState.ReachLastFloor;
					return;
				}
				
				UpdateTimer( ref m_firstSkillLastInputTimer );
				MightyTutorialsData tutorialData = m_tutorialRef.TutorialManager.TutorialsData;
				
				if ( m_firstSkillLastInputTimer > tutorialData.Primary_FirstDungeon.MaximumInactivity )
				{
					// Setting the timer to float.MinValue keeps it below the limit for the rest of
					// this state, since adding frame times to it cannot bring it back up, so the
					// skill hint and its tracking event fire at most once per entry.
					m_firstSkillLastInputTimer = float.MinValue;
					MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
					MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
					uiManager.StartSkillTutorialAnimation();
					MightyTutorialTracking.SendTutorialEvent(
						MightyTutorialTracking.TutorialStep.SkillTutorialDisplayed,
						MightyTutorialTracking.TutorialStepType.Optional );
				}
			}
			
			
			private void OnLeaveActivateSkill()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				uiManager.StopTutorialAnimation();
				
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				entityManager.HumanPlayer.UnregisterSkillCooldownProgressWatcher( 0, OnSkillProgressChanged_Activate );
			}
			
			
			private void OnSkillProgressChanged_Activate( float skillProgress )
			{
				// Uses exact equality, so progress values only near zero do not count as
				// activation.
				if ( skillProgress == 0.0f )
				{
					OnSkillActivated();
				}
			}
			
			
			private void OnSkillActivated()
			{
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.SkillTutorialCompleted,
					MightyTutorialTracking.TutorialStepType.Optional );
				State = (int) TutorialState.ReachLastFloor;
			}
			
			
			private void OnEnterActivateSkillForced()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				// This variant pauses the game and lifts skill button 0 above the overlay until
				// the player uses the skill.
				game.PauseGame_Custom();
				
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				uiManager.StartSkillForcedTutorialAnimation();
				uiManager.PositionSkillButtonOverOverlay( 0 );
				uiManager.DisablePauseButton();
				
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				entityManager.HumanPlayer.RegisterSkillCooldownProgressWatcher( 0, OnSkillProgressChanged_Forced );
			}


			private void OnUpdateActivateSkillForced()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				// Driven every frame, so the tap pointer animation moves even while the game is
				// paused.
				uiManager.UpdateTapPointerAnimation();
			}


			private void OnLeaveActivateSkillForced()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				uiManager.StopTutorialAnimation();
				// Puts back and re-enables what the enter handler changed: button position, pause
				// button and the progress watcher.
				uiManager.RestoreSkillButtonPosition( 0 );
				uiManager.EnablePauseButton();
				
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				entityManager.HumanPlayer.UnregisterSkillCooldownProgressWatcher( 0, OnSkillProgressChanged_Forced );
			}
			
			
			private void OnSkillProgressChanged_Forced( float skillProgress )
			{
				if ( skillProgress == 0.0f )
				{
					OnSkillActivated_Forced();
				}
			}
			
			
			private void OnSkillActivated_Forced()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				// Resumes the game paused in OnEnterActivateSkillForced before leaving the state.
				game.ResumeGame_Custom();
				State = (int) TutorialState.ReachLastFloor;
			}
			
			
			private void OnEnterReachLastFloor()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				// Each floor change fires this one-shot callback once; OnNextFloorReached
				// registers it again until the last floor is reached.
				game.TutorialWatcherComponent.RegisterConsumableCallback( OnNextFloorReached );
			}
			
			
			private void OnNextFloorReached()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				EmptyMightyLevel level = game.CurrentLevel;
				// Example: with 3 floors, the last index is 2. Reaching floor 1 registers the
				// callback again, and reaching floor 2 moves on to WaitBossAttack.
				int lastFloorIndex = level.Dungeon.Floors.Count - 1;
				int currentFloorIndex = level.CurrentFloorIndex;
				
				if ( currentFloorIndex == lastFloorIndex )
				{
					State = (int) TutorialState.WaitBossAttack;
				}

				else
				{
					game.TutorialWatcherComponent.RegisterConsumableCallback( OnNextFloorReached );
				}
			}
			
			
			private void OnEnterWaitBossAttack()
			{
				m_boss = FindBoss();
				m_bossWatcher = m_boss.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				// Fires when the boss starts preparing an attack, which opens the dodge hint.
				m_bossWatcher.RegisterConsumableCallback( OnBossAttackStarted, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsPreparingAttack );
			}
			
			
			private void OnLeaveWaitBossAttack()
			{
				MonoBehaviour.Destroy( m_bossWatcher );
				m_bossWatcher = null;
				m_boss = null;
			}
			
			
			private void OnBossAttackStarted()
			{
				State = (int) TutorialState.DodgeBossAttack;
			}
			
			
			private GameCharacter FindBoss()
			{
				var entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				var tutorialData = m_tutorialRef.TutorialManager.TutorialsData;
				
				GameCharacter boss = null;
				
				// Scans every registered character; if several enemies have m_isBoss set, the last
				// one in enumeration order wins.
				foreach ( var pair in entityManager.MapCharacterIDs )
				{
					var enemy = pair.Value as Enemy;
				
					if ( null != enemy && enemy.EnemyData.m_isBoss )
					{
						boss = enemy;
					}
				}
				
				if ( null == boss )
				{
					// Throws instead of returning null so that OnEnterWaitBossAttack never calls
					// AddComponent on a missing boss.
					throw new Exception( "No enemy found with m_isBoss set to true in its EnemyData" );
				}
				
				return boss;
			}
			
			
			private void OnEnterDodgeBossAttack()
			{
				// Resets the input position value to neutral here, so any value built up in
				// earlier states does not carry over into the dodge hint.
				m_inputOutOfPositionValue = 0.0f;
				m_dodgeBossAttackTimer = 0.0f;
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				uiManager.StartDodgeTutorialAnimation();
				uiManager.DisablePauseButton();
				uiManager.ShowInputArea();
				uiManager.ShowInputMessage();
				WelroLorEntitiesManager entityManager = SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance;
				m_playerWatcher = entityManager.HumanPlayer.gameObject.AddComponent< MightyTutorialCharacterWatcherComponent >();
				// A roll by the player ends the dodge state early; otherwise
				// OnUpdateDodgeBossAttack ends it after DodgeAnimationDuration.
				m_playerWatcher.RegisterConsumableCallback( OnBossAttackDodged, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsRolling );
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.DodgeTutorialDisplayed,
					MightyTutorialTracking.TutorialStepType.Forced );
			}
			
			
			private void OnUpdateDodgeBossAttack()
			{
				UpdateTimer( ref m_dodgeBossAttackTimer );
				
				// The state ends on timeout whether or not the player rolled, so it cannot block
				// the tutorial.
				if ( m_dodgeBossAttackTimer >= m_tutorialRef.TutorialManager.TutorialsData.Primary_FirstDungeon.DodgeAnimationDuration )
				{
					OnBossAttackDodged();
				}
			}


			private void OnLeaveDodgeBossAttack()
			{
				MightyTutorialGame game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				uiManager.StopTutorialAnimation();
				uiManager.EnablePauseButton();
				uiManager.HideInputArea();
				uiManager.HideInputMessage();
				// The player watcher is destroyed even if the state ended by timeout, so its
				// pending IsRolling callback cannot fire later.
				MonoBehaviour.Destroy( m_playerWatcher );
				m_playerWatcher = null;
				MightyTutorialTracking.SendTutorialEvent(
					MightyTutorialTracking.TutorialStep.DodgeTutorialCompleted,
					MightyTutorialTracking.TutorialStepType.Forced );
			}
			
			
			private void OnBossAttackDodged()
			{
				State = (int) TutorialState.WaitGameCompletion;
			}
			
			
			private void OnEnterWaitGameCompletion()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				// As in WaitCameraIntroductionCompletion, this registers on the watcher reached
				// through TutorialModeLogic.
				game.TutorialModeLogic.TutorialWatcherComponent.RegisterConsumableCallback( OnGameCompleted );
			}


			private void OnGameCompleted()
			{
				var game = SingletonMonoBehaviour< MightyBaseGame >.Instance as MightyTutorialGame;
				MightyTutorialUIManager uiManager = game.MightyTutorialUIManager;
				// Unsubscribes the handler added in OnEnterReachEnemyPack before the final state,
				// so no input messages follow completion.
				uiManager.m_onInputPositionRefresh -= NoticeInputPosition;
				
				State = (int) TutorialState.TutorialCompleted;
			}
			
			
			private void OnEnterTutorialCompleted()
			{
				// Final state: hands completion back to the owning tutorial, and no handler leaves
				// it.
				m_tutorialRef.CompleteTutorial();
			}
			
			
			// First tutorial FSM states:
			private enum TutorialState
			{
				/// <summary>
				/// State stores these values as ints, so their order fixes the numbers passed to
				/// State and InitialState.
				/// </summary>
				WaitIntroductionCompletion,
				WaitCameraIntroductionCompletion,
				PrepareFirstMovement,
				ReachFirstEnemy,
				FirstMovement,
				PrepareFirstAttack,
				ReachSecondFloor,
				FirstAttack,
				ReachEnemyPack,
				ActivateSkill,
				ActivateSkillForced,
				ReachLastFloor,
				WaitBossAttack,
				DodgeBossAttack,
				WaitGameCompletion,
				TutorialCompleted
			}


			// First tutorial FSM members:
			private MightyTutorial_FirstDungeon m_tutorialRef;
			/// <summary>
			/// Bounds NoticeInputPosition's value on both sides, in seconds of accumulated game
			/// time.
			/// </summary>
			private float m_inputOutOfPositionMax = 1.0f;
			private float m_inputOutOfPositionValue;
			private GameCharacter m_firstEnemy;
			private MightyTutorialCharacterWatcherComponent m_firstEnemyWatcher;
			private MightyTutorialCharacterWatcherComponent m_playerWatcher;
			private float m_firstMovementLastInputTimer;
			/// <summary>
			/// Counts down movement time reported by OnMovementDone; float.MaxValue marks the hint
			/// as already hidden.
			/// </summary>
			private float m_firstMovementDuration;
			private float m_firstAttackLastInputTimer;
			/// <summary>
			/// Counts down attack time in the same way, with float.MaxValue marking the attack hint
			/// as hidden.
			/// </summary>
			private float m_firstAttackDuration;
			/// <summary>
			/// float.MinValue here means the skill hint has already been shown in this state.
			/// </summary>
			private float m_firstSkillLastInputTimer;
			private GameCharacter m_boss;
			private MightyTutorialCharacterWatcherComponent m_bossWatcher;
			/// <summary>
			/// Starts at float.MinValue and is reset to 0 when DodgeBossAttack is entered, which is
			/// the only state that advances it.
			/// </summary>
			private float m_dodgeBossAttackTimer = float.MinValue;
		}
	}
}
