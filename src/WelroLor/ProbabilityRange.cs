/*
 * Holds a byte range and draws one value from it, either uniformly through System.Random or by
 * weighting each value with an entry of a caller-supplied table that DropTools turns into a
 * cumulative random table.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
    public struct ProbabilityRange
    {
        public byte Min;
        public byte Max;

		private static Dictionary<byte, float> RawWeightDictionary = new Dictionary<byte, float>();
		private static List<KeyThresholdPair<byte>> NormalizedWeights = new List<KeyThresholdPair<byte>>();

        public ProbabilityRange(byte min, byte max)
        {
            this.Min = min;
            this.Max = max;
        }

        public byte GetRandomValue(System.Random RNG = null)
        {
            if (RNG == null)
                RNG = DropTools.DefaultRNG;

            // System.Random.Next excludes its upper bound, so this returns Min through Max - 1,
            // and returns Min when Min equals Max; the weighted overload below includes Max.
            return (byte)RNG.Next(Min, Max);
        }

        public byte GetRandomValue(float[] rawWeights, System.Random RNG = null)
        {
			RawWeightDictionary.Clear ();

			int i;

            // The int counter lets the loop reach a Max of 255 without wrapping.
            for (i = Min; i <= Max; ++i)
            {
                // rawWeights is indexed by the value itself, so it needs at least Max + 1 entries;
                // for Min 2 and Max 4, entries 2, 3 and 4 are read.
                RawWeightDictionary.Add ((byte)i, rawWeights[ i ]);
            }

			NormalizedWeights.Clear();
			DropTools.CreateRandomTable<byte>( RawWeightDictionary, ref NormalizedWeights );

			return DropTools.GetFromRandomTable<byte>( NormalizedWeights, RNG );
        }
    }
}
