/*
 * Shows one alteration as an icon with a fill mask for its progress and a text for its stack
 * count. OnAlterationProgressChanged only stores pending values; ManualUpdate draws them through
 * Refresh, which touches the mask or text only when a value changed. Reset clears everything and
 * leaves a null sprite, which IsEmpty reads as a free slot, and CloneDataTo moves an alteration
 * into another tracker.
 */
using Rendavio;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(Image))]
    public sealed class AlterationTracker : MonoBehaviourExtended
    {
        [SerializeField] private Image                m_AlterationIconMask;
        [SerializeField] private Text                 m_AlterationStack;

        /// <summary>
        /// Taken from the required Image in Awake; its sprite doubles as the occupied flag for
        /// IsEmpty.
        /// </summary>
        private Image                                 m_AlterationIcon;
        private StringBuilder                         m_AlterationStackStringBuilder = new StringBuilder(AlterationTrackerConstants.STACK_STRING_BUILDER_LENGTH);
        /// <summary>
        /// Values last drawn; they start at -1 while the pending values start at 0, so a Refresh
        /// after a Reset sees a change and writes the mask and text.
        /// </summary>
        private float                                 m_Progress = AlterationTrackerConstants.PROGRESS_DEFAULT_VALUE;
        /// <summary>
        /// Pending values, set by OnAlterationProgressChanged and drawn on the next ManualUpdate.
        /// </summary>
        private float                                 m_ProgressLatest = AlterationTrackerConstants.PROGRESS_LASTEST_DEFAULT_VALUE;
        private int                                   m_StackSize = AlterationTrackerConstants.STACK_DEFAULT_VALUE;
        private int                                   m_StackSizeLatest = AlterationTrackerConstants.STACK_LASTEST_DEFAULT_VALUE;

        private void Awake()
        {
            m_AlterationIcon = GetComponent<Image>();
            Reset();
        }

        public void SetAlterationIcon(Sprite alterationIcon)
        {
            m_AlterationIcon.sprite = alterationIcon;
            m_AlterationIcon.color = Color.white;
        }

        public void Reset()
        {
            // Empties the reused builder and the text; a clear colour hides the image while its
            // slot stays in the grid.
            m_AlterationStackStringBuilder.Remove(0, m_AlterationStackStringBuilder.Length);
            m_AlterationStack.text = m_AlterationStackStringBuilder.ToString();
            m_AlterationIcon.sprite = null;
            m_AlterationIcon.color = Color.clear;
            m_AlterationIconMask.fillAmount = 0;
            m_Progress = AlterationTrackerConstants.PROGRESS_DEFAULT_VALUE;
            m_ProgressLatest = AlterationTrackerConstants.PROGRESS_LASTEST_DEFAULT_VALUE;
            m_StackSize = AlterationTrackerConstants.STACK_DEFAULT_VALUE;
            m_StackSizeLatest = AlterationTrackerConstants.STACK_LASTEST_DEFAULT_VALUE;
        }

        public bool IsEmpty()
        {
            return m_AlterationIcon.sprite == null;
        }

        public void CloneDataTo(AlterationTracker alterationTracker)
        {
            alterationTracker.SetAlterationIcon(m_AlterationIcon.sprite);
            // The latest values are copied, so pending values not yet shown carry over; the next
            // refresh writes them to the target.
            alterationTracker.OnAlterationProgressChanged(m_ProgressLatest, (byte)m_StackSizeLatest);
        }
        
        /// <summary>
        /// Only records the values; nothing is drawn until ManualUpdate, and a stackSize left at
        /// its default of 1 shows no number.
        /// </summary>
        public void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1)
        {
            m_ProgressLatest = alterationProgress;
            m_StackSizeLatest = stackSize;
        }

        #region State
        public override void ManualUpdate()
        {
            Refresh(m_ProgressLatest, m_StackSizeLatest);
        }
        #endregion State

        #region Visual
        public void Refresh(float progressValue, int stackSizeValue)
        {
            var dt = TimeManager.GUIDeltaTime;
            if (dt == 0 || !gameObject.activeInHierarchy)
                return;

            // Comparisons skip redundant UI writes; progress goes straight to fillAmount, so it is
            // read as a 0 to 1 fraction.
            if (m_Progress != progressValue)
            {
                m_Progress = progressValue;
                m_AlterationIconMask.fillAmount = m_Progress;
            }

            if (m_StackSize != stackSizeValue)
            {
                m_StackSize = stackSizeValue;
                m_AlterationStackStringBuilder.Remove(0, m_AlterationStackStringBuilder.Length);
                // Counts of 1 or less leave the text empty; e.g. 3 becomes "3" through the
                // invariant D format.
                if (m_StackSize > 1)
                    m_AlterationStackStringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, AlterationTrackerConstants.STACK_STRING_BUILDER_FORMAT, m_StackSize);
                m_AlterationStack.text = m_AlterationStackStringBuilder.ToString();
            }
        }
        #endregion Visual

        private static class AlterationTrackerConstants
        {
            public static float                       PROGRESS_LASTEST_DEFAULT_VALUE;
            public static int                         STACK_LASTEST_DEFAULT_VALUE;
            public static float                       PROGRESS_DEFAULT_VALUE = -1.0f;
            public static int                         STACK_DEFAULT_VALUE = -1;
            public static int                         STACK_STRING_BUILDER_LENGTH = 4;
            public static string                      STACK_STRING_BUILDER_FORMAT = "{0:D}";            
        }
    }
}
