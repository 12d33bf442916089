/*
 * Provides weighted random picking and currency splitting for drops. CreateRandomTable turns raw
 * weights into an ascending list of cumulative thresholds ending near 1, and GetFromRandomTable
 * samples that list with a uniform value in [0,1). The two GenerateDroppedCurrencyList overloads
 * split a currency total into several drop amounts. One adds a random spread around an even share;
 * the other grows piles coin by coin under a percentage cap and tags each pile with a rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public struct KeyThresholdPair<KeyType> : IComparable<KeyThresholdPair<KeyType>>
    {
        public KeyType   Key;
        public float     Threshold;

        public KeyThresholdPair(KeyType key, float threshold)
        {
            Key = key;
            Threshold = threshold;
        }

        /// <summary>
        /// Orders by threshold; equal thresholds compare as 0, so their relative order is
        /// arbitrary after sorting.
        /// </summary>
        public int CompareTo(KeyThresholdPair<KeyType> other)
        {
            return this.Threshold.CompareTo(other.Threshold);
        }
    }

    public static class DropTools
    {
        /// <summary>
        /// Shared generator used whenever a caller passes no RNG.
        /// </summary>
        public static System.Random     DefaultRNG              { get { return _DefaultRNG; } }

        /// <summary>
        /// Divides positive weights by the sum of all weights, sorts them ascending and accumulates
        /// them; entries with weight zero or below get no entry. Example: {A:1, B:3} gives A 0.25
        /// and B 0.75, then thresholds A 0.25 and B 1.0.
        /// </summary>
        public static void CreateRandomTable<Key>(Dictionary<Key, float> rawWeights, ref List<KeyThresholdPair<Key>> normalizedWeights)
        {
            float weightTotal = 0;
            foreach (var pair in rawWeights)
                weightTotal += pair.Value;

            normalizedWeights.Clear();

            foreach (var pair in rawWeights)
            {
                if( pair.Value > 0.0f )
                    normalizedWeights.Add(new KeyThresholdPair<Key>(pair.Key, pair.Value / weightTotal));
            }

            normalizedWeights.Sort();

            // Sorting before accumulating makes the thresholds non-decreasing, which the
            // first-match scan in GetFromRandomTable relies on.
            for (int i = 1; i < normalizedWeights.Count; ++i)
            {
                KeyThresholdPair<Key> pair = normalizedWeights[i];
                pair.Threshold += normalizedWeights[i - 1].Threshold;
                normalizedWeights[i] = pair;
            }
        }

        /// <summary>
        /// Builds the same table from a byte array, keyed by array index; the total is an int so
        /// the sum can exceed a byte. Example: {0, 2, 2} gives index 1 at 0.5 and index 2 at 1.0.
        /// </summary>
        public static void CreateRandomTable(byte[] rawWeights, ref List<KeyThresholdPair<int>> normalizedWeights)
        {
            int weightTotal = 0;
            foreach (byte weight in rawWeights)
                weightTotal += weight;

            normalizedWeights.Clear();

            for (int index = 0; index < rawWeights.Length; ++index)
            {
                byte weight = rawWeights[index];
                if (weight > 0)
                    normalizedWeights.Add(new KeyThresholdPair<int>(index, (float)weight / weightTotal));
            }

            normalizedWeights.Sort();

            for (int i = 1; i < normalizedWeights.Count; ++i)
            {
                var pair = normalizedWeights[i];
                pair.Threshold += normalizedWeights[i - 1].Threshold;
                normalizedWeights[i] = pair;
            }
        }

        public static Key GetFromRandomTable<Key>(List<KeyThresholdPair<Key>> normalizedWeights, System.Random RNG = null)
        {
            if (RNG == null)
                RNG = _DefaultRNG;

            // The sample is uniform in [0,1), and the first entry whose cumulative threshold
            // reaches it wins. Example: with thresholds A 0.25 and B 1.0, a sample of 0.6 returns
            // B.
            float sample = (float)RNG.NextDouble();

            for (int i = 0; i < normalizedWeights.Count; ++i)
            {
                if (sample <= normalizedWeights[i].Threshold)
                    return normalizedWeights[i].Key;
            }

            // Reached when float rounding leaves the last threshold below the sample; the first
            // entry is returned instead.
            return normalizedWeights[0].Key;
        }

        /// <summary>
        /// Inserts before the first element the value is strictly greater than, keeping the list in
        /// decreasing order with new values placed after equal ones.
        /// </summary>
        private static void _InsertSortedDecreasing<T>(ref List<T> sortedList, T value) where T : IComparable
        {
            for (int i = 0; i < sortedList.Count; ++i)
            {
                if (value.CompareTo(sortedList[i]) > 0)
                {
                    sortedList.Insert(i, value);
                    return;
                }
            }

            sortedList.Add(value);
        }

        // This algorithm generates a list of uint summing up to totalCurrency
        public static void GenerateDroppedCurrencyList(ref List<uint> drops, uint totalCurrency, int dropCount, float randomAmplitude, System.Random RNG = null)
        {
            // totalCurrency is unsigned, so this rejects only zero.
            if (totalCurrency <= 0)
                throw new System.Exception("invalid totalCurrency \"" + totalCurrency.ToString() + "\"");

            if (dropCount <= 0)
                throw new System.Exception("invalid dropCount \"" + dropCount.ToString() + "\"");

            if (RNG == null)
                RNG = DefaultRNG;

            byte[] rolledCountArray = new byte[dropCount];
            RNG.NextBytes(rolledCountArray);
            uint totalRolledAmount = totalCurrency;

            // randomAmplitude is a percentage, and half of it is set aside as random spread while
            // the rest is shared evenly. Example: 100 coins, 4 drops and amplitude 20 give 10
            // random coins, and the remaining 90 give an even share of 22 each.
            uint randomDropAmount = (uint)Mathf.FloorToInt((totalRolledAmount * randomAmplitude * 0.5f * 0.01f)); // Total amount round and applied on value slightly above minimumDropAmount
            totalRolledAmount = totalRolledAmount - randomDropAmount;
            // Integer division, so the remainder is left to the correction pass below.
            uint minimumDropAmount = (uint)Mathf.FloorToInt(totalRolledAmount / dropCount);
            uint totalPickedAmount = 0;

            int totalRoll = 0;
            // If every byte rolls 0, totalRoll is 0 and the ratio falls back to an even share.
            for (int i = 0; i < dropCount; ++i)
                totalRoll += rolledCountArray[i];
            for (int i = 0; i < dropCount; ++i)
            {
                float dropRatio = totalRoll > 0 ? ((float)rolledCountArray[i] / (float)totalRoll) : (1.0f / dropCount);
                // Rounds each random part up, so the parts together can exceed randomDropAmount;
                // the correction pass settles the difference.
                uint amount = (uint)Mathf.CeilToInt(dropRatio * randomDropAmount); // Slightly above 0
                uint roundDropAmount = minimumDropAmount + amount;
                drops.Add(roundDropAmount);
                totalPickedAmount += roundDropAmount;
            }

            // Add or Remove missing amount to the list
            int totalMissingAmount = (int)(totalCurrency - totalPickedAmount);
            // The unsigned difference wraps when too much was picked, and the cast to int turns it
            // into the negative surplus. The loop then adds or removes one coin per drop, round
            // robin, skipping drops already at zero when removing.
            if (totalMissingAmount != 0)
            {
                int dropIndex = 0;
                int iterationDirection = Math.Sign(totalMissingAmount);
                while (totalMissingAmount != 0)
                {
                    if (iterationDirection > 0 || drops[dropIndex] > 0)
                    {
                        drops[dropIndex] += (uint)iterationDirection;
                        totalMissingAmount -= iterationDirection;
                    }
                    dropIndex = ((dropIndex + 1) % drops.Count);
                }
            }

            //Remove empty drops
            for (int i = drops.Count - 1; i >= 0;--i)
            {
                // Drops left at zero are removed, so fewer than dropCount amounts can come back.
                if (drops[i] <= 0)
                    drops.RemoveAt(i);
            }
        }

        /// <summary>
        /// Splits totalCurrency into a random number of soft currency drops, each starting at one
        /// coin, and rates each drop by its share of the total.
        /// </summary>
        public static void GenerateDroppedCurrencyList(ref List<Drop> drops, uint totalCurrency, uint minDropCount, uint maxDropCount, uint maxPercentage, uint rarePercentage, uint uncommonPercentage, System.Random RNG)
        {
            // Random.Next excludes its upper bound, hence the +1: the count lies between
            // min(minDropCount, totalCurrency) and min(totalCurrency, maxDropCount) inclusive.
            uint dropCount = (uint)RNG.Next((int)System.Math.Min(minDropCount, totalCurrency), (int)((System.Math.Min(totalCurrency, maxDropCount) + 1))); // minDropCount to min(totalCurrency, maxDropCount)
            uint remainingAmount = totalCurrency;
            uint[] amounts = new uint[dropCount];

            List<uint> sortedDrops = new List<uint>((int)dropCount);
            for (uint i = 0; i < dropCount; ++i)
            {
                sortedDrops.Add(1); // Init at 1 gold per drop
                remainingAmount--;  
            }

            int dropNumber = sortedDrops.Count;

            while (remainingAmount > 0)
            {
                // Piles are grown by random single coins. While more than one pile is left, a pile
                // whose next coin would pass maxPercentage of the total is frozen into amounts from the end.
                int dropToGrow = RNG.Next(0, dropNumber);
                sortedDrops[dropToGrow]++; // Grow by one coin
                remainingAmount--;
                // Measures the pile as if it held one more coin, as a fraction of the total,
                // against maxPercentage given in percent.
                float dropPercent = (((float)sortedDrops[dropToGrow] + 1) / totalCurrency );
                if (dropNumber > 1 && dropPercent > maxPercentage * 0.01f)
                {
                    dropNumber--;
                    // Frozen piles fill amounts from the end backwards; RemoveAt keeps sortedDrops
                    // the same length as dropNumber, so the next random pick stays in range.
                    amounts[dropNumber] = sortedDrops[dropToGrow];
                    sortedDrops.RemoveAt(dropToGrow); //Take a new one
                }
            }

            // Copies the piles still growing into the front of amounts.
            while (dropNumber > 0)
            {
                dropNumber--;
                int index = dropNumber;
                amounts[index] = sortedDrops[index];
                sortedDrops.RemoveAt(index);
            }

            // A share below rarePercentage gives Uncommon, and a share below uncommonPercentage
            // overrides that with Common; anything else stays Rare. Example: with rare 25 and
            // uncommon 10, piles of 30, 15 and 5 out of 100 are Rare, Uncommon and Common.
            for (int i = 0; i < amounts.Length; i ++)
            {
                float percentage = 100 * (float)amounts[i] / totalCurrency;
                DropRarity rarity = DropRarity.Rare;

                if (percentage < rarePercentage)
                    rarity = DropRarity.Uncommon;

                if (percentage < uncommonPercentage)
                    rarity = DropRarity.Common;

                drops.Add(new CurrencyDrop(amounts[i], MightyCurrencyType.Soft, rarity));
            }
        }

        static System.Random _DefaultRNG = new System.Random();
    }
}
