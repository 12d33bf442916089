/*
 * Drives an epic boss introduction as a small state machine with four sub-states: fade in, zoom,
 * name display and fade out. The constructor instantiates an animation prefab and finds its camera
 * bone. While the boss and prefab animators play, the camera follows that bone. Progress is the
 * intro time in unscaled seconds divided by the intro duration, and a curve on that progress sets
 * Time.timeScale. Progress stamps from the boss's intro parameters switch from zoom to name
 * display and from name display to fade out, while fade overlay callbacks make the first and last
 * transitions; the last one restores the camera, the layers and the time scale.
 */
namespace WelroLor
{
    using System;
    using Rendavio;
    using UnityEngine;

    public sealed class BossIntroEpicCamera : AbstractBossIntroState
    {
        public const string c_cameraBoneName = "Bone_Main_Camera";

        /// <summary>
        /// Animator parameter hashes are computed once, so the SetFloat and SetTrigger calls do not
        /// hash the names each time.
        /// </summary>
        public static int s_startEpicAnimation = Animator.StringToHash("Start_Animation");

        public static int s_boss_anime_type = Animator.StringToHash("Animation_type");

        public static int s_boss_spawn = Animator.StringToHash("Spawn");

        public static int s_boss_spawnType = Animator.StringToHash("SpawnType");

        public const float c_boss_spawnType = 2f;

        private const int c_bossDisplayLayer = 14;

        /// <summary>
        /// Culling mask with only layer 14 set: 1 &lt;&lt; 14 = 16384. During name display the
        /// camera uses it to render only what sits on that layer, which is where the boss renderers
        /// are moved.
        /// </summary>
        private const int c_bossCullingMask = 1 << c_bossDisplayLayer;

        private GameObject m_animationObject;

        private BossIntroEpicHolder m_epicHolder;

        private Camera m_mainCameraReference;

        private Transform m_cameraBone;

        private Transform m_bossTransform;

        private Animator m_animator;

        private Animator m_bossAnimator;

        private Renderer[] m_bossRenderers;

        /// <summary>
        /// The camera's cullingMask bitmask, saved so OutFreeze can restore it.
        /// </summary>
        private int m_savedCameraLayer;

        /// <summary>
        /// Only one layer is saved, read from the first boss renderer, and it is restored onto
        /// every renderer.
        /// </summary>
        private int m_savedBossLayer;

        private float m_savedFOV;

        /// <summary>
        /// Starts at 1, and StartZoom also replaces a duration of 0 with 1, so the progression
        /// divisions never divide by zero.
        /// </summary>
        private float m_animationDuration = 1f;

        private float m_animationTimer;

        /// <summary>
        /// Fraction of the intro at which name display begins; m_displayNameTimeStamp holds the
        /// same point in seconds.
        /// </summary>
        private float m_displayNameProgressionStamp;

        private float m_displayNameTimeStamp;

        private float m_displayNameDuration;

        private AnimationCurve m_animationTimeFactorCurve;

        /// <summary>
        /// Progress fraction at which name display hands over to the fade out.
        /// </summary>
        private float m_fadeOutProgressionStamp;

        private SubFSMState m_currentState;

        private SubFSMState m_fadeIn;

        private SubFSMState m_zoom;

        private SubFSMState m_nameDisplay;

        private Vector3 m_topBorderOriginalPosition;

        private Vector3 m_bottomBorderOriginalPosition;

        private Vector3 m_NameOriginalPosition;

        private SubFSMState m_fadeout;

        /// <summary>
        /// Requires manager to be a MightyCameraManager; otherwise the as cast yields null and the
        /// first member access throws. The prefab instance is parented to the game singleton with
        /// worldPositionStays false and stays inactive until StartZoom.
        /// </summary>
        public BossIntroEpicCamera(CameraManager manager, GameObject linkedEntity) : base(manager, linkedEntity)
        {
            MightyCameraManager mightyCameraManager = manager as MightyCameraManager;

            this.m_animationObject = mightyCameraManager.InstanciateFromPrefab(mightyCameraManager.EpicIntroPrefab);
            this.m_animationObject.transform.SetParent(SingletonMonoBehaviour<MightyBaseGame>.Instance.transform, false);
            this.m_epicHolder = this.m_animationObject.GetComponent<BossIntroEpicHolder>();
            this.m_cameraBone = this.m_animationObject.transform.FindChild(c_cameraBoneName);
            this.m_animationObject.SetActive(false);
            this.m_animator = this.m_animationObject.GetComponent<Animator>();

            this.m_mainCameraReference = manager.GetComponent<Camera>();
            this.InitializeSubState();
        }

