/*
 * Shows one season objective as a line of text and a progress slider.
 */
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GuildSeasonObjectiveListItem : MonoBehaviour
    {
        [SerializeField] private Text m_objectiveText;
        [SerializeField] private Slider m_objectiveSlider;

        public void SetObjective(ObjectiveInfo objective)
        {
            // Example: Action Kill, Current 3, Count 10 and Target Wolves give "Kill 3/10 Wolves".
            m_objectiveText.text = string.Format("{0} {1}/{2} {3}", objective.Action, objective.Current, objective.Count, objective.Target);
            // maxValue is set before value because a Slider clamps value into its range.
            m_objectiveSlider.maxValue = objective.Count;
            m_objectiveSlider.value = objective.Current;
        }
    }
}
