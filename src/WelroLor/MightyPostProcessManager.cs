/*
 * Passes the start and per-frame update calls it is given on to its vignetting component, so the
 * caller controls when that effect starts and updates.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class MightyPostProcessManager : MonoBehaviourExtended
    {
        /// <summary>
        /// The vignetting.
        /// </summary>
        [SerializeField]
        public Vignetting m_vignetting;

        public void ManualStart()
        {
            m_vignetting.ManualStart();
        }

        public override void ManualUpdate()
        {
            m_vignetting.ManualUpdate();
        }
    }
}
