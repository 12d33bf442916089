/*
 * Base class for the action tasks. In OnAwake it fetches the character accessor from the game
 * object and then the commands receiver from that accessor. Subclasses that override OnAwake must
 * call base.OnAwake before using either field.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	public class MightyAIAction : Action
	{
		protected CommandsReceiver m_commandsReceiver;
		protected ICharacterAIAccessor m_characterAccessor;

		public MightyAIAction() : base()
		{
		}

		public override void OnAwake()
		{
			m_characterAccessor = gameObject.GetComponent<ICharacterAIAccessor>();
			m_commandsReceiver = m_characterAccessor.GetCommandsReceiver();
		}
	}
}
