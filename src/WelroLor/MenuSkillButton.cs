/*
 * Runs a skill slot button in a menu that shows one of four states: an empty slot, a locked empty
 * slot, a locked skill or an unlocked skill. SetSkillData only stores the skill's values, so
 * Refresh must be called afterwards to pick a state and update the canvases, label and background.
 * Enable and Disable decide whether the button takes clicks. Clicks reach the caller through
 * SetButtonData, which routes them to SelectSkill with the current index, or through
 * SetSkillSelectedCallback, which fixes the index when it is called. AddAnimation must run before
 * Highlight or StopHighlight, because only AddAnimation creates m_animation.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(
        typeof(Button), 
        typeof(NonDrawingGraphic)
    )]
    public sealed class MenuSkillButton : MonoBehaviourExtended
    {
        #region UI Elements

        private Button m_button;
        private NonDrawingGraphic m_buttonArea;
        private Animation m_animation;

        [SerializeField][Header("UI Prefabs")]
        private Sprite m_spriteLocked;
        [SerializeField]
        private Sprite m_spriteEmpty;
        [SerializeField]
        private Material m_materialGrey;

        // Common
        [SerializeField][Header("UI Elements - Common")]
        private Image m_visualBackground;
        [SerializeField]
        private Image m_visualBackgroundShadow;

        // Locked
        [SerializeField][Header("UI Elements - Locked")]
        private CanvasGroup m_visualLockedCanvas;
        [SerializeField]
        private Text m_visualLockedLabel;
        [SerializeField]
        private Shadow m_visualLockedLabelShadow;

        // Locked slot
        [SerializeField][Header("UI Elements - Slot locked")]
        private CanvasGroup m_visualLockedSlotCanvas;

        // Skill
        [SerializeField][Header("UI Elements - Skill")]
        private CanvasGroup m_visualSkillCanvas;
        [SerializeField]
        private Text m_visualSkillLabel;
        [SerializeField]
        private Image m_visualSkillLabelBackground;

        #endregion

        private const string ANIMATION_HIGHLIGHT = "Highlight";

        /// <summary>
        /// int.MaxValue marks an empty slot. IsEmpty tests for this value, and UnlockSlot sets it
        /// back.
        /// </summary>
        private int m_skillIndex = int.MaxValue;

        /// <summary>
        /// A buffer reused for level labels. Unlock, Lock and LockSlot each clear it before they
        /// append.
        /// </summary>
        private StringBuilder m_stringBuilder;
        private Sprite m_skillIcon;
        private int m_skillLevelCurrent;
        private int m_skillLevelMax;
        /// <summary>
        /// The player level needed to use this slot. ShouldBeLocked compares it with the profile's
        /// current level.
        /// </summary>
        private int m_playerLevelUnlock;

        public void AddAnimation(AnimationClip animation)
        {
            // Creates the Animation component here. Highlight and StopHighlight dereference
            // m_animation, so this must be called before either of them.
            m_animation = gameObject.AddComponent< Animation >();
            // Turned off so the clip does not start when the object is enabled; only Highlight
            // plays it.
            m_animation.playAutomatically = false;

            m_animation.AddClip(animation, ANIMATION_HIGHLIGHT);
        }
        
        private SelectSkill m_skillSelectedCallback;
        
        public int SkillIndex
        {
            get { return m_skillIndex; }
        }

        #region Initialize

        private void Awake()
        {
            // Capacity 3 is only the starting size; the builder grows for longer labels such as
            // "Lv.12".
            m_stringBuilder = new StringBuilder(3);
            m_button = GetComponent< Button >();
            m_buttonArea = GetComponent< NonDrawingGraphic >();
        }

        private void Start()
        {
        }

        #endregion

        public void SetSkillSelectedCallback(SelectSkill skillSelectedCallback, int skillIndex)
        {
            // Adds a listener without removing earlier ones, so repeated calls stack handlers. The
            // lambda captures skillIndex as passed, not m_skillIndex.
            m_button.onClick.AddListener(
                () => skillSelectedCallback(skillIndex)
            );
        }
        
        public void SetButtonData(SelectSkill skillSelectedCallback)
        {
            m_skillSelectedCallback = skillSelectedCallback;
            // Clearing first also removes listeners added by SetSkillSelectedCallback, leaving
            // SelectSkill as the only handler.
            m_button.onClick.RemoveAllListeners();
            m_button.onClick.AddListener(SelectSkill);
        }

        /// <summary>
        /// Stores values only. Nothing on screen changes until Refresh runs.
        /// </summary>
        public void SetSkillData(int skillIndex, Sprite skillIcon, int skillLevelCurrent, int skillLevelMax, int playerLevelUnlock)
        {
            m_skillIndex = skillIndex;
            m_skillIcon = skillIcon;
            m_skillLevelCurrent = skillLevelCurrent;
            m_skillLevelMax = skillLevelMax;
            m_playerLevelUnlock = playerLevelUnlock;
        }

        public void SetFontSize(int fontSize)
        {
            m_visualLockedLabel.fontSize = fontSize;
            m_visualSkillLabel.fontSize = fontSize;
        }

        public const string SKILL_LEVEL_DEFAULT_FORMAT = "Lv.{0}";
        public const string SKILL_LEVEL_MAX_LABEL = "MAX";

        /// <summary>
        /// The state depends on two checks. Empty and too low a level gives LockSlot and no clicks;
        /// empty otherwise gives UnlockSlot and clicks. A filled slot that is too low gives Lock
        /// and no clicks; otherwise it gives Unlock and clicks. For example, with an unlock level
        /// of 5 and a player level of 3, a filled slot locks.
        /// </summary>
        public void Refresh()
        {
            if (IsEmpty())
            {
                if (ShouldBeLocked())
                {
                    LockSlot();
                    Disable();
                }
                else
                {
                    UnlockSlot();
                    Enable();
                }
            }
            else if (ShouldBeLocked())
            {
                Lock();
                Disable();
            }
            else
            {
                Unlock();
                Enable();
            }
        }

        public void Enable()
        {
            // The NonDrawingGraphic is the clickable area, so its raycastTarget flag decides
            // whether clicks reach the Button.
            m_buttonArea.raycastTarget = true;
        }

        public void Disable()
        {
            m_buttonArea.raycastTarget = false;
        }

        public void ApplyGreyColor()
        {
            ApplyColor(m_materialGrey);
        }

        public void RestoreDefaultColor()
        {
            // A null material makes the UI elements use their default material again.
            ApplyColor(null);
        }

        public void Highlight()
        {
            // Locked buttons never start the highlight, but m_animation must still exist for any
            // unlocked call.
            if (ShouldBeLocked())
            {
                return;
            }

            // The clip only starts when nothing is playing, so calling this repeatedly does not
            // restart it.
            if (!m_animation.isPlaying)
            {
                m_animation.Play(ANIMATION_HIGHLIGHT);
            }

            // PingPong keeps the clip looping back and forth. StopHighlight switches it to
            // ClampForever instead of stopping playback.
            m_animation.wrapMode = WrapMode.PingPong;
        }

        public void StopHighlight()
        {
            m_animation.wrapMode = WrapMode.ClampForever;
        }

        public bool IsLocked()
        {
            // Also reports true while the locked canvas is fully visible, which covers the
            // LockSlot state, even if the level check alone would pass.
            return m_visualLockedCanvas.alpha == 1f || ShouldBeLocked();
        }

        public bool IsEmpty()
        {
            return m_skillIndex == int.MaxValue;
        }

        private bool ShouldBeLocked()
        {
            // The comparison is strict. With an unlock level of 5, a player at level 5 is unlocked
            // and one at level 4 is locked.
            return m_playerLevelUnlock > SingletonMonoBehaviour< MightyGlobalData >.Instance.PlayerProfile.Experience.CurrentLevel;
        }

        private void Unlock()
        {
            m_stringBuilder.Remove(0, m_stringBuilder.Length);

            // With current 3 and max 10 the label is "Lv.3". With current 10 and max 10 it is
            // "MAX".
            if (m_skillLevelCurrent < m_skillLevelMax)
            {
                m_stringBuilder.AppendFormat(SKILL_LEVEL_DEFAULT_FORMAT, m_skillLevelCurrent);
            }
            else
            {
                m_stringBuilder.Append(SKILL_LEVEL_MAX_LABEL);
            }

            // Each state sets the alpha of all three canvases, so no overlay from the previous
            // state stays visible.
            m_visualLockedCanvas.alpha = 0f;

            m_visualSkillCanvas.alpha = 1f;
            m_visualSkillLabel.text = m_stringBuilder.ToString();
            m_visualLockedSlotCanvas.alpha = 0f;

            m_visualBackground.sprite = m_skillIcon;
            m_visualBackgroundShadow.enabled = true;
        }

        [SerializeField]
        private Color m_fontColorLock = Color.black;
        [SerializeField]
        private Color m_fontColorLockShadow = Color.white;

        private void Lock()
        {
            m_stringBuilder.Remove(0, m_stringBuilder.Length);

            if (m_skillLevelCurrent < m_skillLevelMax)
            {
                // While locked, the label shows only the required player level, such as "12",
                // unless the skill is already at max.
                m_stringBuilder.Append(m_playerLevelUnlock);
            }
            else
            {
                m_stringBuilder.Append(SKILL_LEVEL_MAX_LABEL);
            }

            m_visualSkillCanvas.alpha = 0f;

            m_visualLockedCanvas.alpha = 1f;
            m_visualLockedLabel.text = m_stringBuilder.ToString();
            // A locked skill uses the m_fontColorLock pair; a locked empty slot uses the
            // m_fontColorLockSlot pair on the same label.
            m_visualLockedLabel.color = m_fontColorLock;
            m_visualLockedLabelShadow.effectColor = m_fontColorLockShadow;
            m_visualLockedSlotCanvas.alpha = 0f;

            m_visualBackground.sprite = m_spriteLocked;
            m_visualBackgroundShadow.enabled = false;
        }

        public void UnlockSlot()
        {
            // Resetting the index makes IsEmpty true afterwards. The stored icon and levels are
            // kept but not shown.
            m_skillIndex = int.MaxValue;

            m_visualSkillCanvas.alpha = 0f;

            m_visualLockedCanvas.alpha = 0f;
            m_visualLockedSlotCanvas.alpha = 0f;

            m_visualBackground.sprite = m_spriteEmpty;
            m_visualBackgroundShadow.enabled = false;
        }

        [SerializeField]
        private Color m_fontColorLockSlot = Color.white;
        [SerializeField]
        private Color m_fontColorLockSlotShadow = Color.black;

        private void LockSlot()
        {
            m_stringBuilder.Remove(0, m_stringBuilder.Length);

            if (m_skillLevelCurrent < m_skillLevelMax)
            {
                m_stringBuilder.Append(m_playerLevelUnlock);
            }
            else
            {
                m_stringBuilder.Append(SKILL_LEVEL_MAX_LABEL);
            }

            m_visualSkillCanvas.alpha = 0f;

            m_visualLockedCanvas.alpha = 1f;
            m_visualLockedLabel.text = m_stringBuilder.ToString();
            m_visualLockedLabel.color = m_fontColorLockSlot;
            m_visualLockedLabelShadow.effectColor = m_fontColorLockSlotShadow;
            // Unlike Lock, this shows the slot-lock overlay as well as the locked label, over the
            // empty sprite.
            m_visualLockedSlotCanvas.alpha = 1f;

            m_visualBackground.sprite = m_spriteEmpty;
            m_visualBackgroundShadow.enabled = false;
        }

        /// <summary>
        /// One material goes to the skill label, its background, the locked label and the main
        /// background. The background shadow and the canvases are left as they are.
        /// </summary>
        private void ApplyColor(Material color = null)
        {
            m_visualSkillLabel.material = color;
            m_visualSkillLabelBackground.material = color;

            m_visualLockedLabel.material = color;

            m_visualBackground.material = color;
        }

        private void SelectSkill()
        {
            // Reads m_skillIndex at click time, so a slot emptied after setup reports
            // int.MaxValue.
            if (m_skillSelectedCallback != null)
            {
                m_skillSelectedCallback(m_skillIndex);
            }
        }
    }
}
