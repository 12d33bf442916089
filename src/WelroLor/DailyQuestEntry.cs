/*
 * Renders one daily quest row. SetupFromQuest stores the objective and its descriptor and calls
 * Refresh, which rebuilds the title, two reward slots, progress bar, active button and colors from
 * them. IsComplete picks one of two states: in progress shows the objective's progress label and
 * fill and wires RightButton, while complete shows a full bar and the claim label and wires
 * ClaimButton. Refresh can be called again later with a new callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
    public class DailyQuestEntry : Rendavio.MonoBehaviourExtended
    {
        // Constants
        private const string c_claimableLabel = "Claim!";

        // References
        [SerializeField]
        Text Title;
        [SerializeField]
        public Button RightButton;
        [SerializeField]
        public Button ClaimButton;
        [SerializeField]
        Text ProgressionText;
        [SerializeField]
        Image ProgressBarFill;

        //Colors
        [SerializeField]
        Color m_inProgressFrameColor = Color.white;
        [SerializeField]
        Color m_inProgressTextColor = Color.black;
        [SerializeField]
        Color m_inProgressGaugeColor = Color.white;
        [SerializeField]
        Color m_inProgressGaugeShadow = Color.white;
        [SerializeField]
        Color m_claimableFrameColor = Color.yellow;
        [SerializeField]
        Color m_claimableTextColor = Color.cyan;
        [SerializeField]
        Color m_claimableGaugeColor = Color.red;
        [SerializeField]
        Color m_claimableGaugeShadow = Color.white;

        // Rewards references
        [SerializeField]
        Image ProgressBarFront;
        [SerializeField]
        Image ProgressBarShadow;
        [SerializeField]
        Transform RewardHolder;
        [SerializeField]
        List<DailyQuestRewardDisplay> RewardDisplayList;

        // State
        ProgressionObjective m_displayedQuest;
        public DailyQuestDescriptor m_displayedQuestDescriptor;

        public ProgressionObjective DisplayedQuest { get { return m_displayedQuest; } }

        /// <summary>
        /// Needs SetupFromQuest to have run first, because both stored fields are dereferenced
        /// without a null check.
        /// </summary>
        public void Refresh(UnityAction buttonAction)
        {
            bool isComplete = m_displayedQuest.IsComplete();

            // Quest label
            Title.text = m_displayedQuest.GetObjectiveTitle();

            // Rewards
            DailyQuestRewardDescriptor Rewards = m_displayedQuestDescriptor.GetReward();
            // Slots map by position, m_reward1 to RewardDisplayList[0] and m_reward2 to [1], so
            // the list needs at least two entries; a null reward hides its slot.
            if (Rewards.m_reward1 != null)
            {
                RewardDisplayList[0].gameObject.SetActive(true);
                RewardDisplayList[0].SetupFromReward(Rewards.m_reward1);
            }
            else
            {
                RewardDisplayList[0].gameObject.SetActive(false);
            }

            if (Rewards.m_reward2 != null)
            {
                RewardDisplayList[1].gameObject.SetActive(true);
                RewardDisplayList[1].SetupFromReward(Rewards.m_reward2);
            }
            else
            {
                RewardDisplayList[1].gameObject.SetActive(false);
            }

            // Button label + action + progression / claimable
            Button buttonToSetup = null;
            if (!isComplete)
            {
                ProgressionText.text = m_displayedQuest.GetObjectiveProgressionLabel();

                float progression = m_displayedQuest.GetObjectiveProgression();
                // The progression is used as a 0 to 1 fraction, e.g. 0.4 fills 40% of the bar.
                ProgressBarFill.fillAmount = progression;

                buttonToSetup = RightButton;
                // Only the ClaimButton component is disabled here and its GameObject stays active,
                // whereas in the complete case RightButton is also hidden.
                ClaimButton.enabled = false;
                RightButton.gameObject.SetActive(true);
            }
            else
            {
                ProgressBarFill.fillAmount = 1;

                ProgressionText.text = c_claimableLabel;
                buttonToSetup = ClaimButton;
                RightButton.enabled = false;
                RightButton.gameObject.SetActive(false);
            }
            buttonToSetup.enabled = true;
            // Clearing first keeps repeated Refresh calls from stacking callbacks, so one click
            // runs buttonAction once.
            buttonToSetup.onClick.RemoveAllListeners();
            buttonToSetup.onClick.AddListener(buttonAction);



            // Colors
            Color frameColor = m_inProgressFrameColor;
            Color textColor = m_inProgressTextColor;
            Color gaugeColor = m_inProgressGaugeColor;
            Color shadowColor = m_inProgressGaugeShadow;
            if (isComplete)
            {
                frameColor = m_claimableFrameColor;
                textColor = m_claimableTextColor;
                gaugeColor = m_claimableGaugeColor;
                shadowColor = m_claimableGaugeShadow;
            }
            // The frame color goes to an Image on this same GameObject.
            GetComponent<Image>().color = frameColor;
            Title.color = textColor;
            ProgressBarFront.color = gaugeColor;
            ProgressBarShadow.color = shadowColor;
        }

        public void SetupFromQuest(ProgressionObjective quest, DailyQuestDescriptor descriptor, UnityAction buttonAction)
        {
            m_displayedQuest = quest;
            m_displayedQuestDescriptor = descriptor;

            Refresh(buttonAction);
        }
    }
}
