/*
 * Helpers that fill a player profile's stash with generated gear. One creates a given number of
 * random pieces from an RNG, and the other creates one piece for each stuff visual the generator
 * lists over every element, rank and upgrade band. Both add straight to the stash, and random
 * generation shares one lazily created RewardSource across calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace WelroLor
{
   public static class MightyPlayerProfileTools
   {
      /// <summary>
      /// Created on first use by the RewardSource property and reused for every random gear
      /// afterwards.
      /// </summary>
      static private RewardSource         s_rewardSource       = null;

      static private RewardSource RewardSource
      {
         get
         {
            if (null == s_rewardSource)
            {
               s_rewardSource = new RewardSource();
            }
            return s_rewardSource;
         }
      }

      /// <summary>
      /// Defaults to the global profile and an RNG seeded from the current time's hash. Each item
      /// uses six random bytes: type, rank cap, affix cap, element, final rank and final affix.
      /// Example with BestRankMax 5: byte 12 gives a rank cap of 1 + 12 % 5 = 3, then byte 7 gives
      /// a rank of 7 % 3 + 1 = 2.
      /// </summary>
      public static void GenerateRandomStuff(int count, MightyPlayerProfile PlayerProfile = null, System.Random RNG = null)
      {
         if (PlayerProfile == null)
         {
            PlayerProfile = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
         }

         if( RNG == null )
         {
            RNG = new System.Random(DateTime.Now.GetHashCode());
         }

         // The two loops together list every type from Helmet up to, but not including, Max.
         List<GearType> l_possibleTypes = new List<GearType>();
         for (GearType gear = GearType.Helmet; gear < GearType.OneHandSword; ++gear)
         {
            l_possibleTypes.Add(gear);
         }

         for (GearType gear = GearType.OneHandSword; gear < GearType.Max; ++gear)
         {
            l_possibleTypes.Add(gear);
         }

         int itemCounter = count;
         HashSet<string> l_errors = new HashSet<string>();
         // A failed attempt is caught, its message and stack trace are kept once in the set, and
         // it is not counted, so drawing continues until count items have been added.
         while (itemCounter > 0)
         {
            try
            {
               byte[] l_buffer = new byte[6];
               RNG.NextBytes(l_buffer);

               int l_typeIndex = l_buffer[0] % l_possibleTypes.Count;
               GearType l_type = l_possibleTypes[l_typeIndex];
               byte l_rankLevel = (byte)(1 + (l_buffer[1] % GearSystemData.Instance.BestRankMax));
               byte l_affixMax = (byte)(l_buffer[2] % (GearSystemData.Instance.AffixLevelMax + 1));
               GearElement l_element = (GearElement)(l_buffer[3] % (byte)GearElement.Count);

               GearDrop l_gearDrop = new GearDrop(l_type, l_rankLevel, l_affixMax, l_element, DropRarity.Common);
               Gear l_randomGear = GearGenerator.Instance.GenerateNewGear(l_gearDrop, RNG, RewardSource);

               if (l_rankLevel > 0)
               {
                  byte l_gearRank = (byte)((l_buffer[4] % l_rankLevel) + 1);
                  l_randomGear.RankLevel = l_gearRank;
               }

               // With an affix cap of 0, the generator's own affix level is kept; otherwise the
               // level is drawn from 0 to cap-1.
               if (l_affixMax > 0)
               {
                  byte l_affixLevel = (byte)(l_buffer[5] % l_affixMax);
                  l_randomGear.AffixLevel = l_affixLevel;
               }

               PlayerProfile.Stash.AddStuffToStash(l_randomGear);
               --itemCounter;
            }
            catch (Exception e)
            {
               string l_errorMessage = e.Message + e.StackTrace;
               l_errors.Add(l_errorMessage);
            }
         }
      }
      /// <summary>
      /// Adds one gear for every visual GUID the generator returns for each element, rank 1 to
      /// BestRankMax, upgrade band 0 to 3 and gear type, all into the global profile's stash. A
      /// null list adds nothing.
      /// </summary>
      public static void GenerateAllStuffVisuals()
      {
         List<GearType> l_possibleTypes = new List<GearType>();
         for (GearType gear = GearType.Helmet; gear < GearType.OneHandSword; ++gear)
         {
            l_possibleTypes.Add(gear);
         }

         for (GearType gear = GearType.OneHandSword; gear < GearType.Max; ++gear)
         {
            l_possibleTypes.Add(gear);
         }

         for (GearElement element = GearElement.Neutral; element < GearElement.Count; ++element)
         {
            for (byte l_globalRank = 1; l_globalRank <= GearSystemData.Instance.BestRankMax; ++l_globalRank)
            {
               for (byte upgradeLevelMax = 0; upgradeLevelMax < 4; ++upgradeLevelMax)
               {
                  foreach (var gearType in l_possibleTypes)
                  {
                     var stuffList = GearGenerator.Instance.GetStuffVisualGUIDsInRange(gearType, l_globalRank, upgradeLevelMax, element);
                     if (stuffList != null)
                     {
                        foreach (var stuff in stuffList)
                        {
                           var newGear = GearGenerator.GenerateNewGear(.5f, l_globalRank, 0, gearType, stuff, element);
                           Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.AddStuffToStash(newGear);
                        }
                     }
                  }
               }
            }
         }
      }
   }
}
