/*
 * Watches this character every frame for one chosen tutorial condition and fires a one-shot
 * callback the first time it holds. A caller registers a callback together with a state, and the
 * state picks which check method becomes the per-frame watcher. Update runs that watcher while it
 * is set. When the check succeeds, both the watcher and the callback are cleared before the
 * callback runs. Only one watch is held at a time, so registering again replaces the previous
 * callback and check.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public sealed class MightyTutorialCharacterWatcherComponent : MonoBehaviourExtended
	{
		public enum TutorialCharacterState
		{
			HasTarget,
			IsPreparingAttack,
			IsMoving,
			IsRolling,
			IsAttacking
		}

        private delegate void WatchCharacter();

        private GameCharacter m_character;
        private WatchCharacter m_callbackWatchCharacter;
        private OnTutorialMilestoneReached m_callbackMilestoneReached;

        private void Awake()
        {
			// Every check reads this reference without a null test, so the component expects a
			// GameCharacter on the same GameObject.
			m_character = this.gameObject.GetComponent<GameCharacter>();
        }

		private void Start ()
        {
			
		}

        // Update is called once per frame
        private void Update ()
        {
            if (m_callbackWatchCharacter != null)
            {
                m_callbackWatchCharacter();
            }
        }

        public void RegisterConsumableCallback(OnTutorialMilestoneReached callback, TutorialCharacterState tutorialCharacterState)
        {
            m_callbackMilestoneReached = callback;

            // A state outside these five cases keeps the previous check while the callback has
            // already been replaced.
            switch (tutorialCharacterState)
            {
                case TutorialCharacterState.HasTarget:
                    m_callbackWatchCharacter = new WatchCharacter(CheckCharacterHasTarget);
                    break;

                case TutorialCharacterState.IsPreparingAttack:
                    m_callbackWatchCharacter = new WatchCharacter(CheckCharacterIsPreparingAttack);
                    break;

                case TutorialCharacterState.IsMoving:
                    m_callbackWatchCharacter = new WatchCharacter(CheckCharacterIsMoving);
                    break;

                case TutorialCharacterState.IsRolling:
                    m_callbackWatchCharacter = new WatchCharacter(CheckCharacterIsRolling);
                    break;

                case TutorialCharacterState.IsAttacking:
                    m_callbackWatchCharacter = new WatchCharacter(CheckCharacterIsAttacking);
                    break;
            }
        }

        private void OnTutorialMilestoneReached()
        {
            // Clearing the watcher first keeps Update from reporting the same milestone again on
            // the next frame.
            m_callbackWatchCharacter = null;

            if (m_callbackMilestoneReached != null)
            {
                // The field is emptied before the call, so if the callback registers a new watch
                // from inside itself, that new callback is not wiped afterwards.
                var callback = m_callbackMilestoneReached;
                m_callbackMilestoneReached = null;
                callback();
            }
        }

        private void CheckCharacterHasTarget()
        {
            if (m_character.TargetComponent.AITarget != null)
            {
                OnTutorialMilestoneReached();
            }
        }

        private void CheckCharacterIsPreparingAttack()
        {
            if (m_character.IsPreparingSkill)
            {
                OnTutorialMilestoneReached();
            }
        }

        private void CheckCharacterIsMoving()
        {
            if (m_character.MovementComponent.IsMoving)
            {
                OnTutorialMilestoneReached();
            }
        }

        private void CheckCharacterIsRolling()
        {
            // Rolling is detected by reference equality between the current action and the
            // character's roll action.
            if (m_character.CurrentAction == m_character.RollAction)
            {
                OnTutorialMilestoneReached();
            }
        }

        private void CheckCharacterIsAttacking()
        {
            // An attack is any non-null current action that appears in the character's Attacks
            // collection.
            if (m_character.CurrentAction != null && m_character.Attacks.Contains(m_character.CurrentAction))
            {
                OnTutorialMilestoneReached();
            }
        }
	}
}
