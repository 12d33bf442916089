/*
 * Game-specific camera manager that builds this game's camera men in fixed slots and switches
 * between them. Initialize sets the slot count, runs the base setup, creates the camera men and
 * activates the slot chosen in the inspector. The boss intro slot holds either the epic or the
 * basic intro camera, depending on the current quest data, and the same check later routes
 * StartBossIntro and the spawner notifications. The public Start methods each just select a slot.
 */
namespace WelroLor
{
    using Rendavio;
    using UnityEngine;

    public sealed class MightyCameraManager : CameraManager
    {
        [SerializeField]
        private MightyCameraMen m_initialCameraState;

        [SerializeField]
        private BossIntroCamera.BasicBossIntroParam m_basicIntroParameters;

        [SerializeField]
        private GameObject m_epicIntroPrefab;

        private BossIntroCamera m_introCameraState;

        private BossIntroEpicCamera m_introEpicCameraState;

        [SerializeField]
        private FloorOutro.FloorOutroCameraParameters m_floorOutroParameters = default(FloorOutro.FloorOutroCameraParameters);

        [SerializeField]
        private FloorIntroCamera.FloorIntroParameters m_floorIntroParameters = default(FloorIntroCamera.FloorIntroParameters);

        public MightyCameraManager()
        {
        }

        public BossIntroCamera.BasicBossIntroParam BasicIntroParameters
        {
            get
            {
                return this.m_basicIntroParameters;
            }
        }

        public GameObject EpicIntroPrefab
        {
            get
            {
                return this.m_epicIntroPrefab;
            }
        }

        public override void Initialize(GameObject linkedEntity)
        {
            this.m_nbCameraMen = 8;

            base.Initialize(linkedEntity);

            this.CreateGameCameras();

            // The second argument is true only here; the Start methods below all pass false.
            this.SetCamera((int)this.m_initialCameraState, true);
        }

        public override void CreateGameCameras()
        {
            // Kept in a local so the floor intro camera can read the game camera's current offset.
            GameCamera gamecam = new GameCamera(this, this.m_linkedEntity);

            this.AddCameraMan(gamecam, (int)MightyCameraMen.Game);
            this.AddCameraMan(new IntroCamera(this, this.m_linkedEntity), (int)MightyCameraMen.Intro);
            this.AddCameraMan(new FloorOutro(this, this.m_linkedEntity, this.m_floorOutroParameters), (int)MightyCameraMen.FloorOutro);
            this.AddCameraMan(new FloorIntroCamera(this, this.m_linkedEntity, gamecam, this.m_floorIntroParameters), (int)MightyCameraMen.FloorIntro);

            // Only one of the two boss intro cameras is created, so only one of m_introCameraState
            // and m_introEpicCameraState is assigned.
            if (this.IsEpicIntro == true)
            {
                this.m_introEpicCameraState = new BossIntroEpicCamera(this, this.m_linkedEntity);
                this.AddCameraMan(this.m_introEpicCameraState, (int)MightyCameraMen.BossEpicIntro);
            }
            else
            { 
                this.m_introCameraState = new BossIntroCamera(this, this.m_linkedEntity);
                this.AddCameraMan(this.m_introCameraState, (int)MightyCameraMen.BossIntro);
            }

            this.AddCameraMan(new OutroCamera(this, this.m_linkedEntity), (int)MightyCameraMen.Outro);
        }

        public void StartOutro()
        {
            this.SetCamera((int)MightyCameraMen.Outro, false);
        }

        private bool IsEpicIntro
        {
            get
            {
                // Evaluated again on every access, and false when there is no quest data.
                // StartBossIntro and NotifySpawnerInLastRoom need it to give the same answer as
                // when the cameras were created, so that they reach the field that was assigned.
                QuestData data = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.GetQuestData();

                if (data != null)
                {
                    return data.EpicBossIntro;
                }

                return false;
            }
        }

        public void StartBossIntro()
        {
            if (this.IsEpicIntro == false)
            {
                this.SetCamera((int)MightyCameraMen.BossIntro, false);
            }
            else
            {
                this.SetCamera((int)MightyCameraMen.BossEpicIntro, false);
            }
        }

        public void StartGame()
        {
            this.SetCamera((int)MightyCameraMen.Game, false);
        }

        public void StartFloorOutro()
        {
            this.SetCamera((int)MightyCameraMen.FloorOutro, false);
        }

        public void StartFloorIntro()
        {
            this.SetCamera((int)MightyCameraMen.FloorIntro, false);
        }

        public void StartFreeCamera()
        {
            this.SetCamera((int)MightyCameraMen.Free, false);
        }

        public GameObject InstanciateFromPrefab(GameObject source)
        {
            // Object.Instantiate clones the prefab into the scene; the epic intro camera uses this
            // for its animation object.
            return Instantiate(source);
        }

        public void NotifySpawnerInLastRoom(MightySpawner spawner)
        {
            if (this.IsEpicIntro == false)
            {
                this.m_introCameraState.NotifySpawnerInLastRoom(spawner);
            }
            else
            {
                this.m_introEpicCameraState.NotifySpawnerInLastRoom(spawner);
            }
        }

        public void NotifyFloorIntroFinished()
        {
            // Called by the floor intro camera on every update after its duration has passed,
            // switching to gameplay framing.
            this.StartGame();
        }
    }
}
