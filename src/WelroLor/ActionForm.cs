/*
 * Form asset holding a channeled flag, creating its runtime logic, with targeting distance zero
 * unless overridden.
 */
using UnityEngine;

namespace WelroLor {
    [System.Serializable]
    public abstract class ActionForm: ScriptableObject {
        public bool m_channeled;

        public abstract ActionFormLogic CreateActionFormLogic();
        
        public virtual float TargetingDistance {
			get {
				return 0.0f;
			}
		}
    }
}
