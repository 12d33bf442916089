/*
 * Defines the BuffData value type and the component that holds a character's active buffs as a
 * list of those values. Seconds-based buffs count down in ManualUpdate, attack-counted buffs lose
 * one per OnHitLanded, and infinite ones do not count down; ManualUpdate stops any buff whose
 * Duration has reached zero. Stopping a buff removes the entry, tells the character through
 * StopBuff and notifies the stop watcher. Starting one appends it and notifies the start watcher.
 * Because BuffData is a struct, every change to an entry is made on a copy and written back into
 * the list.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public struct BuffData
    {
        public string Id;
        public BuffEffectsData BuffEffectsData;
        public float Duration;
        public float InitialDuration;
        public BuffDurationType DurationType;
        public BuffVfxData[] BuffVfxArray;
        public bool IsSilentBuff;
        public bool Unstackable;
        public ushort SourceId;
        public BuffType CustomBuffType;

        public BuffData( string id, GameStats statName, float statValue, bool isRelative, float duration, BuffVfxData[] buffVfxArray, bool unstackable = false, BuffDurationType durationType = BuffDurationType.Seconds, bool isSilent = false, BuffType customBuffType = BuffType.Undefined )
        {
            // Only the effect at index (int)statName is given a value and relative flag here.
            var buffStatEffects = new BuffEffectsData( 6 );
            buffStatEffects.BuffStatEffects[ ( int ) statName ].Value      = statValue;
            buffStatEffects.BuffStatEffects[ ( int ) statName ].IsRelative = isRelative;

            Id = id;
            BuffEffectsData = new BuffEffectsData( buffStatEffects );
            // InitialDuration keeps the starting value for watcher reports while Duration is
            // counted down.
            InitialDuration = duration;
            Duration = duration;
            BuffVfxArray = buffVfxArray;
            DurationType = durationType;
            IsSilentBuff = isSilent;
            Unstackable = unstackable;
            CustomBuffType = customBuffType;
            // This overload always uses source id 0.
            SourceId = 0;
        }

        public BuffData( string id, BuffEffectsData buffEffectsData, float duration, BuffVfxData[] buffVfxArray, ushort sourceId, bool unstackable = false, BuffDurationType durationType = BuffDurationType.Seconds, bool isSilent = false, BuffType customBuffType = BuffType.Undefined )
        {
            Id = id;
            BuffEffectsData = new BuffEffectsData( buffEffectsData );
            InitialDuration = duration;
            Duration = duration;
            BuffVfxArray = buffVfxArray;
            DurationType = durationType;
            IsSilentBuff = isSilent;
            SourceId = sourceId;
            Unstackable = unstackable;
            CustomBuffType = customBuffType;
        }

        //-------------------------------------------------------------
        //Equality by id, necessary to do buff stacking as intended

        public override bool Equals( object obj )
        {
            // Only Id is compared, so two buffs with the same Id but different source, effects or
            // duration are equal. HasBuff relies on this through List.Contains.
            return Id == ((BuffData)obj).Id;
        }

        /**
         * GetHashCode needs to be overriden when Equals is, otherwise you get a compiler warning
         */
        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, so equal buffs hash alike.
            return Id.GetHashCode();
        }

        //-------------------------------------------------------------


        //-------------------------------------------------------------
        //Methods to represent the buff as a string

        public override string ToString()
        {
            return string.Format( "{0} {1} {2}", 
                                  BuffEffectsData.ToString(),
                                  Duration, 
                                  DurationType
                                  );
        }
    }


    public sealed class CharacterBuffComponent : CharacterGameComponent, IBuffComponent
    {
        private List<BuffData> m_buffs;

        private BuffActionWatcher m_startBuffWatcher;
        private BuffActionWatcher m_stopBuffWatcher;

        //------------------------------------------------------------

        public CharacterBuffComponent( GameCharacter character ) : base( character )
        {
            m_buffs = new List<BuffData>();
        }

        //------------------------------------------------------------

        public void Reset()
        {
            for( int buffIndex = m_buffs.Count - 1; buffIndex >= 0; buffIndex-- )
            {
                StopBuff( m_buffs[ buffIndex ], buffIndex );
            }
        }

        //------------------------------------------------------------

        public void ManualUpdate()
        {
            // Backwards so that StopBuff's RemoveAt does not skip the next entry.
            for( int buffIndex = m_buffs.Count - 1; buffIndex >= 0; buffIndex-- )
            {
                var buffData = m_buffs[ buffIndex ];

                // Infinite buffs are pinned to 1 on each update, so ManualUpdate never stops them.
                // NbAttacks buffs are not counted down here, but they are stopped here once
                // OnHitLanded has brought them to zero.
                if( buffData.DurationType == BuffDurationType.Seconds )
                {
                    buffData.Duration -= TimeManager.GameDeltaTime;
                }
                else if( buffData.DurationType == BuffDurationType.Infinite )
                {
                    buffData.Duration = 1; //Bleh...
                }
                m_buffs[ buffIndex ] = buffData; //This needs to be done because buffData is a struct, which means struct.Duration changes do not affect the other struct values

                // Example: a NbAttacks buff with Duration 2 drops to 0 after two hits and is
                // stopped on the next ManualUpdate.
                if( buffData.Duration <= 0 )
                {
                    StopBuff( buffData, buffIndex ); //My collection is being altered in the update method.
                }
            }
        }

        //-------------------------------------------------

        /**
         * Return true if the exact match of the modifier is already here in the character buffs, false if not.
         */
        public bool HasBuff( BuffData buff )
        {
            return m_buffs.Contains( buff );
        }

        //-------------------------------------------------

        /**
         * Start a buff to be managed from the character buffs array.
         * After this method has been called, other components of the basegamecharacter system will pick up the buff and
         * manage its effects.
         */
        public void StartBuff( BuffData buff )
        {
            // Appended as given. This method consults neither HasBuff nor Unstackable, so a buff
            // started twice is held twice.
            m_buffs.Add( buff ); //Start the buff
            OnBuffComponentAction( buff, m_startBuffWatcher );
        }

        //------------------------------------------------------------

        private void StopBuff( BuffData buff, int index )
        {
            // Removed by index, so index must be where buff sits. The character and the stop
            // watcher are told after the removal.
            m_buffs.RemoveAt( index );
            character.StopBuff( buff );
            OnBuffComponentAction( buff, m_stopBuffWatcher );
        }


        private void OnBuffComponentAction( BuffData buff, BuffActionWatcher watcher )
        {
            if( watcher == null )
                return;

            if( !buff.IsSilentBuff )
            {
                // A custom type produces one notification. Otherwise there is one notification per
                // stat effect that IsSet, with the effect's array index cast to BuffType. Both
                // cases report InitialDuration, not the time left.
                if( buff.CustomBuffType != BuffType.Undefined )
                {
                    watcher( buff.CustomBuffType, buff.InitialDuration );
                }
                else
                {
                    var length = buff.BuffEffectsData.BuffStatEffects.Length;
                    for( var buffEffectIndex = 0; buffEffectIndex < length; buffEffectIndex++ )
                    {
                        var buffEffect = buff.BuffEffectsData.BuffStatEffects[ buffEffectIndex ];
    
                        if( buffEffect.IsSet() )
                        {
                            watcher( ( BuffType ) buffEffectIndex, buff.InitialDuration );
                        }
                    }
                }
            }
        }

        //------------------------------------------------------------

        /**
         * Trigger the end of a specific buff, given its buff index
         */
        public void AbortBuff( BuffEffectsData buffEffectsData, ushort sourceId )
        {
            var buffCount = m_buffs.Count;
            // Matches on effects data and source rather than Id. It searches from the end and
            // stops after the first hit, so only the most recently added match ends.
            for( int buffIndex = buffCount - 1; buffIndex >= 0; buffIndex-- )
            {
                var buffData = m_buffs[ buffIndex ];

                if( buffData.BuffEffectsData.Equals( buffEffectsData ) &&
                    buffData.SourceId == sourceId )
                {
                    StopBuff( buffData, buffIndex ); //My collection is being altered in the update method.
                    return;
                }
            }
        }

        //-------------------------------------------------

        public bool IsBuffed( GameStats buffType, ref float value )
        {
            var buffsCount = m_buffs.Count;

            for( int i = 0; i < buffsCount; i++ )
            {
                var buff = m_buffs[ i ];

                // Returns the first buff in list order with a positive value for that stat. Zero
                // and negative values are skipped, and value is left untouched when no buff
                // matches.
                var attackValue = buff.BuffEffectsData.BuffStatEffects[ ( int ) buffType ].Value;
                if( attackValue > 0 )
                {
                    value = attackValue;
                    return true;
                }
            }

            return false;
        }

        //-------------------------------------------------
        

        public void OnHitLanded()
        {
            // Only NbAttacks buffs are decremented, and nothing is stopped here. Every entry is
            // written back whether it changed or not.
            for( int buffIndex = m_buffs.Count - 1; buffIndex >= 0; buffIndex-- )
            {
                var buffData = m_buffs[ buffIndex ];

                if( buffData.DurationType == BuffDurationType.NbAttacks )
                {
                    buffData.Duration -= 1;
                }
                m_buffs[ buffIndex ] = buffData; //This needs to be done because buffData is a struct, which means struct.Duration changes do not affect the other struct values
            }
        }

        #region IBuffComponent methods

        void IBuffComponent.RegisterBuffWatchers( BuffActionWatcher startBuffWatcher, BuffActionWatcher stopBuffWatcher )
        {
            // Each call replaces the previous watchers. A null watcher makes OnBuffComponentAction
            // return early.
            m_startBuffWatcher = startBuffWatcher;
            m_stopBuffWatcher = stopBuffWatcher;
        }

        #endregion
    }
}
