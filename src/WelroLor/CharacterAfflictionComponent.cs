/*
 * Keeps the afflictions running on a character, grouped by type into nine managers held in an
 * array indexed by (int)AfflictionType. Afflict first checks immunity against a liability table
 * filled by InitializeAfflictionLiabilities. It then hands the data to the manager for its type,
 * which either restarts a matching instance or generates a new one. ManualUpdate clears every
 * action fetter, then updates each manager; a manager drops any instance that reports itself
 * inactive after its update. Start and stop watchers registered on the component are copied into
 * an instance when the first StartAffliction overload creates it.
 */
using UnityEngine;
using System.Collections.Generic;

using Rendavio;


namespace WelroLor
{
    /**
     * This is an allegory for regular afflictions (debuffs) that are handled through regular hitboxes.
     * It was specifically built for special afflictions where we can infinitely apply it on a character until we tell it to stop.
     * E.g.: boar's circle
     */
    public class CharacterAfflictionComponent : CharacterGameComponent
    {
        /// <summary>
        /// Nine entries, one per affliction type index 0 to 8. IsAfflicted and Afflict index it
        /// directly by casting the type, so a type value outside 0..8 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private CharacterAfflictionManager[] m_afflictionManagers;
        /// <summary>
        /// Filled only through InitializeAfflictionLiabilities, which copies each type's value from
        /// another table rather than keeping a reference to that table.
        /// </summary>
        private AfflictionLiabilitiesComponent m_afflictionLiabilitiesComponent;
        protected MightyActionFettersComponent m_afflictionActionFettersComponent;
        
        //------------------------------------------------------------

        public CharacterAfflictionComponent( GameCharacter character ) : base( character )
        {
            InitializeAfflictionManagers();
            m_afflictionLiabilitiesComponent = new AfflictionLiabilitiesComponent();
            m_afflictionActionFettersComponent = new MightyActionFettersComponent();
        }

        public MightyActionFettersComponent AfflictionActionFettersComponent { get { return m_afflictionActionFettersComponent; } }

        //------------------------------------------------------------

        public void Reset()
        {
            var afflictionManagerCount = m_afflictionManagers.Length;

            for( int afflictionManagerIndex = 0; afflictionManagerIndex < afflictionManagerCount; afflictionManagerIndex++ )
            {
                var afflictionManager = m_afflictionManagers[ afflictionManagerIndex ];

                // Cosmetics are stopped before each manager's Reset. The manager's Reset calls
                // Reset on each of its instances but leaves them in its list.
                afflictionManager.StopCosmetics( character );
                afflictionManager.Reset();
            }
        }

        //------------------------------------------------------------

        private void InitializeAfflictionManagers()
        {
            // Hard-coded to nine, matching the loop in InitializeAfflictionLiabilities. Each
            // manager gets a back reference to this component so it can read the watcher lists.
            var afflictionManagerCount = 9;

            m_afflictionManagers = new CharacterAfflictionManager[ afflictionManagerCount ];

            for( int afflictionManagerIndex = 0; afflictionManagerIndex < afflictionManagerCount; afflictionManagerIndex++ )
            {
                m_afflictionManagers[ afflictionManagerIndex ] = new CharacterAfflictionManager( this );
            }
        }

        //------------------------------------------------------------

        public void InitializeAfflictionLiabilities( AfflictionLiabilitiesComponent afflictionLiabilitiesComponent )
        {
            var afflictionTypeCount = 9;

            for( int afflictionIndex = 0; afflictionIndex < afflictionTypeCount; afflictionIndex++ )
            {
                // Only type values 0 to 8 are copied; a type beyond that is never copied into this
                // component's table.
                var afflictionType = ( AfflictionType ) afflictionIndex;
                
                m_afflictionLiabilitiesComponent.SetAfflictionLiability( afflictionType, afflictionLiabilitiesComponent.IsLiableTo( afflictionType ) );
            }
        }

        //------------------------------------------------------------

        public void ManualUpdate()
        {
            // All fetters are cleared before the managers update. After this pass, a fetter is set
            // only if something sets it during the updates below.
            AfflictionActionFettersComponent.SetAllActionFetter( false );

            var afflictionManagerCount = m_afflictionManagers.Length;

            for( int afflictionManagerIndex = 0; afflictionManagerIndex < afflictionManagerCount; afflictionManagerIndex++ )
            {
                var afflictionManager = m_afflictionManagers[ afflictionManagerIndex ];

                afflictionManager.Update( character );
            }
        }

        //------------------------------------------------------------

        /**
         * Check if specified affliction type is present on character
         */
        public bool IsAfflicted( AfflictionType afflictionType )
        {
            return m_afflictionManagers[ ( int ) afflictionType ].HasRunningAffliction();
        }

        //------------------------------------------------------------

