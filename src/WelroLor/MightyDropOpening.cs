/*
 * Runs the reward-opening sequence that plays after a level or when a reward pack is waiting: it
 * takes the first reward pack in the player profile, turns its drops into gear, materials and
 * currency, shows them as cards, and saves the profile. A private state machine drives the
 * sequence, one state at a time: camera transitions, player spawn, the level-complete flow,
 * opening the chest, ejecting the cards, revealing them, and the final camera. It moves on through
 * three kinds of input: camera-animator completion callbacks (OnCameraAnimatorStateComplete),
 * named animation events (OnAnimationEvent), and the fade-out callback flag. The outer component
 * and the state machine share the card lists, the reward pack and the m_endGameDropOpening flag,
 * which picks between the level-complete path and the plain reward-pack path. ManualStart must run
 * first, because it builds the state machine that TryStartDropOpening and StartDropOpening then
 * use.
 */
using Rendavio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelroLor
{
    /// <summary>
    /// Singleton component that owns the scene references, the resolved drops and the card pool,
    /// while the nested MightyDropOpeningFSM decides what happens on each frame. It forwards manual
    /// updates and animation events to that FSM. It is registered with MightyMenuSystem as an
    /// updatable only between Initialize and Done.
    /// </summary>
    public class MightyDropOpening : SingletonMonoBehaviour<MightyDropOpening>, IAnimationEventListener, IManualUpdatable
    {
        /// <summary>
        /// Inspector-tunable curves for the card eject motion. The curves are evaluated on a 0..1
        /// normalized time, and their output is used as a lerp factor between the eject start rect
        /// and the card's slot rect.
        /// </summary>
        [System.Serializable]
        public class EjectCardAnimationParameters
        {
            public  AnimationCurve PositionCurve;
            public  AnimationCurve SizeCurve;
            public  AnimationCurve AlphaCurve;
            /// <summary>
            /// Seconds for one card to travel from EjectStart to its slot. CardEjectAnimation
            /// throws when this is zero or negative, because it divides by it.
            /// </summary>
            public  float          Duration = 1.0f;
        }

        /// <summary>
        /// State machine for one opening. Each handler moves the sequence forward by assigning
        /// State, and camera transitions hand control back through OnAnimationComplete. It keeps
        /// its own card lists for the uncast, flying, placed and revealed stages, and every card
        /// passes through those lists in that order.
        /// </summary>
        private class MightyDropOpeningFSM : FlexibleFSM
        {
            /// <summary>
            /// The enum values are the state ids passed to CreateStatesFromEnum and cast to and
            /// from State. The handlers below chain them roughly in the declared order, except
            /// WaitFadeOut, which sits between Transition_FromHome and SpawnPlayer.
            /// </summary>
            private enum DropOpeningStates : int
            {
                Initialize,
                Transition_FromHome,
                SpawnPlayer,
                Show_LevelComplete,
                Transition_Victory,
                LevelComplete,
                Transition_ZoomOnChest,
                Transition_PlaceForOpening,
                OpenChest,
                CastCards,
                PlacePlayerForOpenedChest,
                Transition_UnzoomFromChest,
                RevealCards,
                WaitInput_CardsDone,
                Transition_VictoryFinalCamera,
                Done,
                WaitFadeOut,
            }

            /// <summary>
            /// Moves one card's RectTransform from a fixed source rect to the card's own slot rect.
            /// It uses world position and local scale snapshots taken when the animation object is
            /// built, so later moves of those rects do not change the path.
            /// </summary>
            class CardEjectAnimation
            {
                private struct RectTransformPositionAndSize
                {
                    public Vector3 position;
                    public Vector2 localScale;

                    public RectTransformPositionAndSize(RectTransform rectTransform)
                    {
                        position   = rectTransform.position;
                        localScale = rectTransform.localScale;
                    }
                }

                /// <summary>
                /// The target snapshot is taken from the card's own RectTransform while it still
                /// sits in its slot. Because the same rect is then animated, the instance is cached
                /// per card and reused, rather than rebuilt from an already moved rect.
                /// </summary>
                private RectTransformPositionAndSize RecSourceCopy;
                private RectTransformPositionAndSize RecTargetCopy;
                private EjectCardAnimationParameters AnimationParameters;
                private float Timer = 0.0f;
                /// <summary>
                /// Cached reciprocal, so each frame multiplies instead of dividing. For Duration
                /// 0.5 it holds 2.
                /// </summary>
                private float InvertDuration = 1.0f;

                public CardEjectAnimation(RectTransform rectTransformSource, RectTransform rectTransformTarget, EjectCardAnimationParameters animParam)
                {
                    // Rejecting a zero or negative Duration keeps InvertDuration finite and the
                    // normalized time moving forward.
                    if (animParam.Duration <= 0.0f)
                    {
                        throw new System.Exception("Duration must be strictly positive!");
                    }

                    RecSourceCopy       = new RectTransformPositionAndSize(rectTransformSource);
                    RecTargetCopy       = new RectTransformPositionAndSize(rectTransformTarget);
                    InvertDuration      = 1.0f / animParam.Duration;
                    AnimationParameters = animParam;
                }

                public void Reset()
                {
                    Timer = 0.0f;
                }

                /// <summary>
                /// Advances the internal timer by dt and writes the interpolated scale and position
                /// into rectTransform. It returns true once the end of the duration is reached.
                /// Called with dt 0 right after Reset, it places the card at the curves' start
                /// values.
                /// </summary>
                public bool Animate(float dt, ref RectTransform rectTransform)
                {
                    Timer += dt;

                    // Example with Duration 0.5: after 0.3 seconds in total, the value is 0.3 * 2
                    // = 0.6. Any time past 0.5 clamps to 1, so a large frame step cannot overshoot
                    // the target.
                    float normalized = Mathf.Clamp01(Timer * InvertDuration);

                    float sizeInterpolant = AnimationParameters.SizeCurve.Evaluate(normalized);
                    rectTransform.localScale = Vector3.Lerp(RecSourceCopy.localScale, RecTargetCopy.localScale, sizeInterpolant);

                    float positionInterpolant = AnimationParameters.PositionCurve.Evaluate(normalized);
                    rectTransform.position = Vector3.Lerp(RecSourceCopy.position, RecTargetCopy.position, positionInterpolant);

                    // Because of the clamp, the result stays true on every later call until Reset
                    // sets the timer back to zero.
                    return normalized >= 1.0f;
                }

            }



            private MightyDropOpening                          m_mightyDropOpening;
            public delegate void OnAnimationCompleteDelegate();
            /// <summary>
            /// Holds the callback for the camera transition that is playing. Each
            /// StartAnimationOnCamera call replaces it, so only the most recently started
            /// transition's completion is delivered.
            /// </summary>
            public  OnAnimationCompleteDelegate                OnAnimationComplete;

            private MightyDropOpeningFSM() {}
            /// <summary>
            /// The states must be created before InitialState is set, and m_mightyDropOpening must
            /// be assigned before Start is called, because the Initialize handlers use it.
            /// </summary>
            public MightyDropOpeningFSM(MightyDropOpening mightyDropOpening)
            {
                CreateStatesFromEnum(typeof(DropOpeningStates));
                InitialState           = (int)DropOpeningStates.Initialize;
                m_mightyDropOpening = mightyDropOpening;
            }

            public override void ManualUpdate()
            {
                base.ManualUpdate();
            }

            /// <summary>
            /// Animation events matter only in the SpawnPlayer and OpenChest states, and then only
            /// when they carry the matching name. Every other event, or an event arriving in
            /// another state, is ignored.
            /// </summary>
            public void OnAnimationEvent(string eventName)
            {
                switch ((DropOpeningStates)State)
                {
                    case DropOpeningStates.SpawnPlayer:
                    {
                        // When the spawn event arrives, the chest landing VFX is shown and the
                        // sequence jumps straight to Transition_ZoomOnChest. The timed path from
                        // SpawnPlayer goes through Show_LevelComplete instead.
                        if (eventName == "SpawnPlayer")
                        {
                            m_mightyDropOpening.GatchaChest_VFX_Felt.SetActive(true);
                            m_mightyDropOpening.GatchaChest_VFX_Felt_Component.ActivateVFX();
                            State = (int)DropOpeningStates.Transition_ZoomOnChest;
                        }
                    }
                    break;
                    case DropOpeningStates.OpenChest:
                    {
                        // The chest-opened event starts the opening VFX and begins casting cards,
                        // so the cards appear only after the opening frame of the chest animation.
                        if (eventName == "ChestOpened")
                        {
                            m_mightyDropOpening.GatchaChest_VFX_Opening.SetActive(true);
                            m_mightyDropOpening.GatchaChest_VFX_Opening_Component.ActivateVFX();
                            State = (int)DropOpeningStates.CastCards;
                        }
                    }
                    break;
                    default:
                    {
                    }
                    break;
                }
            }

            private const string c_TriggerTransition_FromHome              = "DropOpening_Start";
            private const string c_TriggerTransition_ZoomOnChest            = "DropOpening_ZoomOnChest";
            private const string c_TriggerTransition_PlaceForOpening        = "DropOpening_PlaceForOpening";
            private const string c_TriggerTransition_UnzoomFromChest        = "DropOpening_UnzoomFromChest";
            private const string c_TriggerTransition_Victory                = "DropOpening_MoveToVictory";
            private const string c_TriggerTransition_VictoryFinalCamera     = "DropOpening_Final";
            private const string c_TriggerTransition_HideRetryNextButton    = "DropOpening_HideRetryNextButton";
            private const string c_TriggerTransition_ShowRetryNextButton    = "DropOpening_ShowRetryNextButton";
                 
            private const string c_StartDropOpeningTrigger = "StartDropOpening";
            private const string c_StartFallTrigger        = "StartFall";
            private const string c_StartOpenTrigger        = "StartOpen";

            /// <summary>
            /// The altar and the current chest get the same trigger so that their animations start
            /// together. In the end-game case the chest animator belongs to the pet, because
            /// TryStartDropOpening sets the pet as the current coffer.
            /// </summary>
            private void StartAnimationOnGatchaObjects(string trigger)
            {
                m_mightyDropOpening.GatchaChestAnimator.SetTrigger(trigger);
                m_mightyDropOpening.GatchaAltarAnimator.SetTrigger(trigger);
            }

            /// <summary>
            /// The completion delegate is stored before the trigger is set. A completion reported
            /// during SetTriggerOnAnimators therefore already finds the right callback. Passing
            /// null clears any earlier callback.
            /// </summary>
            private void StartAnimationOnCamera(string trigger, OnAnimationCompleteDelegate endDelegate = null, int layer = 0)
            {
                OnAnimationComplete = endDelegate;
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.SetTriggerOnAnimators(trigger, layer);
            }

            /// <summary>
            /// ResolveDrops must run before OnInitialized. It fills MightyCards and grants the
            /// drops to the profile, and OnInitialized then sets up the buttons. The UI that the
            /// later states turn on is hidden here first.
            /// </summary>
            private void OnEnterInitialize()
            {
                m_mightyDropOpening.ResolveDrops();
                m_mightyDropOpening.OnInitialized();

                m_mightyDropOpening.GatchaScene3D.SetActive(true);
                m_mightyDropOpening.FullScreenTapButton.gameObject.SetActive(false);
                m_mightyDropOpening.SkipButton.gameObject.SetActive(false);
                m_mightyDropOpening.CardsLayout.SetActive(false);

                // Only the level-complete path fires this trigger. The chest animator is then the
                // pet's animator.
                if (m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.GatchaChestAnimator.SetTrigger(c_StartDropOpeningTrigger);
                }
            }

            /// <summary>
            /// Runs on the first update after entering, so the resource UI is prepared before the
            /// camera transition begins.
            /// </summary>
            private void OnUpdateInitialize()
            {
                if (m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.m_levelCompleteUI.InitializeResourcesUIBeforeFlow();
                }
                State = (int)DropOpeningStates.Transition_FromHome;
            }

            /// <summary>
            /// The hide-button trigger goes to layer 1 with no callback, and the home transition
            /// follows with its completion callback. The order matters: started the other way
            /// round, the null callback would overwrite the one that moves to WaitFadeOut.
            /// </summary>
            private void OnEnterTransition_FromHome()
            {
                m_mightyDropOpening.GatchaChest.SetActive(false);
                StartAnimationOnCamera(c_TriggerTransition_HideRetryNextButton, null, 1);
                StartAnimationOnCamera(c_TriggerTransition_FromHome, OnTransition_FromHomeComplete);
            }

            private void OnTransition_FromHomeComplete()
            {
                State = (int)DropOpeningStates.WaitFadeOut;
                OnAnimationComplete = null;
            }

            /// <summary>
            /// m_fadeOutComplete is reset in StartDropOpening and set by InitialFadeOutComplete, so
            /// the player spawns only after the opening fade has reported its last step.
            /// </summary>
            private void OnUpdateWaitFadeOut()
            {
                if (m_mightyDropOpening.m_fadeOutComplete)
                {
                    State = (int)DropOpeningStates.SpawnPlayer;
                }
            }

            /// <summary>
            /// The fall VFX is delayed by PlayerVFX_Fall_TimeTrigger seconds through a coroutine,
            /// while the chest fall animation starts at once. Only the plain reward-pack path shows
            /// the chest object here.
            /// </summary>
            private void OnEnterSpawnPlayer()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.Player.VisualComponent.StartSpawn();
                m_mightyDropOpening.StartVFXAfterTime(m_mightyDropOpening.Player_VFX_Fall, m_mightyDropOpening.Player_VFX_Fall_Component, m_mightyDropOpening.PlayerVFX_Fall_TimeTrigger);
                if (!m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.GatchaChest.SetActive(true);
                }
                StartAnimationOnGatchaObjects(c_StartFallTrigger);
            }

            private void OnUpdateSpawnPlayer()
            {
                // The player is reparented on every update of this state, with local coordinates
                // kept, so it follows the spawn point for the whole spawn.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.Player.transform.SetParent(m_mightyDropOpening.PlayerSpawnPoint, false);
                // With the default WaitAfterPlayerSpawn of 1.0, the state moves on after about one
                // second, unless the SpawnPlayer animation event has already moved it.
                if (ElapsedTimeInState > m_mightyDropOpening.WaitAfterPlayerSpawn)
                {
                    State = (int)DropOpeningStates.Show_LevelComplete;
                }
            }

            /// <summary>
            /// This state only passes through. It moves straight on to the victory camera
            /// transition.
            /// </summary>
            private void OnEnterShow_LevelComplete()
            {
                State = (int)DropOpeningStates.Transition_Victory;
            }

            /// <summary>
            /// In the end-game case the level-complete text is shown together with the victory
            /// camera move.
            /// </summary>
            private void OnEnterTransition_Victory()
            {
                StartAnimationOnCamera(c_TriggerTransition_Victory, OnTransition_VictoryCompleted);
                if (m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.LevelCompleteText.SetActive(true);
                }
            }

            private void OnTransition_VictoryCompleted()
            {
                State = (int)DropOpeningStates.LevelComplete;
            }

            /// <summary>
            /// On the level-complete path, the level-complete UI runs its flow and later calls
            /// OnDungeonCompleteFlowEnded, the callback given to StartLevelComplete. On the plain
            /// reward-pack path there is no such flow, so the method is called directly.
            /// </summary>
            private void OnEnterLevelComplete()
            {
                if (m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.m_levelCompleteUI.StartFlow();
                }
                else
                {
                    m_mightyDropOpening.m_FSM.OnDungeonCompleteFlowEnded();
                }
            }

            /// <summary>
            /// Entry point shared by the level-complete UI callback and the direct call. It is
            /// valid only while the state is LevelComplete.
            /// </summary>
            public void OnDungeonCompleteFlowEnded()
            {
                if (State != (int)DropOpeningStates.LevelComplete)
                {
                    // A call arriving in any other state throws instead of jumping the sequence
                    // forward.
                    throw new System.Exception("invalid state change! " + DropOpeningStates.LevelComplete + " != " + (DropOpeningStates)State);
                }
                
                State = (int)DropOpeningStates.Transition_ZoomOnChest;
                m_mightyDropOpening.LevelCompleteText.SetActive(false);
            }

            private void OnEnterChestFall()
            {
                if (!m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.GatchaChest.SetActive(true);
                }
                StartAnimationOnGatchaObjects(c_StartFallTrigger);
            }

            private void OnEnterTransition_ZoomOnChest()
            {
                StartAnimationOnCamera(c_TriggerTransition_ZoomOnChest, OnTransition_ZoomOnChestCompleted);
            }

            private void OnTransition_ZoomOnChestCompleted()
            {
                State = (int)DropOpeningStates.Transition_PlaceForOpening;
            }

            private void OnEnterTransition_PlaceForOpening()
            {
                StartAnimationOnCamera(c_TriggerTransition_PlaceForOpening, OnTransition_PlaceForOpeningCompleted);
            }

            private void OnTransition_PlaceForOpeningCompleted()
            {
                State = (int)DropOpeningStates.OpenChest;
                OnAnimationComplete = null;
            }

            private void OnEnterOpenChest()
            {
                StartAnimationOnGatchaObjects(c_StartOpenTrigger);

                m_mightyDropOpening.TutorialWatcherComponent.OnTutorialMilestoneReached();
            }

            /// <summary>
            /// Reveals the card layout and queues every card from MightyCards in the order
            /// ResolveDrops created them, which is gear first, then materials, then currencies.
            /// </summary>
            private void OnEnterCastCards()
            {
                m_mightyDropOpening.CardsLayout.SetActive(true);

                m_CastCards.Clear();
                m_UncastCards.Clear();
                foreach (MightyCard mc in m_mightyDropOpening.MightyCards)
                {
                    m_UncastCards.Add(mc);
                }

                // With the cooldown at zero, the first card is cast on the very first update of
                // this state.
                m_CastTickRemainingCooldown = 0.0f;
            }

            public List<MightyCard> RevealedCards
            {
                get { return m_RevealedCards; }
            }

            /// <summary>
            /// On each frame the next card may be cast, and every card in flight moves by the same
            /// frame delta. The state ends when nothing is left to cast and nothing is still
            /// moving.
            /// </summary>
            private void OnUpdateCastCards()
            {
                float dt = Time.deltaTime;

                // The cooldown counts down by the frame time, so cards leave about every 0.33
                // seconds. Five cards start at about 0, 0.33, 0.66, 0.99 and 1.32 seconds, each
                // then taking Duration to land.
                m_CastTickRemainingCooldown -= dt;
                if (0.0f >= m_CastTickRemainingCooldown)
                {
                    OnCastCardTick();
                }

                // The loop runs backwards because finished cards are removed with RemoveAt while
                // it walks the list.
                for (int i = m_CastCards.Count - 1; i >= 0; i--)
                {
                    MightyCard              mc = m_CastCards[i];
                    CardEjectAnimation      ca = m_CardEjectAnimations[mc];
                    RectTransform           ct = m_mightyDropOpening.MapCardRectTransform[mc];

                    bool animationFinished = ca.Animate(dt, ref ct);

                    if (animationFinished)
                    {
                        m_CastCards.RemoveAt(i);
                        m_PlacedCards.Add(mc);
                    }
                }

                // With no cards at all, both lists are empty on the first update, and the state
                // ends at once.
                if (m_UncastCards.Count == 0 && m_CastCards.Count == 0)
                {
                    OnCardsPlaced();
                }
            }

            /// <summary>
            /// Seconds between two card ejections, reloaded on every tick, including ticks that
            /// find nothing left to cast.
            /// </summary>
            private const float     c_CastTickCooldown = 0.33f;
            private float           m_CastTickRemainingCooldown = 0.0f;
            /// <summary>
            /// Cards move from m_UncastCards to m_CastCards when ejected, to m_PlacedCards when
            /// they land, and to m_RevealedCards when revealed. The first two lists are cleared on
            /// each entry to CastCards.
            /// </summary>
            private List<MightyCard>              m_UncastCards = new List<MightyCard>();
            private List<MightyCard>              m_CastCards = new List<MightyCard>();
            private List<MightyCard>              m_PlacedCards = new List<MightyCard>();
            private List<MightyCard>              m_RevealedCards = new List<MightyCard>();
            /// <summary>
            /// One animation per card, kept across openings, so its snapshot of the slot's position
            /// is taken only once, while the card still sits in its slot.
            /// </summary>
            private Dictionary<MightyCard, CardEjectAnimation>  m_CardEjectAnimations = new Dictionary<MightyCard, CardEjectAnimation>();
            /// <summary>
            /// Casts at most one card per tick, taken from the front of the queue so that the drop
            /// order is kept.
            /// </summary>
            private void OnCastCardTick()
            {
                m_CastTickRemainingCooldown = c_CastTickCooldown;

                if (m_UncastCards.Count > 0)
                {
                    MightyCard          mc = m_UncastCards[0];
                    RectTransform       ct = m_mightyDropOpening.MapCardRectTransform[mc];

                    m_UncastCards.RemoveAt(0);
                    // Reparenting to the opening root keeps the world position, because the
                    // default keeps it. The card's rect still matches its slot when the snapshot
                    // below is taken.
                    mc.transform.SetParent(m_mightyDropOpening.transform);
                    CardEjectAnimation ca = null;
                    if (!m_CardEjectAnimations.ContainsKey(mc))
                    {
                        ca = new CardEjectAnimation(m_mightyDropOpening.EjectStart, ct, m_mightyDropOpening.m_ejectCardAnimationParameters);
                        m_CardEjectAnimations.Add(mc, ca);
                    }
                    else
                    {
                        ca = m_CardEjectAnimations[mc];
                    }

                    // Rewinding and evaluating at time zero moves the card to the eject start
                    // before it is activated, so it never shows for a frame in its slot.
                    ca.Reset();
                    ca.Animate(0.0f, ref ct);

                    mc.gameObject.SetActive(true);
                    m_CastCards.Add(mc);
                }
            }

            private void OnCardsPlaced()
            {
                State = (int)DropOpeningStates.PlacePlayerForOpenedChest;
            }

            /// <summary>
            /// Reparenting with local coordinates kept snaps the player onto the opened-chest spot.
            /// This state then passes straight on to the unzoom transition.
            /// </summary>
            private void OnEnterPlacePlayerForOpenedChest()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.Player.transform.SetParent(m_mightyDropOpening.PlayerChestOpenedSpot, false);
                State = (int)DropOpeningStates.Transition_UnzoomFromChest;
            }

            /// <summary>
            /// The pet is moved to its spot at local origin before the camera unzoom starts, so it
            /// is in place when the camera pulls back.
            /// </summary>
            private void OnEnterTransition_UnzoomFromChest()
            {
                PetCharacter pc = SingletonMonoBehaviour<MightyMenuSystem>.Instance.Pet;
                pc.transform.SetParent(m_mightyDropOpening.PetChestOpenedSpot, false);
                pc.transform.localPosition = new UnityEngine.Vector3(0f, 0f, 0f);
                
                StartAnimationOnCamera(c_TriggerTransition_UnzoomFromChest, OnTransition_UnzoomFromChestCompleted);
            }

            private void OnTransition_UnzoomFromChestCompleted()
            {
                State = (int)DropOpeningStates.RevealCards;
                OnAnimationComplete = null;
            }

            /// <summary>
            /// Every placed card is told to reveal itself and reports back through OnCardRevealed,
            /// which empties m_PlacedCards one card at a time.
            /// </summary>
            private void OnEnterRevealCards()
            {
                MightyCard.OnCardRevealedDelegate onCardRevealedDelegate = this.OnCardRevealed;
                foreach (MightyCard pc in m_PlacedCards)
                {
                    pc.RevealCard(onCardRevealedDelegate);
                }
            }

            /// <summary>
            /// Waits until every placed card has reported its reveal, then gives the player
            /// rotation control and starts the final camera move.
            /// </summary>
            private void OnUpdateRevealCards()
            {
                if (m_PlacedCards.Count > 0)
                {
                    return;
                }

                EnablePlayerRotationInput();

                State = (int)DropOpeningStates.Transition_VictoryFinalCamera;
            }

            /// <summary>
            /// Turns a revealed card into its full view and makes it clickable. A card that is not
            /// in m_PlacedCards, such as a second report for the same card, throws.
            /// </summary>
            private void OnCardRevealed(MightyCard mc)
            {
                if (!m_PlacedCards.Contains(mc))
                {
                    throw new System.ArgumentOutOfRangeException("card not in PlacedCards");
                }

                mc.CardType = CardType.Full;
                mc.RefreshCardVisual();

                UnityEngine.UI.Button button = mc.Button;
                if (null != button)
                {
                    // The gear buttons created in ResolveDrops start disabled, and this enables
                    // them. Cards without a button are skipped.
                    button.enabled = true;
                }


                m_PlacedCards.Remove(mc);
                m_RevealedCards.Add(mc);
            }

            private void EnablePlayerRotationInput()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.SetRotationControllerTarget(SingletonMonoBehaviour<MightyMenuSystem>.Instance.Player);
            }

            private void DisablePlayerRotationInput()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.SetRotationControllerTarget(null);
            }

            /// <summary>
            /// Gives rotation control to the player and shows the skip button. The listeners are
            /// cleared first, so a repeat entry leaves only one OnSkipButtonReleased handler.
            /// </summary>
            private void OnEnterWaitInput_CardsDone()
            {
                EnablePlayerRotationInput();
                m_mightyDropOpening.SkipButton.gameObject.SetActive(true);

                m_mightyDropOpening.SkipButton.onClick.RemoveAllListeners();
                m_mightyDropOpening.SkipButton.onClick.AddListener(OnSkipButtonReleased);

                m_mightyDropOpening.TutorialWatcherComponent.OnTutorialMilestoneReached();
            }

            /// <summary>
            /// Leaving the state removes the skip handler and hides the button, so a later click
            /// cannot trigger a second state change.
            /// </summary>
            private void OnLeaveWaitInput_CardsDone()
            {
                m_mightyDropOpening.SkipButton.onClick.RemoveAllListeners();
                m_mightyDropOpening.SkipButton.gameObject.SetActive(false);
            }

            private void OnSkipButtonReleased()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();

                OnMoveToVictoryScreen();
            }

            private void OnMoveToVictoryScreen()
            {
                State = (int)DropOpeningStates.Transition_VictoryFinalCamera;
            }

            /// <summary>
            /// Refreshes the currency UI before the final camera. The retry/next buttons are shown
            /// on camera layer 1 only on the level-complete path, and only when there is no mode or
            /// the mode allows shortcut buttons. The final camera trigger comes last, so its
            /// completion callback is the one that stays stored.
            /// </summary>
            private void OnEnterTransition_VictoryFinalCamera()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();
                if (m_mightyDropOpening.m_endGameDropOpening)
                {
                    if (m_mightyDropOpening.m_dropOpeningMode == null
                        || m_mightyDropOpening.m_dropOpeningMode.AreShortcutButtonsAllowed())
                    {
                        StartAnimationOnCamera(c_TriggerTransition_ShowRetryNextButton, null, 1);
                    }                    
                }
                StartAnimationOnCamera(c_TriggerTransition_VictoryFinalCamera, OnTransition_FinalCameraCompleted);
            }

            private void OnTransition_FinalCameraCompleted()
            {
                State = (int)DropOpeningStates.Done;
            }

            /// <summary>
            /// Persists and removes the reward pack, unregisters from updates, and restores the
            /// level-complete text on the level-complete path.
            /// </summary>
            private void OnEnterDone()
            {
                m_mightyDropOpening.SaveResolvedDrops();
                m_mightyDropOpening.TutorialWatcherComponent.OnTutorialMilestoneReached();
                m_mightyDropOpening.OnLeaveDropOpening();
                if (m_mightyDropOpening.m_endGameDropOpening)
                {
                    m_mightyDropOpening.LevelCompleteText.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so both callbacks must be declared before
        /// s_initialFade, or the fade would be built with null delegates. The last callback marks
        /// the fade-out complete for WaitFadeOut.
        /// </summary>
        private static FadeCallback s_emptyFadeCallback = EmptyFunction;
        private static FadeCallback s_initialFadeOutComplete = InitialFadeOutComplete;
        private static FadeData s_initialFade = new FadeData(0.0f, 0.5f, 0.8f, s_emptyFadeCallback, s_emptyFadeCallback, s_emptyFadeCallback, s_initialFadeOutComplete);

        public  float                           PlayerVFX_Fall_TimeTrigger = 0.2f;
        public  float                           WaitAfterPlayerSpawn = 1.0f;
        public  RewardSource[]                  LevelCompleteRewardSources;
        public GameObject MightyCardPrefab;
        public UnityEngine.UI.Button FullScreenTapButton;
        public GameObject GatchaScene3D;
        public GameObject GatchaAltar;
        public GameObject GatchaChest;
        public GameObject GatchaChest_VFX_Opening;
        public GameObject GatchaChest_VFX_Felt;
        public GameObject Player_VFX_Fall;

        public UnityEngine.UI.Button SkipButton;
        public GameObject CardsLayout;
        public Transform[] CardSlots;
        public RectTransform EjectStart;
        public EjectCardAnimationParameters m_ejectCardAnimationParameters;

        public UnityEngine.UI.Button NextButton;
        public UnityEngine.UI.Button RetryButton;

        public Transform PlayerSpawnPoint;
        public Transform PlayerChestOpenedSpot;
        public Transform PetChestOpenedSpot;
        
        public GameObject LevelCompleteText;

        /// <summary>
        /// Resolved on every access from the menu system singleton. It throws if that singleton has
        /// not been created yet.
        /// </summary>
        private LevelCompleteUI m_levelCompleteUI
        {
            get
            {
                if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
                {
                    throw new System.Exception("MightyMenuSystem not created!");
                }
                return SingletonMonoBehaviour<MightyMenuSystem>.Instance.LevelCompleteUI;
            }
        }

        public MightyMetagame m_mightyMetagame;

        private MightyDropOpeningMode                           m_dropOpeningMode;
        /// <summary>
        /// Starts true, but TryStartDropOpening sets it again from the pack's reward source. True
        /// selects the level-complete path: pet as coffer, level-complete UI, and currencies left
        /// to that UI.
        /// </summary>
        private bool                                            m_endGameDropOpening = true;

        [SerializeField]
        private Material m_disabledMaterial;

        [System.NonSerialized]
        private RewardPack                                      m_rewardPack;
        [System.NonSerialized]
        private RewardSource                                    RewardSource;
        /// <summary>
        /// Setting a non-null pack also looks up its RewardSource asset by GUID. Setting null
        /// leaves the previous RewardSource in place.
        /// </summary>
        public RewardPack RewardPack
        {
            get
            {
                return m_rewardPack;
            }
            set
            {
                m_rewardPack = value;
                if (m_rewardPack != null)
                {
                    RewardSource = (RewardSource)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(m_rewardPack.m_rewardSourceGUID, "Data/AssetDatabase");
                }
            }
        }

        /// <summary>
        /// The object whose child Animator plays the chest animations: GatchaChest for plain reward
        /// packs, the pet on the level-complete path.
        /// </summary>
        private GameObject                                      m_currentGatchaChest;
        private Animator                                        GatchaAltarAnimator;
        private Animator                                        GatchaChestAnimator;
        private VfxComponentBase                                GatchaChest_VFX_Opening_Component;
        private VfxComponentBase                                GatchaChest_VFX_Felt_Component;
        private VfxComponentBase                                Player_VFX_Fall_Component;

        /// <summary>
        /// Position in the reusable card pool. ResolveDrops resets it to zero, and each
        /// InstantiateMightyCard call advances it by one.
        /// </summary>
        private int                                             m_instantiatedCardsIndex;
        private List<MightyCard>                                m_instantiatedCards = new List<MightyCard>();
        private List<MightyCard>                                MightyCards = new List<MightyCard>();
        /// <summary>
        /// Maps each pooled card to its RectTransform, filled once when the card is created and
        /// read by the eject animations.
        /// </summary>
        private Dictionary<MightyCard, RectTransform>           MapCardRectTransform = new Dictionary<MightyCard, RectTransform>();

        public List<MightyCard> MightyCardButtons
        {
            get
            {
                return MightyCards;
            }
        }

        MightyPlayerProfile                                     PlayerProfile;

        private System.Random                                   m_RNG = new System.Random();

        private MightyDropOpeningFSM                            m_FSM;

        private System.Collections.Generic.List<Gear>           m_collectedGears = new System.Collections.Generic.List<Gear>();
        private Dictionary<int, uint>                           m_collectedMaterials = new Dictionary<int, uint>();


        private System.Action                                   m_onGearDetailsPopupClosedDelegate;
        private System.Action<GearDetailsPopup.AvailableFeatures>  m_onGearDetailsFeatureUsed;


        private bool                m_fadeOutComplete = false;
        [System.NonSerialized]
        private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();

        public MightyTutorialWatcherComponent TutorialWatcherComponent
        {
            get
            {
                return m_tutorialWatcherComponent;
            }
        }

        /// <summary>
        /// Encodes a pair of non-negative ints as one int key. For a = 2 and b = 1 it gives (3 * 4)
        /// / 2 + 1 = 7.
        /// </summary>
        private static int CantorPairing(int a, int b)
        {
            return ((a + b) * (a + b + 1)) / 2 + b;
        }

        /// <summary>
        /// Inverts CantorPairing through the triangular root. For z = 7: w = floor((-1 + sqrt(57))
        /// / 2) = 3, a = 3 * 6 / 2 - 7 = 2, b = 7 - 12 / 2 = 1, which gives back (2, 1).
        /// </summary>
        private static void ReverseCantor(int z, ref int a, ref int b)
        {
            int w = Mathf.FloorToInt((-1 + Mathf.Sqrt(1 + 8 * z)) * .5f);
            a = w * (w + 3) / 2 - z;
            b = z - (w * w + w) / 2;
        }

        /// <summary>
        /// The order is required: the delegates are cached once so the same instances are added to
        /// the popup watchers, the components are fetched, and the FSM is built before
        /// TryStartDropOpening uses m_FSM.
        /// </summary>
        public void ManualStart()
        {
            m_onGearDetailsPopupClosedDelegate = OnGearDetailsPopupClosedDelegate;
            m_onGearDetailsFeatureUsed = OnGearDetailsFeatureUsed;

            GetGatchaComponents();
            m_FSM = new MightyDropOpeningFSM(this);
            TryStartDropOpening();

            TutorialWatcherComponent.OnTutorialMilestoneReached();
        }

        /// <summary>
        /// True once ManualStart has built the FSM.
        /// </summary>
        public bool IsStartInitializationDone()
        {
            return m_FSM != null;
        }

        /// <summary>
        /// Takes the first pending reward pack and decides which path to run. With no pack, the
        /// menu is hidden instead of starting a sequence.
        /// </summary>
        public void TryStartDropOpening()
        {
            MightyGlobalData mgd = SingletonMonoBehaviour<MightyGlobalData>.Instance;

            if (mgd.PlayerProfile.RewardPacks.Count > 0)
            {
                RewardPack = mgd.PlayerProfile.RewardPacks[0];
            }
            
            if (RewardPack != null)
            {
                m_endGameDropOpening = false;
                
                // Seeding from the pack's RngSeed makes gear generation in ResolveDrops repeat the
                // same results for the same pack.
                m_RNG = new System.Random(RewardPack.RngSeed);
                // The level-complete path is chosen only when the pack's reward source GUID
                // matches one of the configured level-complete sources.
                for (int i = 0; i < LevelCompleteRewardSources.Length; i++)
                {
                    if (LevelCompleteRewardSources[i].Guid == RewardSource.Guid)
                    {
                        m_endGameDropOpening = true;
                        break;
                    }
                }

                if (m_endGameDropOpening)
                {
                    // Game modes not listed leave m_dropOpeningMode null, and the quest objectives
                    // are then skipped; other code checks for null before using the mode.
                    switch (mgd.CurrentLevelDesc.GameMode)
                    {
                        case GameModes.Tutorial:
                            m_dropOpeningMode = new MightyDropOpeningTutorialMode(m_mightyMetagame);
                            break;
                        case GameModes.Story:
                            m_dropOpeningMode = new MightyDropOpeningStoryMode(m_mightyMetagame);
                            break;
                        case GameModes.DailyLimitedCastle:
                            m_dropOpeningMode = new MightyDropOpeningDailyLimitedCastleMode(mgd.DailyLimitedEvent, mgd.CurrentLevelDesc);
                            break;
                        default:
                            break;
                    }
                    
                    List<MenuQuestObjectives.QuestObjectiveReport>  allQuestCompleted = new List<MenuQuestObjectives.QuestObjectiveReport>(3);
                    if (m_dropOpeningMode != null)
                    {
                        m_dropOpeningMode.GetQuestObjectives(mgd.CurrentLevelDesc, ref allQuestCompleted);
                    }

                    // Hands the level-complete UI the FSM's OnDungeonCompleteFlowEnded as its
                    // completion callback, which is how LevelComplete later moves on to the chest
                    // zoom.
                    m_levelCompleteUI.StartLevelComplete(RewardPack, m_FSM.OnDungeonCompleteFlowEnded, allQuestCompleted);

                    PetCharacter pc = 
                        SingletonMonoBehaviour<MightyMenuSystem>.Instance.Pet;
                    // On the level-complete path the pet stands in for the chest. It is placed
                    // under the chest's parent, 0.75 units up, and its Animator becomes
                    // GatchaChestAnimator.
                    pc.transform.SetParent(GatchaChest.transform.parent, false);
                    pc.transform.localPosition = new UnityEngine.Vector3(0f, 0.75f, 0f);
                    SetCurrentGatchaCoffer(pc.gameObject);
                }
                else
                {
                    SetCurrentGatchaCoffer(GatchaChest);
                }
                
                StartDropOpening();
            }
            else
            {
                // No pending pack: the 3D scene, the text and this object are turned off, and the
                // FSM is not started.
                HideMenu();
            }
        }

        /// <summary>
        /// Stores the coffer and caches its first child Animator, including inactive children. A
        /// null coffer throws before the lookup.
        /// </summary>
        private void SetCurrentGatchaCoffer(GameObject gameObject)
        {
            m_currentGatchaChest = gameObject;
            if (null == m_currentGatchaChest)
            {
                throw new System.Exception("No current GatchaChest?!");
            }
            GatchaChestAnimator = m_currentGatchaChest.GetComponentInChildren<Animator>(true);
        }

        /// <summary>
        /// The altar is required, and its absence throws. The three VFX objects are optional, and a
        /// missing one leaves its component null.
        /// </summary>
        private void GetGatchaComponents()
        {
            if (null == GatchaAltar)
            {
                throw new System.Exception("No GatchaAltar?!");
            }

            GatchaAltarAnimator = GatchaAltar.GetComponent<Animator>();

            if (null != GatchaChest_VFX_Opening)
            {
                GatchaChest_VFX_Opening_Component = GatchaChest_VFX_Opening.GetComponentInChildren<VfxComponentBase>();
            }

            if (null != GatchaChest_VFX_Felt)
            {
                GatchaChest_VFX_Felt_Component = GatchaChest_VFX_Felt.GetComponentInChildren<VfxComponentBase>();
            }

            if (null != Player_VFX_Fall)
            {
                Player_VFX_Fall_Component = Player_VFX_Fall.GetComponentInChildren<VfxComponentBase>();
            }
        }

        private void DEBUG_AddSomeDrops()
        {
            RewardPack = new RewardPack();
            RewardSource = LevelCompleteRewardSources[0];
            for (int i = 0; i < 3; i++)
            {
                byte[] bytes = new byte[4];

                m_RNG.NextBytes(bytes);
                GearType gearType = GearType.Chest;
                byte levelRequirement = 2;
                byte affixId = (byte)(bytes[1] % (Singleton<GearSystemData>.Instance.AffixLevelMax + 1));
                GearElement stackId = GearElement.Neutral;
                GearDrop gearDrop = new GearDrop(gearType, levelRequirement, affixId, stackId, DropRarity.Common);
                RewardPack.GatherDrop(gearDrop);
            }
            RewardPack.GatherDrop(new CurrencyDrop((uint)m_RNG.Next(9000), MightyCurrencyType.Soft, DropRarity.Common));
            RewardPack.RewardExperience(25);
        }

        /// <summary>
        /// Only called while registered with MightyMenuSystem, and it forwards each tick to the
        /// FSM.
        /// </summary>
        public override void ManualUpdate()
        {
            m_FSM.ManualUpdate();
        }

        /// <summary>
        /// Activates the singleton, clears the fade flag before the fade starts so WaitFadeOut
        /// cannot see an old true, starts the fade, then starts the FSM at Initialize.
        /// </summary>
        public static void StartDropOpening()
        {
            Rendavio.SingletonMonoBehaviour<MightyDropOpening>.Instance.gameObject.SetActive(true);
            Rendavio.SingletonMonoBehaviour<MightyDropOpening>.Instance.m_fadeOutComplete = false;

            MightyGlobalData gd = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance;
            if (null == gd.FadeOverlay)
            {
                // A null FadeOverlay throws here rather than later inside the sequence.
                throw new System.Exception("FadeOverlay not defined on GlobalData, there might be a bad singleton access order.");
            }
            gd.FadeOverlay.StartFade(s_initialFade);

            Rendavio.SingletonMonoBehaviour<MightyDropOpening>.Instance.m_FSM.Start();
        }

        /// <summary>
        /// Deactivating the object also runs OnDisable, and with it CleanMenu.
        /// </summary>
        public static void HideMenu()
        {
            Rendavio.SingletonMonoBehaviour<MightyDropOpening>.Instance.GatchaScene3D.SetActive(false);
            Rendavio.SingletonMonoBehaviour<MightyDropOpening>.Instance.LevelCompleteText.SetActive(false);
            Rendavio.SingletonMonoBehaviour<MightyDropOpening>.Instance.gameObject.SetActive(false);
        }

        private void OnStartDropOpening()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.RegisterUpdatable(this);
        }

        /// <summary>
        /// Pairs with the registration in OnInitialized. It also tells the menu system that
        /// equipment may have changed, since gear was added to the stash.
        /// </summary>
        private void OnLeaveDropOpening()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.UnregisterUpdatable(this);
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();
        }

        public void OnDisable()
        {
            CleanMenu();
        }

        /// <summary>
        /// Hides the card layout and every card the FSM has revealed. Both checks allow this to run
        /// before ManualStart has set things up.
        /// </summary>
        public void CleanMenu()
        {
            if (null != CardsLayout)
            {
                CardsLayout.SetActive(false);
            }

            if (m_FSM != null)
            {
                foreach (MightyCard mc in m_FSM.RevealedCards)
                {
                    mc.gameObject.SetActive(false);
                }
            }
        }

        private static void EmptyFunction() { }

        private static void InitialFadeOutComplete()
        {
            SingletonMonoBehaviour<MightyDropOpening>.Instance.m_fadeOutComplete = true;
        }

        /// <summary>
        /// Registers for updates, then rebuilds the button handlers from scratch so that repeated
        /// openings do not stack listeners.
        /// </summary>
        private void OnInitialized()
        {
            OnStartDropOpening();

            SkipButton.onClick.RemoveAllListeners();
            NextButton.onClick.RemoveAllListeners();
            RetryButton.onClick.RemoveAllListeners();

            LevelDescriptionData levelDesc = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc;

            // Next is offered only when a mode exists and it returns a level other than the
            // current one.
            bool isNextLevelAvailable = (m_dropOpeningMode != null) && (m_dropOpeningMode.GetNextLevel(levelDesc) != levelDesc);
            if (isNextLevelAvailable)
            {
                NextButton.enabled = true;
                NextButton.onClick.AddListener(OnNextButtonReleased);
            }
            else
            {
                NextButton.enabled = false;
                NextButton.image.material = m_disabledMaterial;

                // The disabled look is applied to the button image and to the Text on its first
                // child, so the prefab must keep the label as child 0.
                var label = NextButton.transform.GetChild(0);
                var text = label.GetComponent<Text>();
                text.material = m_disabledMaterial;
            }

            if ((m_dropOpeningMode != null) && m_dropOpeningMode.IsRetryLevelAllowed(levelDesc))
            {
                RetryButton.enabled = true;
                RetryButton.onClick.AddListener(OnRetryButtonReleased);
            }
            else
            {
                RetryButton.enabled = false;
                RetryButton.image.material = m_disabledMaterial;
            }
        }

        /// <summary>
        /// Called when a camera animator state finishes. It runs the callback of the transition
        /// that was started last, if any.
        /// </summary>
        public void OnCameraAnimatorStateComplete()
        {
            if (m_FSM.OnAnimationComplete != null)
            {
                m_FSM.OnAnimationComplete();
            }
        }

        /// <summary>
        /// The listener is added only when m_dropOpeningMode is non-null, so the mode is set
        /// whenever this runs.
        /// </summary>
        private void OnRetryButtonReleased()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();

            LevelDescriptionData levelDesc = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc;
            m_dropOpeningMode.RetryLevel(levelDesc);
        }

        private void OnNextButtonReleased()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();

            LevelDescriptionData levelDesc = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc;
            m_dropOpeningMode.RedirectToNextQuest(levelDesc);
        }


        private void OnGearDetailsPopupClosedDelegate()
        {
            RefreshOpenedCards();
        }

        /// <summary>
        /// Using the Sell feature leaves the cards as they are. Every other feature refreshes the
        /// gear cards.
        /// </summary>
        private void OnGearDetailsFeatureUsed(GearDetailsPopup.AvailableFeatures feature)
        {
            if (feature == GearDetailsPopup.AvailableFeatures.Sell)
            {
            }
            else
            {
                RefreshOpenedCards();
            }
        }

        /// <summary>
        /// Gear cards are created first in ResolveDrops, so MightyCards[i] is the card for
        /// m_collectedGears[i] for every gear index.
        /// </summary>
        private void RefreshOpenedCards()
        {
            for (int i = 0; i < m_collectedGears.Count; i++)
            {
                MightyCard mc = MightyCards[i];
                Gear gear = m_collectedGears[i];
                UpdateGearMightyCard(mc, gear, CardType.Full);
            }
        }

        /// <summary>
        /// Grants every drop of the current pack to the profile and builds one card per gear, per
        /// distinct material pair and, on the plain path, per non-zero currency. The card order
        /// here is the order the cards are cast in.
        /// </summary>
        private void ResolveDrops()
        {
            PlayerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            if (m_endGameDropOpening)
            {
                m_levelCompleteUI.OpenRewardPack();
            }

            // All per-opening results are cleared, and the card pool is rewound so its cards are
            // reused instead of created again.
            m_collectedGears.Clear();
            m_collectedMaterials.Clear();
            MightyCards.Clear();
            m_instantiatedCardsIndex = 0;
            foreach (GearDrop gearDrop in RewardPack.GearDrops)
            {
                // Process drops.
                Gear gear = Singleton<GearGenerator>.Instance.GenerateNewGear(gearDrop, m_RNG, RewardSource);
                PlayerProfile.Stash.AddStuffToStash(gear);
                m_collectedGears.Add(gear);

                // Initialize Card UI.
                MightyCard mc = InstantiateMightyCard();
                UpdateGearMightyCard(mc, gear, CardType.Preview);

                // The gear card opens the detail popup for this gear, with the whole collected
                // list, and registers the cached watchers. The button stays disabled until
                // OnCardRevealed enables it.
                UnityEngine.UI.Button button = mc.Buttonize(()=>
                    {
                        SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();
                        GearDetailsPopup.ShowGearPopup(gear, 0, GearDetailsPopup.AvailableFeatures.Equip, m_collectedGears);
                        GearDetailsPopup.Instance.PopupClosedWatchers.Add(m_onGearDetailsPopupClosedDelegate);
                        GearDetailsPopup.Instance.FeatureUsedWatchers.Add(m_onGearDetailsFeatureUsed);
                    }
                );
                button.enabled = false;
            }
            foreach (MaterialDrop materialDrop in RewardPack.MaterialDrops)
            {
                // Process drops.
                int materialGroupId = CantorPairing((int)materialDrop.MaterialElement, (int)materialDrop.MaterialType);

                if (m_collectedMaterials.ContainsKey(materialGroupId))
                {
                    m_collectedMaterials[materialGroupId] += materialDrop.Quantity;
                }
                else
                {
                    m_collectedMaterials.Add(materialGroupId, materialDrop.Quantity);
                }

                // The profile is credited for each drop on its own, while the card shows only the
                // combined total.
                PlayerProfile.Resources.Materials[(int)materialDrop.MaterialType, (int)materialDrop.MaterialElement]
                    += materialDrop.Quantity;
            }

            // Decoding the key gives back the element and type for the card's data.
            foreach (var pair in m_collectedMaterials)
            {
                // Initialize Card UI.
                int materialElement = 0, materialType = 0;
                ReverseCantor(pair.Key, ref materialElement, ref materialType);

                MightyCard mc = InstantiateMightyCard();
                
                mc.SetCardData((MaterialType)materialType, (MaterialElement)materialElement, CardType.Full, DropRarity.Common);
            }

            // Currency cards and grants are made only on the plain path. On the level-complete
            // path the pack is handed to the level-complete UI through OpenRewardPack instead.
            if (!m_endGameDropOpening)
            {
                // Initialize Card UI
                for (int i = 0; i < RewardPack.Resources.Currencies.Length; i++)
                {
                    uint quantity = RewardPack.Resources.Currencies[i];
                    if (quantity > 0)
                    {
                        MightyCurrencyType currencyType = (MightyCurrencyType)i;

                        MightyCard mc = InstantiateMightyCard();
                        mc.SetCardData(currencyType, quantity, CardType.Preview);

                        // Process drops.
                        PlayerProfile.Resources.AddCurrency(currencyType, quantity);
                    }
                }
            }
        }

        /// <summary>
        /// Tracking reads RewardPack, so it must run before Clear. Index 0 is removed because
        /// TryStartDropOpening took the pack from index 0. The profile is then marked dirty and
        /// saved locally and online.
        /// </summary>
        private void SaveResolvedDrops()
        {
            if (RewardPack is GachaRewardPack)
            {
                TrackGachaEvent((GachaRewardPack)RewardPack);
            }
            else
            {
                TrackLootEvent();
            }

            RewardPack.Clear();
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RewardPacks.RemoveAt(0);

            PlayerProfile.IsDirty = true;

            SingletonMonoBehaviour<SaveManager>.Instance.Save(PlayerProfile);
            OnlineMainProcess.Instance.SaveOnlineProfile(true);
        }

        /// <summary>
        /// Sends one loot event per gear, per combined material pair and per non-zero currency, all
        /// under one action id so they can be grouped as one opening.
        /// </summary>
        private void TrackLootEvent()
        {
            int refPlayerLevel = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.CurrentLevel;
            string refQuestId = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.LevelID;
            string refGameMode = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.GameMode.ToString();
            
            string actionId = MightyTrackingManager.GetTrackingUniqueId();

            int lootCount = m_collectedGears.Count;
            for (int i = 0; i < lootCount; i++)
            {
                Gear gear = m_collectedGears[i];
                MightyTrackingManager.GearTrackingData trackingData = gear.GetTrackingData();

                MightyTrackingManager.LootEvent(actionId,
                    refPlayerLevel,
                    refQuestId,
                    refGameMode,
                    /*FROM*/ "Dungeon",
                    /*ITEM_TYPE*/ "Gear",
                    /*ITEM_NAME*/ trackingData.Name,
                    /*GEAR_ILVL*/ trackingData.iLvl,
                    /*GEAR_RARITY*/ trackingData.Stars,
                    /*GEAR_SLOT*/ trackingData.Slot,
                    /*QTY*/ 1,
                    /*GEAR_AFFIX_NAME*/ trackingData.AffixName,
                    /*GEAR_AFFIX_RANK*/ trackingData.AffixRank,
                    /*GEAR_ELEMENT*/ trackingData.Element);
            }

            foreach (var pair in m_collectedMaterials)
            {
                int materialElement = 0, materialType = 0;
                ReverseCantor(pair.Key, ref materialElement, ref materialType);

                MightyTrackingManager.LootEvent(actionId,
                    refPlayerLevel,
                    refQuestId,
                    refGameMode,
                    /*FROM*/ "Dungeon",
                    /*ITEM_TYPE*/ "Material",
                    /*ITEM_NAME*/ ((MaterialType)materialType).ToString(),
                    /*GEAR_ILVL*/ 0,
                    /*GEAR_RARITY*/ GearMaterial.GetRarity((MaterialType)materialType).ToString(),
                    /*GEAR_SLOT*/ string.Empty,
                    /*QTY*/ (int)pair.Value,
                    /*GEAR_AFFIX_NAME*/ string.Empty,
                    /*GEAR_AFFIX_RANK*/ string.Empty,
                    /*GEAR_ELEMENT*/ ((MaterialElement)materialElement).ToString());
            }

            for (int i = 0; i < RewardPack.Resources.Currencies.Length; i++)
            {
                uint quantity = RewardPack.Resources.Currencies[i];
                if (quantity > 0)
                {
                    MightyCurrencyType currencyType = (MightyCurrencyType)i;
                    
                    MightyTrackingManager.LootEvent(actionId,
                        refPlayerLevel,
                        refQuestId,
                        refGameMode,
                        /*FROM*/ "Dungeon",
                        /*ITEM_TYPE*/ "Currency",
                        /*ITEM_NAME*/ currencyType.ToString(),
                        /*GEAR_ILVL*/ 0,
                        /*GEAR_RARITY*/ string.Empty,
                        /*GEAR_SLOT*/ string.Empty,
                        /*QTY*/ (int)quantity,
                        /*GEAR_AFFIX_NAME*/ string.Empty,
                        /*GEAR_AFFIX_RANK*/ string.Empty,
                        /*GEAR_ELEMENT*/ string.Empty);
                }
            }
        }

        /// <summary>
        /// The gear's flags are computed and CanBeSold is masked out, so the card never offers
        /// selling.
        /// </summary>
        private void UpdateGearMightyCard(MightyCard mc, Gear gear, CardType cardType)
        {
            MightyCard.AdditionalFlag flags = MightyCard.ComputeAdditionalFlag(gear);
            // remove CanBeSold flags to forbid sell button to appear.
            flags = flags & ~MightyCard.AdditionalFlag.CanBeSold;
            mc.SetCardData(gear, flags, cardType, DropRarity.Common);
        }

        /// <summary>
        /// Hands out pooled cards in order and creates a new one only when the pool has run out and
        /// a card slot is still free. Every card handed out is unbuttonized and appended to
        /// MightyCards.
        /// </summary>
        private MightyCard InstantiateMightyCard()
        {
            MightyCard mc = null;
            Transform mcContainer = null;
            
            // The pool grows only by this branch, so its size never exceeds CardSlots.Length.
            if (m_instantiatedCardsIndex >= m_instantiatedCards.Count)
            {
                if (m_instantiatedCardsIndex < CardSlots.Length)
                {
                    mcContainer = CardSlots[MightyCards.Count];

                    RectTransform rt = mcContainer.GetComponent<RectTransform>();
                    GameObject go = GameObject.Instantiate(MightyCardPrefab, rt, false);

                    RectTransform newrt = go.GetComponent<RectTransform>();
                    // The new card is fitted into its slot's rect with its proportions kept, and
                    // starts inactive until it is cast.
                    UITools.FitToParentHomothetically(newrt, rt);
                    mc = go.GetComponent<MightyCard>();
                    MapCardRectTransform.Add(mc, newrt);
                    m_instantiatedCards.Add(mc);
                    go.SetActive(false);
                }
                else
                {
                    // We have too many Gear Drops?!
                    // Note: "Gears" are cards with variable rarities and level, while Material and Currency cards are identify with their type and quantity each.
                }
            }
            else
            {
                // Reused cards keep their slot and rect mapping from when they were created.
                mc = m_instantiatedCards[m_instantiatedCardsIndex];
            }
            
            // Clears any button from an earlier opening. ResolveDrops buttonizes gear cards again
            // afterwards.
            mc.Unbuttonize();
            MightyCards.Add(mc);
            m_instantiatedCardsIndex++;

            return mc;
        }

        public void OnAnimationEvent(string eventName)
        {
            m_FSM.OnAnimationEvent(eventName);
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so a changed time scale changes the delay.
        /// </summary>
        private IEnumerator VFXCoroutine(GameObject VFX_GameObject, VfxComponentBase VFX, float timer)
        {
            yield return new WaitForSeconds(timer);

            VFX_GameObject.SetActive(true);
            VFX.ActivateVFX();
        }

        private void StartVFXAfterTime(GameObject VFX_GameObject, VfxComponentBase VFX_Component, float timer)
        {
            StartCoroutine(VFXCoroutine(VFX_GameObject, VFX_Component, timer));
        }

        public List<Gear> CollectedGears
        {
            get
            {
                return m_collectedGears;
            }
        }

        /// <summary>
        /// Caches currency names by enum value so that repeated tracking does not build the string
        /// each time.
        /// </summary>
        private class TrackingMightyCurrencyNameDictionary : Dictionary<int, string>
        {
            public TrackingMightyCurrencyNameDictionary()
                :
                base()
            {
            }

            public string GetName(MightyCurrencyType currency)
            {
                string value = null;
                if (!TryGetValue((int)currency, out value))
                {
                    value = currency.ToString();
                    Add((int)currency, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Caches "type_element" strings for material tracking, keyed by the packed pair.
        /// </summary>
        private class TrackingMaterialNameDictionary : Dictionary<int, string>
        {
            public TrackingMaterialNameDictionary()
                :
                base()
            {
            }

            public string GetName(MaterialType materialType, MaterialElement materialElement)
            {
                int key = GetKey(materialType, materialElement);
                string value = null;
                if (!TryGetValue(key, out value))
                {
                    value = string.Format("{0}_{1}", materialType, materialElement);
                    Add(key, value);
                }
                return value;
            }

            /// <summary>
            /// Type goes in the upper 16 bits and element in the lower ones. Type 3 and element 2
            /// give 0x30002, which is 196610.
            /// </summary>
            private int GetKey(MaterialType a, MaterialElement b)
            {
                int type = ((int)a) << 16;
                return type | ((int)b);
            }
        }

        private static TrackingMightyCurrencyNameDictionary s_trackingMightyCurrencyNameDictionary = new TrackingMightyCurrencyNameDictionary();
        private static TrackingMaterialNameDictionary s_trackingMaterialNameDictionary = new TrackingMaterialNameDictionary();
        /// <summary>
        /// Only packs carrying tracking info are reported. Gear, materials and currencies share one
        /// action id and the pack's type, currency and price.
        /// </summary>
        private void TrackGachaEvent(GachaRewardPack gachaRewardPack)
        {
            if (!gachaRewardPack.HasTrackingInfo)
            {
                return;
            }

            string gachaType = gachaRewardPack.GachaType;
            string gachaCurrency = gachaRewardPack.GachaCurrency.ToString();
            float gachaPrice = gachaRewardPack.GachaPrice;

            string actionId = MightyTrackingManager.GetTrackingUniqueId();
            foreach (Gear gear in m_collectedGears)
            {
                SendTrackingEvent_Gear(actionId, gachaType, gachaCurrency, gachaPrice, gear);
            }

            foreach (var pair in m_collectedMaterials)
            {
                int materialElement = 0, materialType = 0;
                ReverseCantor(pair.Key, ref materialElement, ref materialType);

                int quantity = (int)pair.Value;

                SendTrackingEvent_Material(actionId, gachaType, gachaCurrency, gachaPrice, (MaterialType)materialType, (MaterialElement)materialElement, quantity);
            }

            for (int i = 0; i < gachaRewardPack.Resources.Currencies.Length; i++)
            {
                int quantity = (int)gachaRewardPack.Resources.Currencies[i];
                if (quantity > 0)
                {
                    MightyCurrencyType currencyType = (MightyCurrencyType)i;

                    SendTrackingEvent_Currency(actionId, gachaType, gachaCurrency, gachaPrice, currencyType, quantity);
                }
            }
        }

        private void SendTrackingEvent_Currency(string actionId, string gachaType, string gachaCurrency, float gachaPrice, MightyCurrencyType currency, int quantity)
        {
            string currencyName = s_trackingMightyCurrencyNameDictionary.GetName(currency);

            MightyTrackingManager.GachaEvent(actionId,
                gachaType,
                gachaCurrency,
                gachaPrice,
                "Currency",
                quantity,
                new MightyTrackingManager.GearTrackingData
                {
                    Name = currencyName,
                });
        }

        private void SendTrackingEvent_Gear(string actionId, string gachaType, string gachaCurrency, float gachaPrice, Gear gear)
        {
            MightyTrackingManager.GearTrackingData gearTrackingData = gear.GetTrackingData();
            
            MightyTrackingManager.GachaEvent(actionId,
                gachaType,
                gachaCurrency,
                gachaPrice,
                "Gear",
                1,
                gearTrackingData);
        }

        private void SendTrackingEvent_Material(string actionId, string gachaType, string gachaCurrency, float gachaPrice, MaterialType materialType, MaterialElement materialElement, int quantity)
        {
            string materialName = s_trackingMaterialNameDictionary.GetName(materialType, materialElement);

            MightyTrackingManager.GachaEvent(actionId,
                gachaType,
                gachaCurrency,
                gachaPrice,
                "Material",
                quantity,
                new MightyTrackingManager.GearTrackingData
                {
                    Name = materialName,
                });
        }
    }
}
