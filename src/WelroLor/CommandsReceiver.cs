/*
 * Relays movement, targeting, attack, skill, teleport, death and effect commands to the character
 * behind an ICharacterCommandsCallbacks. Most notifications pass straight through. Attack, skill
 * and teleport first write their action type and indices into one shared ActionParams value, then
 * hand it to the callback by reference, as the roll and revive calls also do. Because that value
 * is reused, any field a method does not assign keeps whatever the previous command left in it.
 */
using UnityEngine;

namespace WelroLor
{
	// COMMANDS RECEIVER
	public class CommandsReceiver
	{
		ICharacterCommandsCallbacks m_commandsCallback;
		ActionParams m_actionParams;

		public CommandsReceiver(ICharacterCommandsCallbacks character)
		{
			m_commandsCallback = character;
		}

		public void ManualUpdate()
		{
		}

		private void UpdateActions()
		{

		}

		private void UpdateMovement()
		{

		}

		// Notify Methods
		public void NotifyMove(Vector3 direction, float speed)
		{
			// A zero or negative speed sends nothing, so stopping has to go through
			// NotifyStopMovement rather than a zero-speed move.
			if (speed > 0.0f)
			{
				m_commandsCallback.MoveAction(direction, speed);
			}
		}

		public void NotifyTurn(Vector3 direction)
		{
			m_commandsCallback.TurnAction(direction);
		}

		public void NotifyTurnToTarget(Targetable target)
		{
			m_commandsCallback.TurnToTarget(target);
		}

		public void NotifyHold()
		{
			// Holding maps to the plain attack overload, so m_useSkillIndex is false and
			// m_skillIndex is left unchanged.
			NotifyAttack();
		}

		public void NotifyStopMovement()
		{
			m_commandsCallback.StopMovement();
		}

		public void NotifySwipe(Vector3 worldDirection)
		{
			// The roll receives m_actionParams exactly as the last action command left it; nothing
			// is written to it first.
			m_commandsCallback.StartRoll(ref m_actionParams, worldDirection);
		}

		public void NotifyAttack()
		{
			m_actionParams.m_actionType = ActionType.Attack;
			m_actionParams.m_useSkillIndex = false;
			m_commandsCallback.StartAction(ref m_actionParams);
		}

		public void NotifyAttack(int skillIndex)
		{
			m_actionParams.m_actionType = ActionType.Attack;
			m_actionParams.m_useSkillIndex = true;
			m_actionParams.m_skillIndex = skillIndex;
			m_commandsCallback.StartAction(ref m_actionParams);
		}

		public void NotifyDeath(bool playDeathAnimation)
		{
			m_commandsCallback.StartDeath(playDeathAnimation);
		}

		public void NotifyRevive()
		{
			m_commandsCallback.StartRevive(ref m_actionParams);
		}

		public void NotifySetTarget(Targetable target)
		{
			m_commandsCallback.SetTarget(target);
		}

		public bool NotifySkill(int skillIndex, bool alwaysCast = false)
		{
			// Returns whatever StartSkill answers; m_useSkillIndex is not touched here, so it
			// keeps the value set by the last attack notification.
			bool result = false;
			m_actionParams.m_actionType = ActionType.Skill;
			m_actionParams.m_skillIndex = skillIndex;
            m_actionParams.m_alwaysCast = alwaysCast;
			result = m_commandsCallback.StartSkill(ref m_actionParams);

			return result;
		}

		public void NotifyCharge(int skillIndex, float loopDuration, float speedMultiplier)
		{
			m_commandsCallback.StartCharge(skillIndex, loopDuration, speedMultiplier);
		}

		public void NotifyPrepareAction(PrepareActionType actionType, int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation, float damageNeededToCancel)
		{
			m_commandsCallback.StartPrepareAction(actionType, skillIndex, prechargeDuration, loopDuration, hasPrechargeAnimation, damageNeededToCancel);
		}

        public void NotifyPrepareTeleport(int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation, float damageNeededToCancel, Vector3 teleportPosition)
        {
            m_commandsCallback.StartPrepareTeleport(skillIndex, prechargeDuration, loopDuration, hasPrechargeAnimation, damageNeededToCancel, teleportPosition);
        }

        public void NotifyTeleport(int skillIndex, Vector3 teleportPosition)
        {
            // Teleports go through StartAction rather than a dedicated call, and m_alwaysCast is
            // cleared so an earlier forced skill cast does not carry over into the teleport.
            m_actionParams.m_actionType = ActionType.Teleport;
            m_actionParams.m_skillIndex = skillIndex;
            m_actionParams.m_teleportPosition = teleportPosition;
            m_actionParams.m_alwaysCast = false;
            m_commandsCallback.StartAction(ref m_actionParams);
        }

		public void NotifyAbortAction()
		{
			m_commandsCallback.AbortAction();
		}

		public void NotifyPlayComposedVfx(GameObject prefab, string boneName, float customDuration)
		{
			m_commandsCallback.PlayComposedVfx(prefab, boneName, customDuration);
		}
	}
}