        /**
         * Check if specified combined affliction type is present on character ( possibly a subset of it )
         */
        public bool IsImmunized( AfflictionData afflictionData )
        {
            // The overall type is checked first; per-effect types are only checked for data with
            // more than one effect. Example: data whose overall type is liable but whose second
            // effect's type is not is still treated as immune.
            if( IsImmunized( afflictionData.GetAfflictionType() ) )
                return true;

            var effectsCount = afflictionData.m_EffectsData.Count;
            if( effectsCount > 1 )
            {
                for( int combinedAfflictionIndex = 0; combinedAfflictionIndex < effectsCount; combinedAfflictionIndex++ )
                {
                    var afflictionType = afflictionData.m_EffectsData[ combinedAfflictionIndex ].GetAfflictionType();

                    if( IsImmunized( afflictionType ) )
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        //------------------------------------------------------------

        public bool IsImmunized( AfflictionType afflictionType )
        {
            // Immunity is simply the negation of liability in this component's own table.
            return !m_afflictionLiabilitiesComponent.IsLiableTo( afflictionType ); 
        }

        //------------------------------------------------------------

        public void Afflict( AfflictionData afflictionData, AfflictionDataModifiers afflictionDataModifiers, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId )
        {
            // Immune data is dropped silently: nothing is started and no instance is created.
            if( IsImmunized( afflictionData ) )
                return;

            // Routed by the data's overall type, so all effects of a combined affliction share
            // that one manager.
            m_afflictionManagers[ ( int ) afflictionData.GetAfflictionType() ].StartAffliction( character, afflictionData, afflictionDataModifiers, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId );
        }

        public IAffliction Afflict( AfflictionData afflictionData, AfflictionDataModifiers afflictionDataModifiers, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, int afflictionEffectDataIndex )
        {
            // afflictionEffectDataIndex must be a valid index into m_EffectsData. This overload
            // performs no IsImmunized check and routes by the chosen effect's own type, so effects
            // of one data can land in different managers.
            var afflictionEffectData = afflictionData.m_EffectsData[ afflictionEffectDataIndex ];
            return m_afflictionManagers[ ( int ) afflictionEffectData.GetAfflictionType() ].StartAffliction( character, afflictionData, afflictionDataModifiers, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionEffectDataIndex );
        }

        //------------------------------------------------------------

        public void StopAfflictionCosmetics()
        {
            var afflictionManagerCount = m_afflictionManagers.Length;

            for( int afflictionHandlerIndex = 0; afflictionHandlerIndex < afflictionManagerCount; afflictionHandlerIndex++ )
            {
                m_afflictionManagers[ afflictionHandlerIndex ].StopCosmetics( character );
            }
        }

        private sealed class CharacterAfflictionManager
        {
            private CharacterAfflictionComponent m_AfflictionComponentRef;
            /// <summary>
            /// Instances currently kept by this manager. An entry leaves only through Update, once
            /// its IsActive is false.
            /// </summary>
            private List<IAffliction> m_Afflictions = new List<IAffliction>(); 

            public CharacterAfflictionManager( CharacterAfflictionComponent afflictionComponentRef )
            {
                this.m_AfflictionComponentRef = afflictionComponentRef;
            }

            public IAffliction StartAffliction( GameCharacter character, AfflictionData afflictionData, AfflictionDataModifiers afflictionDataModifiers, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId )
            {
                var afflictionInstance = FindAfflictionInstance( afflictionData, sourceId );
                if( afflictionInstance == null )
                {
                    afflictionInstance = afflictionData.GenerateAffliction();
                    m_Afflictions.Add( afflictionInstance );

                    // Watchers are copied only when the instance is created. Watchers registered
                    // on the component later do not reach instances already in the list.
                    RegisterAfflictionWatcher( afflictionInstance );
                }

                // Start is called on found and new instances alike. A repeat hit therefore
                // restarts the existing instance with the new source stats, modifiers and source
                // id instead of adding another.
                afflictionInstance.Start( character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers );

                return afflictionInstance;
            }

            public IAffliction StartAffliction( GameCharacter character, AfflictionData afflictionData, AfflictionDataModifiers afflictionDataModifiers, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, int afflictionEffectDataIndex )
            {
                var afflictionInstance = FindAfflictionInstance( afflictionData, sourceId, afflictionEffectDataIndex );
                if( afflictionInstance == null )
                {
                    var afflictionEffectData = afflictionData.m_EffectsData[ afflictionEffectDataIndex ];
                    // The instance is generated from the single effect, with the whole data passed
                    // along.
                    afflictionInstance = afflictionEffectData.GenerateAffliction( afflictionData );
                    m_Afflictions.Add( afflictionInstance );
                }

                afflictionInstance.Start( character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers );

                return afflictionInstance;
            }

            /**
             * Check if there is already an existing affliction in play. It can be interpreted as a way to avoid
             * leak of performances over time ( at this point, it would just refresh the current affliction by
             * resetting it's timer ) and / or just avoid reintensifying the same affliction over and over again.
             * E.g. Ragon's heavy from Cult event, towards Wylk.
             */
            public IAffliction FindAfflictionInstance( AfflictionData afflictionData, ushort sourceId )
            {
                var afflictionInstanceCount = m_Afflictions.Count;
                for( int afflictionIndex = 0; afflictionIndex < afflictionInstanceCount; afflictionIndex++ )
                {
                    var afflictionInstance = m_Afflictions[ afflictionIndex ];

                    // Matching order: the instance must share the data; a composed affliction then
                    // matches whatever the source; otherwise the first effect's m_IsSourceSpecific
                    // decides. Example: with it false, hits from sources 3 and 7 share one
                    // instance; with it true, each source gets its own.
                    if( !afflictionInstance.IsSharingSameData( afflictionData ) )
                        continue;

                    if( afflictionData.IsComposedAffliction() )
                        return afflictionInstance;

                    var afflictionEffectdata = afflictionData.m_EffectsData[ 0 ];
                    if( !afflictionEffectdata.m_IsSourceSpecific || afflictionInstance.IsSharingSameSource( sourceId ) )
                        return afflictionInstance;
                }

                return null;
            }

            public IAffliction FindAfflictionInstance( AfflictionData afflictionData, ushort sourceId, int afflictionEffectDataIndex )
            {
                var afflictionInstanceCount = m_Afflictions.Count;
                for( int afflictionIndex = 0; afflictionIndex < afflictionInstanceCount; afflictionIndex++ )
                {
                    var afflictionInstance = m_Afflictions[ afflictionIndex ];

                    if( !afflictionInstance.IsSharingSameData( afflictionData ) )
                        continue;

                    // Source specificity here is read from the effect at the given index rather
                    // than the first effect, and composed data gets no special case.
                    var afflictionEffectdata = afflictionData.m_EffectsData[ afflictionEffectDataIndex ];
                    if( !afflictionEffectdata.m_IsSourceSpecific || afflictionInstance.IsSharingSameSource( sourceId ) )
                        return afflictionInstance;
                }

                return null;
            }

            public void Reset()
            {
                var afflictionCount = m_Afflictions.Count;
                for( int afflictionIndex = 0; afflictionIndex < afflictionCount; afflictionIndex++ )
                {
                    m_Afflictions[ afflictionIndex ].Reset();
                }
            }

            public void Update( GameCharacter character )
            {
                var afflictionInstanceCount = m_Afflictions.Count;
                // Backwards so that RemoveAt does not skip the entry that shifts into the freed
                // slot.
                for( int afflictionIndex = afflictionInstanceCount - 1; afflictionIndex >= 0; afflictionIndex-- )
                {
                    var afflictionInstance = m_Afflictions[ afflictionIndex ];

                    afflictionInstance.Update( character );
                    // Activity is tested after Update, so an instance that ends during this update
                    // is removed in the same pass.
                    if( !afflictionInstance.IsActive() )
                    {
                        m_Afflictions.RemoveAt( afflictionIndex );
                    }
                }
            }

            public void StopCosmetics( GameCharacter character )
            {
                var effectCount = m_Afflictions.Count;
                for( int effectIndex = 0; effectIndex < effectCount; effectIndex++ )
                {
                    m_Afflictions[ effectIndex ].StopCosmetics( character );
                }
            }

            //------------------------------------------------------------

            public bool HasRunningAffliction()
            {
                // Counts instances not yet pruned by Update. An instance that went inactive since
                // the last Update still counts as running.
                return m_Afflictions.Count > 0;
            }

            private void RegisterAfflictionWatcher( IAffliction affliction )
            {
                // Reads the owning component's private watcher lists, which a nested class is
                // allowed to access.
                var afflictionStartWatcherCount = m_AfflictionComponentRef.m_AlterationStartedWatchers.Count;
                for( int afflictionWatcherIndex = 0; afflictionWatcherIndex < afflictionStartWatcherCount; afflictionWatcherIndex++ )
                {
                    affliction.RegisterAlterationStartedWatcher( m_AfflictionComponentRef.m_AlterationStartedWatchers[ afflictionWatcherIndex ] );
                }

                var afflictionStopWatcherCount = m_AfflictionComponentRef.m_AlterationStoppedWatchers.Count;
                for( int afflictionWatcherIndex = 0; afflictionWatcherIndex < afflictionStopWatcherCount; afflictionWatcherIndex++ )
                {
                    affliction.RegisterAlterationStoppedWatcher( m_AfflictionComponentRef.m_AlterationStoppedWatchers[ afflictionWatcherIndex ] );
                }
            }
        }

        /// <summary>
        /// Initialized in their declarations, so they exist before the constructor body runs.
        /// Registration only appends, so a watcher registered twice is passed to new instances
        /// twice.
        /// </summary>
        private List<OnAlterationStarted> m_AlterationStartedWatchers = new List<OnAlterationStarted>();
        private List<OnAlterationStopped> m_AlterationStoppedWatchers = new List<OnAlterationStopped>();

        public void RegisterAlterationStartedWatcher( OnAlterationStarted watcher )
        {
            m_AlterationStartedWatchers.Add( watcher );
        }

        public void RegisterAlterationStoppedWatcher( OnAlterationStopped watcher )
        {
            m_AlterationStoppedWatchers.Add( watcher );
        }
    }
}
