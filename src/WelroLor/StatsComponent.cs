/*
 * Holds six float stats for a game object and combines them field by field, so base stats and item
 * stats can be added, scaled or divided through the operators or through AddInPlace and
 * MultInPlace. Stats can be read and written either by GameStats value or by the enum's name
 * string. Attack damage draws from an injected System.Random, so SetCriticalRNG, or
 * Reset(StatsComponent) from a source that has one, must run before ComputeAttackDamage, or it
 * throws on the null field. The damage, DPS, toughness and sum helpers only read the current
 * fields.
 */
using UnityEngine;
using System;

namespace WelroLor 
{
    /// <summary>
    /// keeps game object stats
    /// </summary>
    public class StatsComponent
    {
        public float STR;
        public float CHC;
        public float CHD;
        public float HP;
        public float DEF;
        public float BLOCK;

        /// <summary>
        /// Shared by reference rather than created here; the copy constructor does not carry it
        /// over, while Reset(StatsComponent) does.
        /// </summary>
        System.Random m_criticalRNG;

        public StatsComponent()
        {}

        public StatsComponent( float str, float chc, float chd, float hp, float def, float block)
        {
            STR = str;
            CHC = chc;
            CHD = chd;
            HP = hp;
            DEF = def;
            BLOCK = block;
        }
        
        /// <summary>
        /// Copies the six stats but leaves m_criticalRNG null, so a copy cannot compute attack
        /// damage until a random source is set.
        /// </summary>
        public StatsComponent(StatsComponent s)
        {
            STR = s.STR;
            CHC = s.CHC;
            CHD = s.CHD;
            HP = s.HP;
            DEF = s.DEF;
            BLOCK = s.BLOCK;
        }

        public void SetCriticalRNG( System.Random criticalRNG )
        {
            m_criticalRNG = criticalRNG;
        }

        public void Reset()
        {
            STR = 0;
            CHC = 0;
            CHD = 0;
            HP = 0;
            DEF = 0;
            BLOCK = 0;
        }

        /// <summary>
        /// Unlike Reset(), overwrites every stat from s, and takes s's random source only when it
        /// is non-null, keeping the current one otherwise.
        /// </summary>
        public void Reset( StatsComponent s )
        {
            STR = s.STR;
            CHC = s.CHC;
            CHD = s.CHD;
            HP = s.HP;
            DEF = s.DEF;
            BLOCK = s.BLOCK;
            if (s.m_criticalRNG != null)
                m_criticalRNG = s.m_criticalRNG;
        }
        
        /// <summary>
        /// sets the stat value from its name. used for items stats
        /// </summary>
        /// <param name="statName">Stat name.</param>
        /// <param name="value">Value.</param>
        public void SetStatFromName( string statName, float value )
        {
            // Matches the exact, case-sensitive enum name; an unmatched name changes nothing, and
            // a null statName throws.
            if ( statName.Equals(GameStats.STR.ToString()) )
                STR = value;
            else if ( statName.Equals(GameStats.CHC.ToString()) )
                CHC = value;
            else if ( statName.Equals(GameStats.CHD.ToString()) )
                CHD = value;
            else if ( statName.Equals(GameStats.HP.ToString()) )
                HP = value;
            else if ( statName.Equals(GameStats.DEF.ToString()) )
                DEF = value;
            else if ( statName.Equals(GameStats.BLOCK.ToString()) )
                BLOCK = value;
            else
            {
            }
        }

