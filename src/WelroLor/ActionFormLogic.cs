/*
 * ActionFormReport carries a form's channeled flag, radius and position, which starts at the
 * origin. ActionFormLogic is the runtime base that each form asset creates. It keeps the asset and
 * an action guid that is set after construction. Subclasses implement starting, pooling, decals
 * and reset, and Abort does nothing unless overridden.
 */
using UnityEngine;


using Rendavio;

namespace WelroLor {
    public class ActionFormReport {
        public bool IsChanneled;
        public float Radius;
        public Vector3 Position = Vector3.zero;
    };

    public abstract class ActionFormLogic {
        protected ActionForm m_form;
        protected string m_actionGuid = string.Empty;
		public ActionAdditionalData ActionAdditionalData;

        public ActionFormLogic(ActionForm form) {
            m_form = form;
        }

        public void SetActionGuid(string guid) {
            m_actionGuid = guid;
        }

        public abstract void StartForm(IMightyActionSource src, ActionEffectLogic effect);

        public abstract void CreateSpawnedPrefabPools();

        public abstract void StartDecal(IMightyActionSource src, float animationDuration);

        public abstract void StopDecal();

        public abstract void Reset();

        public virtual void Abort(IMightyActionSource source, ActionEffectLogic effect) {
        }
    }
}
