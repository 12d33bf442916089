/*
 * Shows the story text of one level objective in a tooltip at this indicator's position when
 * pressed. Nothing is shown when the level's castle id is "DefaultCastleId"; otherwise
 * m_objectiveIndex must be a valid index into LevelObjectives.
 */
using UnityEngine;

namespace WelroLor
{
    public class InGameObjectiveIndicator : MonoBehaviour
    {
        [SerializeField]
        private int m_objectiveIndex;

        [SerializeField]
        private StoryObjectiveTooltip m_tooltip;

        public void OnObjectiveIndicatorPressed()
        {
            MightyBaseGame game = MightyBaseGame.Instance;
            if (game.CurrentLevel.CastleId != "DefaultCastleId")
			{
				StoryObjective currentObjective = game.CurrentLevel.LevelObjectives[m_objectiveIndex];
				m_tooltip.ShowTooltip(currentObjective.m_storyDescription, transform.position);
			}
        }
    }
}
