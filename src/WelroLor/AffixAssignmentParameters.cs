/*
 * Holds the serializable rules that decide which gear an affix may be assigned to: a minimum
 * quality and a list of allowed gear slots. Matches tests a candidate against both rules.
 * CheckIntegrity reports an empty slot list as an error, because the slot test throws on one. Copy
 * gives this struct its own slot array.
 */
namespace WelroLor
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public struct AffixAssignmentParameters
    {
        public byte GearQuality_min;

        //  Assignation settings
        public GearSlot[] SlotTypes;

        public string QualityMinStr
        {
            get { return string.Format("{0}", GearQuality_min); }
        }

        public bool Matches(IAffixMatchComparable affixMatchParameters)
        {
            // The minimum is loosened by one. With GearQuality_min 3, an AffixLevelMax of 2 still
            // passes and only 1 or lower fails. The subtraction is done in int, so a minimum of 0
            // gives -1, which accepts any non-negative level.
            if (affixMatchParameters.AffixLevelMax < GearQuality_min - 1)
                return false;

            if (GearDropMatchesGearSlot(affixMatchParameters.GearSlot) == false)
                return false;

            return true;
        }

        private bool GearDropMatchesGearSlot(GearSlot gearSlot)
        {
            // This throws instead of returning false, so Matches throws when the slot list is null
            // or empty.
            if (SlotTypes == null || SlotTypes.Length == 0)
                throw new Exception("Slot types does not contain any slot");

            foreach (GearSlot slot in SlotTypes)
            {
                if (gearSlot == slot)
                    return true;
            }

            return false;
        }

        public void Copy(AffixAssignmentParameters assignmentParams)
        {
            GearQuality_min = assignmentParams.GearQuality_min;
            if (assignmentParams.SlotTypes != null)
            {
                // Clone gives this struct its own array, so later edits to the source's slots do
                // not show up here.
                SlotTypes = (GearSlot[])assignmentParams.SlotTypes.Clone();
            }
            else
            {
                SlotTypes = null;
            }
        }

        public bool CheckIntegrity(AffixDefinition affix, List<string> errors)
        {
            bool hasError = false;

            if (SlotTypes == null || SlotTypes.Length <= 0)
            {
                // Adds one message and returns true when the slot list is null or empty. The
                // errors list must not be null.
                errors.Add("No slot type on " + affix.Name);
                hasError = true;
            }

            return hasError;
        }
    }
}