        /// <summary>
        /// Only enters the fade-in sub-state. Position and target are left untouched until the zoom
        /// starts updating them.
        /// </summary>
        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            this.SetSubState(this.m_fadeIn);
        }

        public override void ManualUpdate(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget)
        {
            this.UpdateSubState(linkedEntity, ref newPos, ref newTarget);
        }

        public override void Stop()
        {
        }

        private void InitializeSubState()
        {
            // Fade in and fade out have no update step, so ManualUpdate does nothing while a fade
            // runs. Their transitions come from the callbacks passed to the fade overlay.
            this.m_fadeIn = new SubFSMState(this.StartFade, null, null);
            this.m_zoom = new SubFSMState(this.StartZoom, this.UpdateZoom, null);
            this.m_nameDisplay = new SubFSMState(this.StartNameDisplay, this.UpdateNameDisplay, this.EndDisplayName);
            this.m_fadeout = new SubFSMState(this.StartFadeOut, null, null);
        }

        private void SetSubState(SubFSMState next)
        {
            // Runs the current state's End before replacing it, then the new state's Start. On the
            // very first call there is no current state, so no End runs.
            if (this.m_currentState != null && this.m_currentState.End != null)
            {
                this.m_currentState.End();
            }

            this.m_currentState = next;

            if (this.m_currentState.Start != null)
            {
                this.m_currentState.Start();
            }
        }

