/*
 * Base class for condition tasks; it caches only the character accessor in OnAwake, since the
 * conditionals read state and send no commands.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	public class MightyAIConditional : Conditional
	{
		protected ICharacterAIAccessor m_characterAccessor;

		public MightyAIConditional() : base()
		{
		}

		public override void OnAwake()
		{
			m_characterAccessor = gameObject.GetComponent<ICharacterAIAccessor>();
		}
	}
}
