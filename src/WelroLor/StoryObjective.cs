/*
 * Scriptable story objective holding condition factories and an optional reward. Initialize turns
 * the factories into runtime conditions and resolves the reward drop, after which GetCompletion
 * reports whether every condition holds.
 */
using System.Collections.Generic;

namespace WelroLor
{
    [System.Serializable]
    public class StoryObjective : MightyScriptableObject
    {
        public const string c_storyDataPath = "Data/StoryObjectives/";

        public string m_storyDescription = string.Empty;

        public string StoryDescription { get { return m_storyDescription; } }

        public List<ConditionFactory> m_conditionFactories = new List<ConditionFactory>(1);
        private List<I_Condition> m_conditionList;

        private List<Drop> m_objectiveDrops = new List<Drop>();
        public List<Drop> ObjectiveDrops { get { return m_objectiveDrops; } }

        /// <summary>
        /// Must run before GetCompletion, which reads the m_conditionList created only here.
        /// Running it again rebuilds the conditions and replaces the drop list instead of appending
        /// to it.
        /// </summary>
        public void Initialize(string questId, SerializedDrop objectiveReward)
        {
            m_conditionList = new List<I_Condition>(m_conditionFactories.Count);
            for (int i = 0; i <  m_conditionFactories.Count; i++)
            {
                m_conditionList.Add(m_conditionFactories[i].GetCondition());
            }

			m_objectiveDrops.Clear();
			Drop actualDrop = Drop.GetDrop(objectiveReward.ID, objectiveReward.Amount);
			if (actualDrop != null)
			{
				m_objectiveDrops.Add(actualDrop);
			}
		}

        /// <summary>
        /// Stops at the first condition that fails. An objective with no conditions counts as
        /// completed.
        /// </summary>
        public bool GetCompletion()
        {
            for (int i = 0; i < m_conditionList.Count; i++)
            {
                if (!m_conditionList[i].Evaluate())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