        public void SetStatFromType( GameStats stat, float value )
        {
            switch ( stat )
            {
                case GameStats.STR:
                    STR = value;
                    break;
                case GameStats.CHC:
                    CHC = value;
                    break;
                case GameStats.CHD:
                    CHD = value;
                    break;
                case GameStats.HP:
                    HP = value;
                    break;
                case GameStats.DEF:
                    DEF = value;
                    break;
                case GameStats.BLOCK:
                    BLOCK = value;
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// A value outside the six handled cases reads as 0 instead of throwing.
        /// </summary>
        public float GetStat( GameStats stat )
        {
            switch ( stat )
            {
                case GameStats.STR:
                    return STR;
                case GameStats.CHC:
                    return CHC;
                case GameStats.CHD:
                    return CHD;
                case GameStats.HP:
                    return HP;
                case GameStats.DEF:
                    return DEF;
                case GameStats.BLOCK:
                    return BLOCK;
                default:
                    break;
            }
            return 0.0f;
        }
        
        public void AddInPlace( StatsComponent s )
        {
            STR += s.STR;
            CHC += s.CHC;
            CHD += s.CHD;
            HP += s.HP;
            DEF += s.DEF;
            BLOCK += s.BLOCK;
        }
        
        /// <summary>
        /// Multiplies per field, so a multiplier field of 1 keeps that stat and 0 clears it.
        /// </summary>
        public void MultInPlace( StatsComponent s )
        {
            STR *= s.STR;
            CHC *= s.CHC;
            CHD *= s.CHD;
            HP *= s.HP;
            DEF *= s.DEF;
            BLOCK *= s.BLOCK;
        }
        
        public static StatsComponent operator +(StatsComponent s1, StatsComponent s2)
        {
            return new StatsComponent( s1.STR + s2.STR , s1.CHC + s2.CHC , s1.CHD + s2.CHD , s1.HP + s2.HP , s1.DEF + s2.DEF, s1.BLOCK + s2.BLOCK );
        }
        
        public static StatsComponent operator -(StatsComponent s1, StatsComponent s2)
        {
            return new StatsComponent( s1.STR - s2.STR , s1.CHC - s2.CHC , s1.CHD - s2.CHD , s1.HP - s2.HP , s1.DEF - s2.DEF ,s1.BLOCK - s2.BLOCK );
        }
        
        public static StatsComponent operator *(StatsComponent s1, StatsComponent s2)
        {
            return new StatsComponent( s1.STR * s2.STR , s1.CHC * s2.CHC , s1.CHD * s2.CHD , s1.HP * s2.HP , s1.DEF * s2.DEF ,s1.BLOCK * s2.BLOCK );
        }

        public static StatsComponent operator *(StatsComponent s, float f)
        {
            return new StatsComponent( s.STR * f , s.CHC * f , s.CHD * f , s.HP * f , s.DEF * f ,s.BLOCK * f );
        }
        
        /// <summary>
        /// Float division per field; a zero field in s2 yields infinity or NaN instead of throwing.
        /// </summary>
        public static StatsComponent operator /(StatsComponent s1, StatsComponent s2)
        {
            return new StatsComponent( s1.STR / s2.STR , s1.CHC / s2.CHC , s1.CHD / s2.CHD , s1.HP / s2.HP , s1.DEF / s2.DEF ,s1.BLOCK / s2.BLOCK );
        }
        
        public static StatsComponent operator /(StatsComponent s, float f)
        {
            return new StatsComponent( s.STR / f , s.CHC / f , s.CHD / f , s.HP / f , s.DEF / f, s.BLOCK / f );
        }
        
        public float ComputeAttackDamage( out bool isCritical )
        {
            float hitDamage = STR;
            
            // Next(100) gives 0 to 99, so the roll is 1 to 100 and CHC acts as a probability. For
            // example, CHC 0.25 crits on rolls 1 to 25, which is 25 of 100 outcomes. CHC of 1 or
            // more always crits, and CHC below 0.01 never does.
            int criticalDist = m_criticalRNG.Next(100)+1;
            if ( criticalDist <= 100.0f * CHC ) 
            {
                isCritical = true;
                // CHD is a bonus fraction: STR 50 with CHD 0.5 hits for 50 * 1.5 = 75.
                hitDamage *= 1.0f + CHD;
            } 
            else
            {
                isCritical = false;
            }
            
            return hitDamage;
        }
        public float ComputeDPS()
        {
           // Expected damage per hit, critical bonus weighted by its chance: STR 50, CHC 0.25, CHD
           // 0.5 gives 50 * 1.125 = 56.25. This matches the average of ComputeAttackDamage when
           // CHC is a whole percent between 0 and 1.
           return STR * ( 1 + (CHC * CHD ) );
        }

        public float ComputeToughness()
        {
            // DEF is a damage-reduction fraction: HP 100 with DEF 0.5 gives 200 effective HP. DEF
            // of 1 yields infinity, and DEF above 1 makes the result negative.
            return HP / ( 1 - DEF );
        }
        
        /// <summary>
        /// stat sum, used for sorting amongs characters
        /// </summary>
        public float Sum()
        {
            // Adds absolute and fractional stats unweighted and leaves BLOCK out, so HP and STR
            // dominate the result.
            return STR + CHC + CHD + HP + DEF;
        }
        
        public float OffensiveSum()
        {
            return STR + CHC + CHD;
        }
        
        public float DefensiveSum()
        {
            return HP + DEF;
        }

        /// <summary>
        /// Gets the stat from name, otherwise throws exception
        /// </summary>
        public static GameStats GetStatFromName(string name)
        {
            // Exact, case-sensitive match; unlike SetStatFromName, an unknown name throws instead
            // of being ignored.
            switch( name )
            {
                case "STR":
                    return GameStats.STR;
                case "CHC":
                    return GameStats.CHC;
                case "CHD":
                    return GameStats.CHD;
                case "HP":
                    return GameStats.HP;
                case "DEF":
                    return GameStats.DEF;
                case "BLOCK":
                    return GameStats.BLOCK;
            }
            throw new Exception("Unknown stat " + name );
        }
        /// <summary>
        /// Only STR and HP report false. DEF, BLOCK and every other value, including CHC and CHD,
        /// fall through to true.
        /// </summary>
        public static bool IsPercentStat(GameStats stat)
        {
            switch( stat )
            {
                case GameStats.STR:
                case GameStats.HP:
                    return false;
                case GameStats.DEF:
                case GameStats.BLOCK:
                    return true;
            }
            return true;
        }
        
        
    }

}
