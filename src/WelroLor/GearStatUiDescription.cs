/*
 * Describes how one stat is displayed: its icon and name, a display formula (value plus an
 * optional offset, times a factor) with its inverse, and text formatting as a rounded-up integer
 * or a two-decimal value, optionally followed by a percent sign.
 */
using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [Serializable]
    public class GearStatUiDescription
    {
        static string s_classicFormat = "{0}";
        static string s_percentageFormat = "{0}%";

        public Sprite icon = null;
        public string name = string.Empty;

        // All displayValues are multiplied by this value
        public float displayFactorMul = 1f;

        // And then this value is summed
        public float displayFactorAdd = 0f;

        // The displayValue is postfixed with the "%" sign
        public bool isPercentage = false;

        // If the displayValue is an integer or a float
        // Used to avoid values like "0.666666 DPS"
        public bool isInteger = false;

        public string GetDisplayFormat()
        {
            string displayFormat = (isPercentage) ? s_percentageFormat : s_classicFormat;
            return displayFormat;
        }

        public string ComputeText(float statValue, bool applyAdditiveFactor = true)
        {
            float displayValue = ApplyDisplayFormula(statValue, applyAdditiveFactor);
            string format = GetDisplayFormat();

            return ComputeText(displayValue, format, isInteger);
        }

        /// <summary>
        /// Example: factor 100, offset 0 and raw 0.25 give 25; passing false skips the offset, as
        /// is done when formatting differences.
        /// </summary>
        public float ApplyDisplayFormula(float value, bool applyAdditiveFactor = true)
        {
            float addFactor = applyAdditiveFactor ? displayFactorAdd : 0f;

            return (addFactor + value) * displayFactorMul;
        }

        /// <summary>
        /// Inverse of ApplyDisplayFormula for the same flag: 25 divided by factor 100 minus offset
        /// 0 gives back 0.25.
        /// </summary>
        public float RevertDisplayFormula(float value, bool applyAdditiveFactor = true)
        {
            float addFactor = applyAdditiveFactor ? displayFactorAdd : 0f;

            return (value / displayFactorMul) - addFactor;
        }

        public static string ComputeText(float displayValue, string format, bool isInteger)
        {
            // Compute the text
            if (isInteger)
            {
                // Integers round up, so 24.1 is shown as 25.
                uint displayValueUInt = (uint)Mathf.CeilToInt(displayValue);
                string formattedDisplayValue = NumberFormatter.Format(displayValueUInt, NumberFormatter.NumberFormat.Separators);

                return string.Format(format, formattedDisplayValue);
            }
            else
            {
                // Non-integers always show two decimals in the current culture's format, e.g. 25
                // becomes 25.00, or 25.00% for a percentage.
                return string.Format(format, displayValue.ToString("F2"));
            }
        }
    }

}
