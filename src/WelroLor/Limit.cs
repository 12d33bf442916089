/*
 * Decorator that lets its child run a limited number of times over the task's lifetime.
 * OnChildExecuted counts each finished child run and records its status, OnEnd resets the status
 * to Inactive, and CanExecute allows a new run only while the count is below m_maxExecutions.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskDescription("The Limit task will prevent the child task to execute if the number of max executions is exceeded. Will return success if execeeded or will return child status otherwise.")]
	public sealed class Limit : Decorator
	{
		public int m_maxExecutions = 1;

		private TaskStatus executionStatus;
		private int m_currentExecutions;

		public Limit () : base()
		{
		}

		public override void OnAwake()
		{
			m_currentExecutions = 0;
		}

		public override bool CanExecute()
		{
			// A Running status lets the child continue; with m_maxExecutions 1 the first run goes
			// ahead and later runs are refused.
			return (m_currentExecutions < m_maxExecutions && executionStatus == TaskStatus.Inactive) || executionStatus == TaskStatus.Running;
		}

		public override void OnChildExecuted(TaskStatus childStatus)
		{
			executionStatus = childStatus;
			m_currentExecutions++;
		}

		public override void OnEnd()
		{
			executionStatus = TaskStatus.Inactive;
		}
    }
}
