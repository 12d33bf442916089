/*
 * Tracks timed changes to a character's action time factor, keeping one entry per effect and
 * source, and folds the active entries into a single value. The outer component only forwards
 * Reset, ManualUpdate, start, stop and factor queries to a private TimeFactorAlterationManager,
 * which owns the list of entries. ManualUpdate must be called each game tick for finite entries to
 * age and expire. GetActionTimeFactor sums whatever is active at the moment it is called. Starting
 * an entry may attach a composed vfx to the character and notifies the start watcher. Stopping
 * one, whether by request, expiry or Reset, ends its vfx, removes it and notifies the stop
 * watcher.
 */
using Rendavio;
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
    /**
     * This component handles the case where some character's has its action speed altered.
     */
    public class CharacterActionAlterationComponent : CharacterBaseComponent, IBuffComponent
    {
        /// <summary>
        /// Neutral starting value for the factor. ApplyAlteration adds every active entry's
        /// ActionTimeFactor to it, and returns it unchanged when nothing is active.
        /// </summary>
        private const float ACTION_TIME_FACTOR_DEFAULT = 1f;

        private TimeFactorAlterationManager m_timeFactorAlterationManager;

        //------------------------------------------------------------

        public CharacterActionAlterationComponent( GameCharacter character ) : base( character ) 
        {
            m_timeFactorAlterationManager = new TimeFactorAlterationManager( character );
        }


        //------------------------------------------------------------

        public void Reset()
        {
            m_timeFactorAlterationManager.Reset();
        }


        //------------------------------------------------------------

        public void ManualUpdate()
        {
            m_timeFactorAlterationManager.ManualUpdate();
        }

        //------------------------------------------------------------

        public void StartActionAlteration( ActionAlterationEffectData alterationEffectData, ushort sourceId )
        {
            m_timeFactorAlterationManager.StartAlteration( alterationEffectData, sourceId );
        }

        //------------------------------------------------------------

        public void StopActionAlteration( ActionAlterationEffectData alterationEffectData, ushort sourceId )
        {
            m_timeFactorAlterationManager.StopAlteration( alterationEffectData, sourceId );
        }

        //------------------------------------------------------------

        public float GetActionTimeFactor()
        {
            // Recomputed on every call from the live list, so the result changes as soon as an
            // entry starts or stops, not only after ManualUpdate.
            return m_timeFactorAlterationManager.ApplyAlteration();
        }


        #region IBuffComponent methods

        /// <summary>
        /// The manager implements IBuffComponent explicitly, so the cast is needed to reach its
        /// RegisterBuffWatchers. The watchers end up stored only in the manager.
        /// </summary>
        void IBuffComponent.RegisterBuffWatchers( BuffActionWatcher startBuff, BuffActionWatcher stopBuff )
        {
            ((IBuffComponent) m_timeFactorAlterationManager).RegisterBuffWatchers( startBuff, stopBuff );
        }

        #endregion


        private class TimeFactorAlterationManager : IBuffComponent
        {
            private GameCharacter m_gameCharacter;

            /// <summary>
            /// Active entries in start order. Every removal goes through ActuallyStopAlteration,
            /// which removes by reference, so the object found by search or by index is the one
            /// taken out.
            /// </summary>
            private List<TimeFactorAlterationData> m_alterations;

            /// <summary>
            /// Either watcher may be null until RegisterBuffWatchers runs; in that case
            /// CallBuffWatcher skips the notification.
            /// </summary>
            private BuffActionWatcher m_startBuffWatcher;
            private BuffActionWatcher m_stopBuffWatcher;



            private class TimeFactorAlterationData
            {
                public ActionAlterationEffectData EffectData;
                public ushort SourceId;
                /// <summary>
                /// Seconds elapsed since the entry was started or last restarted. It is only
                /// advanced for non-infinite effects.
                /// </summary>
                public float Timer;
                /// <summary>
                /// Created for every entry, even when the effect has no vfx; StopAlterationVfx
                /// checks IsRunning before ending it.
                /// </summary>
                public PoolableComposedVfx Vfx;
            }


            public TimeFactorAlterationManager( GameCharacter gameCharacter )
            {
                m_gameCharacter = gameCharacter;

                m_alterations = new List<TimeFactorAlterationData>();
            }


            public void Reset()
            {
                ClearAlterations();
            }


            public void ManualUpdate()
            {
                UpdateAlterations();
            }


            private void UpdateAlterations()
            {
                var alterationCount = m_alterations.Count;

                // Walks backwards because StopAlteration removes the current entry; a forward walk
                // would skip the entry that slides into its index.
                for( var alterationIndex = alterationCount-1; alterationIndex >= 0; alterationIndex-- )
                {
                    var alterationData = m_alterations[ alterationIndex ];

                    if( !alterationData.EffectData.Infinite )
                    {
                        alterationData.Timer += TimeManager.GameDeltaTime;

                        // The comparison is strict. Example: with Duration 2 and ticks of 0.5
                        // seconds, the timer reaches 2.0 on the fourth tick and the entry stops on
                        // the fifth, at 2.5.
                        if( alterationData.Timer > alterationData.EffectData.Duration )
                        {
                            StopAlteration( alterationIndex );
                        }
                    }
                }
            }


            /// <summary>
            /// Starting an alteration that is already running only restarts its timer. No second
            /// entry, vfx or start watcher call is made, so the same effect from the same source
            /// never adds its factor twice.
            /// </summary>
            public void StartAlteration( ActionAlterationEffectData alterationEffectData, ushort sourceId )
            {
                // Two sources applying equal effect data get separate entries, and ApplyAlteration
                // then adds both of their factors.
                var previousAlterationData = FindAlterationData( alterationEffectData, sourceId );

                //Get past alteration if already present and reset timer
                if( previousAlterationData != null )
                {
                    //Update the alteration data within the buff no matter what.
                    previousAlterationData.Timer = 0;

                    return;
                }
                else //Otherwise create new alteration data and add it to group
                {
                    // SourceId is kept so that each source owns its own entry.
                    var alterationData               = new TimeFactorAlterationData();
                          alterationData.EffectData  = alterationEffectData;
                          alterationData.SourceId    = sourceId;
                          alterationData.Timer       = 0f;
                          alterationData.Vfx         = new PoolableComposedVfx();
                    // The vfx is started before the entry is added to the list and before the
                    // start watcher fires.
                    StartAlterationVfx( alterationData );           

                    m_alterations.Add( alterationData ); //Start the buff

                    CallBuffWatcher( alterationEffectData, m_startBuffWatcher );
                }
            }


            private void CallBuffWatcher( ActionAlterationEffectData alterationEffectData, BuffActionWatcher watcher )
            {
                // Silent effects still change the factor; they only skip the notification. The
                // reported duration is the configured Duration, not the time left.
                if( watcher != null && alterationEffectData.IsSilent == false )
                {
                    watcher( BuffType.ASPD, alterationEffectData.Duration );
                }
            }


            private void StartAlterationVfx( TimeFactorAlterationData alterationData )
            {
                if( alterationData.EffectData.Vfx == null )
                    return;

                // Initialize runs first so that HasMandatoryData can judge the configured vfx. If
                // the required data is missing, the vfx is neither attached nor activated.
                alterationData.Vfx.Initialize( alterationData.EffectData.Vfx );
                var composedVfx = alterationData.Vfx;
                if( composedVfx.HasMandatoryData() )
                {
                    m_gameCharacter.AttachVfx<PoolableComposedVfx>( composedVfx, Vector3.zero );

                    composedVfx.ActivateVFX();
                }
            }


            //------------------------------------------------------------

            /**
             * Stop an alteration inside a buff
             */
            private void StopAlteration( int alterationIndex )
            {
                //Get the alteration which matches the ability type and ID
                var alterationData = m_alterations[ alterationIndex ];

                // The index must be valid for the current list. Callers pass indices taken from
                // their own backward loops.
                ActuallyStopAlteration( alterationData );
            }

            //------------------------------------------------------------

            /**
             * Stop an alteration inside a buff
             */
            public void StopAlteration( ActionAlterationEffectData alterationEffectData, ushort sourceId )
            {
                //Get the alteration which matches the ability type and ID
                var alterationData = FindAlterationData( alterationEffectData, sourceId );
                // Stopping an entry that is not present, or has already expired, does nothing: no
                // vfx work and no stop watcher call.
                if( alterationData == null )
                    return;

                ActuallyStopAlteration( alterationData );
            }

            //-------------------------------------------------

            private void ActuallyStopAlteration( TimeFactorAlterationData alterationData )
            {
                // The order is: vfx ended, entry removed, then stop watcher called. A watcher that
                // queries the factor therefore sees it without this entry.
                StopAlterationVfx( alterationData );
                m_alterations.Remove( alterationData );

                CallBuffWatcher( alterationData.EffectData, m_stopBuffWatcher );


            }


            private void StopAlterationVfx( TimeFactorAlterationData alterationData )
            {
                var composedVfx = alterationData.Vfx;
                if( composedVfx != null &&
                    composedVfx.IsRunning() )
                {
                    composedVfx.Detach();
                    composedVfx.EndVfx();
                }
            }


            //------------------------------------------------------------

            private void ClearAlterations()
            {
                //Stop all alterations
                var alterationCount = m_alterations.Count;

                // Backwards for the same reason as in UpdateAlterations. Each cleared entry also
                // fires the stop watcher unless its effect is silent.
                for( var alterationIndex = alterationCount-1; alterationIndex >= 0; alterationIndex-- )
                {
                    StopAlteration( alterationIndex );
                }
            }


            private TimeFactorAlterationData FindAlterationData( ActionAlterationEffectData alterationEffetData, ushort sourceId )
            {
                var alterationCount = m_alterations.Count;

                // Returns the first match. StartAlteration only adds after this search fails, so
                // there is at most one entry per effect-and-source pair.
                for( var alterationIndex = 0; alterationIndex < alterationCount; alterationIndex++ )
                {
                    var alteration = m_alterations[ alterationIndex ];

                    // Matching uses EffectData.Equals and the source id.
                    if( alteration.SourceId == sourceId && alteration.EffectData.Equals( alterationEffetData ) )
                    {
                        return alteration;
                    }
                }

                return null;
            }


            //------------------------------------------------------------

            public float ApplyAlteration()
            {
                var actionTimefactor = ACTION_TIME_FACTOR_DEFAULT; //starting point

                //Get default value, no alteration
                var alterationsCount = m_alterations.Count;
                // This early return gives the same 1 the loop would produce; it only skips the
                // loop.
                if( alterationsCount == 0 )
                {
                    return ACTION_TIME_FACTOR_DEFAULT;
                }

                //Ok, we got some alterations, so let's process them.
                for( var alterationIndex = 0; alterationIndex < alterationsCount; alterationIndex++ )
                {
                    var alterationData = m_alterations[ alterationIndex ];

                    // Factors add rather than multiply, and the sum has a floor of 0.5 with no
                    // upper bound. Example: entries of -0.3 and -0.4 give 1 - 0.7 = 0.3, which is
                    // returned as 0.5; entries of +0.2 and +0.5 give 1.7.
                    actionTimefactor += alterationData.EffectData.ActionTimeFactor;
                }

                //Return final value, keep an eye and clamp it
                return Mathf.Max( 0.5f, actionTimefactor );
            }


            #region IBuffComponent methods

            void IBuffComponent.RegisterBuffWatchers( BuffActionWatcher startBuffWatcher, BuffActionWatcher stopBuffWatcher )
            {
                // Each call replaces the previous pair. Passing null turns off that kind of
                // notification.
                m_startBuffWatcher = startBuffWatcher;
                m_stopBuffWatcher = stopBuffWatcher;
            }

            #endregion
        }
    }
}
