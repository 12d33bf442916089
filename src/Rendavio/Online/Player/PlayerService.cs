/*
 * Scene-level singleton whose Awake calls Init and whose OnDestroy calls Release. Its resource
 * methods forward directly to the RendezVous service reached through WelroLor.OnlineMainProcess
 * and return that service's pending results unchanged.
 */
using Rendavio.Online;
using Rendavio.Online.OMS;
using SimpleJSON;

using UnityEngine;
using Facebook.Unity;

using Rendavio.Online.RendezVous;

namespace Rendavio.Online.Player
{
    public sealed class PlayerService : SingletonMonoBehaviour<PlayerService>, ILogger, IService
    {
        protected override bool CrashOnAutoInit { get { return false; } }

        /// <summary>
        /// Looked up on every access rather than stored.
        /// </summary>
        public RendezVousService RendezVous { get { return WelroLor.OnlineMainProcess.RendezVous; } }

        // indirect access & logging
        public string LogPrefix { get { return "[PlayerService]"; } }

        public void Update() { }

        public void Init()
        {
        }



        public void Release() { }



        protected override void Awake()
        {
            // Base Awake runs first so the singleton is set up before Init.
            base.Awake();
            Init();
        }



        public override void OnDestroy()
        {
            base.OnDestroy();
            Release();
        }

        #region RendezVous service

        public AsyncValue<JSONClass> GetEnergyRefillCost()
        {
            return WelroLor.OnlineMainProcess.RendezVous.GetEnergyRefillCost();
        }

        public AsyncValue<JSONClass> ConsumeResource(ResourceType resourceType, int resourceAmount)
        {
            return WelroLor.OnlineMainProcess.RendezVous.ConsumeResource(resourceType, resourceAmount);
        }

        public AsyncValue<JSONClass> RefillResource(ResourceType resourceType, int? resourceAmount = null)
        {
            return WelroLor.OnlineMainProcess.RendezVous.RefillResource(ResourceType.energy, resourceAmount);
        }
        
        #endregion RendezVous service
    }
}
