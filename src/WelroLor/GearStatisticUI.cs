/*
 * Renders one stat row: an icon, a value text and an optional colored difference such as (+5).
 * RefreshFromStatistic looks up the stat's display description by name, greys the row out with a
 * dash when the value is exactly zero, and otherwise formats the value and, in the three-argument
 * form, the difference. Difference colors are converted to hex in Start and inserted into a
 * rich-text color tag.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace WelroLor
{
    public class GearStatisticUI : MonoBehaviour
    {
        private const string c_noStatText = "-";
        private const string c_negativeDiffSign = "-";
        private const string c_positiveDiffSign = "+";
        /// <summary>
        /// Filled with a color hex, a sign and the absolute value, producing text such as (+5.00)
        /// wrapped in a color tag.
        /// </summary>
        private const string c_diffTextFormat = "<color=#{0}>({1}{2})</color>";

        public Image StatsIcon;
        public Text ValueText;
        public Text DiffText;

        [SerializeField]
        Material m_greyScaleUIMaterial;

        [SerializeField]
        Color m_negativeDiffColor = new Color(240f, 54f, 76f, 255f) / 255f;
        [SerializeField]
        Color m_positiveDiffColor = new Color(80f, 170f, 47f, 255f) / 255f;

        private string m_negativeDiffColorHex;
        private string m_positiveDiffColorHex;

        /// <summary>
        /// The hex strings stay null until Start runs, and ComputeDiffText reads them.
        /// </summary>
        private void Start()
        {
            m_negativeDiffColorHex = ColorUtility.ToHtmlStringRGB(m_negativeDiffColor);
            m_positiveDiffColorHex = ColorUtility.ToHtmlStringRGB(m_positiveDiffColor);
        }

        /// <summary>
        /// Clearing both materials undoes an earlier grey-out; a null diffText hides the difference
        /// text.
        /// </summary>
        public void Refresh(Sprite sprite, string text, string diffText = null)
        {
            StatsIcon.sprite = sprite;
            ValueText.text = text;
            StatsIcon.material = null;
            ValueText.material = null;

            DiffText.gameObject.SetActive(null != diffText);
            DiffText.text = diffText;
        }

        public void RefreshFromStatsComponent(GameStats statistic, StatsComponent stats)
        {
            float statValue = stats.GetStat(statistic);

            RefreshFromStatistic(statistic.ToString(), statValue);
        }

        public void RefreshFromStatistic(string statisticName, float statValue)
        {
            GearStatUiDescription statDescr = MightyMenuSystem.Instance.GearStatsUiDescriptionList.GetStatUiDescription(statisticName);

            // Only an exact zero greys the row out; any other value, negative ones included, is
            // formatted.
            if(statValue == 0f)
            {
                GreyOutStatistic(statDescr.icon);
            }
            else
            {
                string text = statDescr.ComputeText(statValue);

                Refresh(statDescr.icon, text);
            }
        }

        public void RefreshFromStatistic(string statisticName, float statValue, float differenceValue)
        {
            GearStatUiDescription statDescr = MightyMenuSystem.Instance.GearStatsUiDescriptionList.GetStatUiDescription(statisticName);

            if (statValue == 0f)
            {
                GreyOutStatistic(statDescr.icon);
            }
            else
            {
                string text = statDescr.ComputeText(statValue);

                string diffText = ComputeDiffText(differenceValue, statDescr);

                Refresh(statDescr.icon, text, diffText);
            }
        }

        private void GreyOutStatistic(Sprite icon)
        {
            StatsIcon.sprite = icon;
            StatsIcon.material = m_greyScaleUIMaterial;
            ValueText.material = m_greyScaleUIMaterial;
            ValueText.text = c_noStatText;

            DiffText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Works in display units: the difference is scaled without the offset, then checked
        /// against the smallest visible step, 1 for integer stats and 0.01 otherwise. Example:
        /// factor 100 and difference 0.004 give 0.4, shown as (+0.40) for a float stat but dropped
        /// for an integer stat.
        /// </summary>
        private string ComputeDiffText(float differenceValue, GearStatUiDescription statDesc)
        {
            differenceValue = statDesc.ApplyDisplayFormula(differenceValue, false);

            float absDifferenceValue = Mathf.Abs(differenceValue);
            float minDisplayableValue = 1f;

            // Be careful, ignore difference lower than the minimum displayable value
            if (!statDesc.isInteger)
            {
                absDifferenceValue = Mathf.Round(100f * absDifferenceValue) / 100f;
                minDisplayableValue = 0.01f;
            }

            bool importantEnoughTodisplay = absDifferenceValue >= minDisplayableValue;

            if (importantEnoughTodisplay)
            {
                string diffRgbHex = (differenceValue > 0f) ? m_positiveDiffColorHex : m_negativeDiffColorHex;
                string diffSign = (differenceValue > 0f) ? c_positiveDiffSign : c_negativeDiffSign;

                // Converts the rounded magnitude back to raw units because ComputeText applies the
                // factor again.
                absDifferenceValue = statDesc.RevertDisplayFormula(absDifferenceValue, false);

                string absDisplayText = statDesc.ComputeText(absDifferenceValue, false);

                return string.Format(c_diffTextFormat, diffRgbHex, diffSign, absDisplayText);
            }
            else
            {
                // Null makes Refresh hide the difference text.
                return null;
            }
        }
    }
}
