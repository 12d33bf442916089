/*
 * Serialized settings for an action applied directly to one target; a target set through
 * SetSpecificTarget overrides the m_target choice when the logic resolves it.
 */
using UnityEngine;

namespace WelroLor
{
	[System.Serializable]
	public class TargetForm : ActionForm
	{
        private Targetable m_specificTarget = null;

		public TargetTypes m_target;

        public Targetable SpecificTarget { get { return m_specificTarget; } }

        public override ActionFormLogic CreateActionFormLogic()
		{
            return new TargetFormLogic( this );
		}

        public void SetSpecificTarget( Targetable target )
        {
            m_specificTarget = target;
        }
    }
}