        private void UpdateSubState(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
        {
            // Assumes a sub-state has already been set; a ManualUpdate before Start would
            // dereference a null current state.
            if (this.m_currentState.Update != null)
            {
                this.m_currentState.Update(linkedEntity, ref newPosition, ref target);
            }
        }

        private void StartFade()
        {
            // EndInitialFade is handed to the fade as a callback, and it is what moves the intro
            // into the zoom state.
            FadeData data = new FadeData(0.25f, 0.0f, 0.25f, null, this.EndInitialFade, null, null);
            SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay.StartFade(data);
        }

        private void EndInitialFade()
        {
            this.SetSubState(this.m_zoom);
        }

        private void StartZoom()
        {
            // Spawns and shows the enemies before the boss transform is looked up below.
            this.SpawnEnemiesWithoutRender();
            this.ShowEnemies();

            this.m_animationObject.SetActive(true);

            this.m_bossTransform = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetBossTransform();
            // These renderers are moved to the display layer during name display and moved back in
            // OutFreeze.
            this.m_bossRenderers = this.m_bossTransform.GetComponentsInChildren<SkinnedMeshRenderer>();

            EnemyData data = this.m_bossTransform.gameObject.GetComponent<Enemy>().EnemyData;
            EnemyBossIntroParameters introData = data.m_introBossParameters;

            // The enum value is converted to a float for the animator's type parameter.
            float animationTypeValue = (int)introData.EpicBossIntroAnimation;

            this.m_animationObject.transform.position = this.m_bossTransform.position;
            // Places the animation object on the boss, with an extra -90 degree turn about the
            // local X axis applied after the boss rotation.
            this.m_animationObject.transform.rotation = this.m_bossTransform.rotation * Quaternion.Euler(new Vector3(-90f, 0.0f, 0.0f));
            this.m_animationObject.transform.localScale = this.m_bossTransform.localScale;

            this.m_animator.SetFloat(s_boss_anime_type, animationTypeValue);
            this.m_animator.SetTrigger(s_startEpicAnimation);

            this.m_bossAnimator = this.m_bossTransform.GetComponent<Animator>();
            // Uses the literal 2.0, which is the same value as c_boss_spawnType.
            this.m_bossAnimator.SetFloat(s_boss_spawnType, 2.0f);
            this.m_bossAnimator.SetTrigger(s_boss_spawn);

            this.m_epicHolder.BossName.text = introData.BossName;

            this.m_savedFOV = this.m_mainCameraReference.fieldOfView;
            // The current field of view is saved so OutFreeze can restore it after the intro.
            this.m_mainCameraReference.fieldOfView = this.m_epicHolder.FOV;

            this.m_animationDuration = introData.IntroDuration;

            // Guards the progression divisions in both update methods against a zero duration.
            if (this.m_animationDuration == 0f)
            {
                this.m_animationDuration = 1.0f;
            }

            this.m_animationTimer = 0.0f;

            this.m_animationTimeFactorCurve = introData.TimeFactorCurve;

            this.m_displayNameProgressionStamp = introData.DisplayNameTimeStamp;
            // Worked example: a 4 s duration and a stamp of 0.6 start name display at 2.4 s, and
            // the display window lasts 4 - 2.4 = 1.6 s.
            this.m_displayNameTimeStamp = this.m_displayNameProgressionStamp * this.m_animationDuration;
            this.m_displayNameDuration = this.m_animationDuration - this.m_displayNameTimeStamp;

            // Kept as a fraction and compared with progression, not with seconds.
            this.m_fadeOutProgressionStamp = introData.FadeOutTime;
        }

        private void UpdateZoom(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
        {
            // The camera sits at the animated bone and looks along the bone's negative forward
            // axis, with the target one unit away.
            newPosition = this.m_cameraBone.transform.position;
            target = newPosition + m_cameraBone.forward * -1;

            // Uses unscaled time because this state changes Time.timeScale itself, and the intro
            // must still advance in real seconds.
            this.m_animationTimer += Time.unscaledDeltaTime;

            // Calcul the progression
            float progression = this.m_animationTimer / this.m_animationDuration;

            // Set the time speed value
            float factor = this.m_animationTimeFactorCurve.Evaluate(progression);

            // The curve value sets the global game speed. For example, 0.1 makes gameplay run at a
            // tenth of real speed while the intro timer still counts real seconds.
            Time.timeScale = factor;

            // Transition
            if (progression >= this.m_displayNameProgressionStamp)
            {
                // Switches on the first frame at which progress reaches the stamp, so a stamp of 0
                // or less switches on the first update.
                this.SetSubState(this.m_nameDisplay);
            }
        }

        private void StartNameDisplay()
        {
            // Both values are saved before anything is changed; the culling mask is a bitmask, not
            // a layer index.
            this.m_savedCameraLayer = this.m_mainCameraReference.cullingMask;
            // Needs at least one skinned renderer under the boss; an empty array throws here.
            this.m_savedBossLayer = this.m_bossRenderers[0].gameObject.layer;

            this.m_mainCameraReference.cullingMask = c_bossCullingMask;

            for (int i = 0; i < this.m_bossRenderers.Length; ++i)
            {
                this.m_bossRenderers[i].gameObject.layer = c_bossDisplayLayer;
            }

            this.m_epicHolder.Canvas.gameObject.SetActive(true);
            this.m_epicHolder.TopBorder.gameObject.SetActive(true);
            this.m_epicHolder.BottomBorder.gameObject.SetActive(true);
            this.m_epicHolder.BossName.gameObject.SetActive(true);


            // The original local positions are captured after activation and before any offset,
            // because every later placement adds offsets to these values.
            this.m_topBorderOriginalPosition = this.m_epicHolder.TopBorder.localPosition;
            this.m_bottomBorderOriginalPosition = this.m_epicHolder.BottomBorder.localPosition;
            this.m_NameOriginalPosition = this.m_epicHolder.BossName.transform.localPosition;

            Vector3 forward = this.m_epicHolder.BossName.transform.right;
            // Puts the borders and the name at their curve start values before the first update
            // runs.
            this.PlaceUIElementAccordingToProgression(0f);
        }

        private void UpdateNameDisplay(GameObject linkedEntity, ref Vector3 newPosition, ref Vector3 target)
        {
            this.m_animationTimer += Time.unscaledDeltaTime;

            // Progress within the name display window only, clamped to 0..1. For example, timer
            // 3.2 s, stamp 2.4 s and window 1.6 s give (3.2 - 2.4) / 1.6 = 0.5.
            float nameDisplayProgression = Mathf.Clamp01((this.m_animationTimer - this.m_displayNameTimeStamp) / this.m_displayNameDuration);

            Transform backgroundTransform = this.m_epicHolder.BackgroundSliding.transform;
            Vector3 forward = backgroundTransform.right;

            // The background slides along its own right axis at SlidingSpeed units per real
            // second, regardless of the time scale.
            backgroundTransform.position = backgroundTransform.position + forward * this.m_epicHolder.SlidingSpeed * Time.unscaledDeltaTime;

            this.PlaceUIElementAccordingToProgression(nameDisplayProgression);

            newPosition = this.m_cameraBone.transform.position;
            target = newPosition + m_cameraBone.forward * -1;

            // Overall progress carries on from the zoom state, since both states share
            // m_animationTimer.
            float progression = this.m_animationTimer / this.m_animationDuration;

            // Set the time speed value
            float factor = this.m_animationTimeFactorCurve.Evaluate(progression);

            Time.timeScale = factor;

            // Transition
            if (progression >= this.m_fadeOutProgressionStamp)
            {
                // Runs on the first frame at which progress reaches the fade-out stamp. If that
                // stamp is not later than the display stamp, the fade out begins on the first
                // frame of name display.
                this.SetSubState(this.m_fadeout);
            }
        }

        private void PlaceUIElementAccordingToProgression(float progression)
        {
            // Both borders move by the same amount in opposite vertical directions. For example, a
            // curve value of 0.5 with a BorderOffset of 100 moves the top border up 50 and the
            // bottom border down 50 local units.
            float borderDisplacement = this.m_epicHolder.BorderCurve.Evaluate(progression) * this.m_epicHolder.BorderOffset;
            this.m_epicHolder.TopBorder.localPosition = this.m_topBorderOriginalPosition + Vector3.up * borderDisplacement;
            this.m_epicHolder.BottomBorder.localPosition = this.m_bottomBorderOriginalPosition - Vector3.up * borderDisplacement;

            Vector3 forward = this.m_epicHolder.BossName.transform.right;
            // The name moves along its own right axis; a curve value of 0 leaves it at its
            // original position.
            this.m_epicHolder.BossName.transform.localPosition = this.m_NameOriginalPosition + forward * this.m_epicHolder.NameOffset * this.m_epicHolder.NameCurve.Evaluate(progression);
        }

        private void EndDisplayName()
        {
        }

        private void StartFadeOut()
        {
            // OutFreeze is handed to the fade as a callback, and it performs all the restoring
            // steps.
            FadeData data = new FadeData(0.3f, 0.0f, 0.3f, null, this.OutFreeze, null, null);
            SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay.StartFade(data);
        }

        private void OutFreeze()
        {
            this.EndEnemiesAnimations();

            // The time scale is set back to 1 before the game is notified, so gameplay resumes at
            // normal speed.
            Time.timeScale = 1f;
            this.m_mainCameraReference.cullingMask = this.m_savedCameraLayer;

            for (int i = 0; i < this.m_bossRenderers.Length; ++i)
            {
                this.m_bossRenderers[i].gameObject.layer = this.m_savedBossLayer;
            }

            // Enables the boss animator; this class never disables it itself.
            this.m_bossAnimator.enabled = true;

            this.m_epicHolder.Canvas.gameObject.SetActive(false);
            this.m_mainCameraReference.fieldOfView = this.m_savedFOV;

            // The intro-complete call and the StopBossIntro signal come last, after the camera,
            // the layers and the field of view have been restored.
            SingletonMonoBehaviour<MightyBaseGame>.Instance.BossIntroComplete();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.SetSignal(GameSignals.StopBossIntro);
        }

        /// <summary>
        /// Holds the optional callbacks of one sub-state. Any of them may be null, and SetSubState
        /// and UpdateSubState check before invoking.
        /// </summary>
        private class SubFSMState
        {
            public System.Action Start;

            public UpdateSignature Update;

            public System.Action End;

            public SubFSMState(System.Action start = null, UpdateSignature update = null, System.Action end = null)
            {
                this.Start = start;
                this.Update = update;
                this.End = end;
            }

            public delegate void StartSignature(ref Vector3 position, ref Vector3 target);

            public delegate void UpdateSignature(GameObject linkedEntity, ref Vector3 newPos, ref Vector3 newTarget);
        }
    }
}
