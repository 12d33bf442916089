/*
 * Runs the skill menu. It shows a fixed row of selection slots holding the equipped skills, sized
 * by MightySkillSets.SetCount, above a scrollable collection of every skill from the level-up
 * manager. A nested state machine with four states decides which parts accept input. Idle leaves
 * the collection clickable. Selecting a collection skill opens a contextual menu next to it. The
 * detail state opens a popup. The equip state highlights the slots and greys the other collection
 * buttons until a slot is chosen. m_collectionSkillIndex carries the chosen skill across these
 * states, with int.MinValue meaning none. Leaving the equip state writes the slots to the player
 * profile, saves it and rebuilds the slots. Enable must run before the selection calls, because it
 * builds the collection buttons and the skill list they index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using MightyGlobalData = Rendavio.SingletonMonoBehaviour<WelroLor.MightyGlobalData>;
using MightyMenuSystem = Rendavio.SingletonMonoBehaviour<WelroLor.MightyMenuSystem>;
using SaveManager = Rendavio.SingletonMonoBehaviour<Rendavio.SaveManager>;

namespace WelroLor
{
	[RequireComponent(typeof(CanvasGroup))]
	public sealed class MenuSkills : MonoBehaviourExtended
	{
		/// <summary>
		/// Nothing in this class calls the OnEnter and OnLeave methods directly. Their names follow
		/// these values.
		/// </summary>
		private enum MenuSkillsState
		{
			Idle,
			SelectCollectionSkill,
			DetailCollectionSkill,
			EquipCollectionSkill
		}

		private sealed class MenuSkillsFSM : FlexibleFSM
		{
			/// <summary>
			/// A nested class can reach the outer class's private fields, so the states toggle the
			/// menu's canvases and buttons through this reference.
			/// </summary>
			private readonly MenuSkills m_menuSkillsRef;

			public MenuSkillsFSM(MenuSkills menuSkillsRef)
			{
				m_menuSkillsRef = menuSkillsRef;

				CreateStatesFromEnum(typeof(MenuSkillsState));
				InitialState = (int)MenuSkillsState.Idle;
			}

			/// <summary>
			/// Slot buttons stop taking raycasts and the collection takes them again, so only
			/// collection skills can be picked.
			/// </summary>
			private void OnEnterIdle()
			{
				m_menuSkillsRef.DisableSelection();
				m_menuSkillsRef.EnableCollection();
			}

			/// <summary>
			/// Vertical scrolling is locked so the collection cannot scroll away from the menu.
			/// EnableContextualMenu positions that menu next to the selected button only once.
			/// </summary>
			private void OnEnterSelectCollectionSkill()
			{
				m_menuSkillsRef.EnableContextualMenu();
				m_menuSkillsRef.m_collectionScrollRect.vertical = false;
			}

			private void OnLeaveSelectCollectionSkill()
			{
				m_menuSkillsRef.DisableContextualMenu();
				m_menuSkillsRef.m_collectionScrollRect.vertical = true;
			}

			/// <summary>
			/// The back button is disabled while the popup is open, so the menu cannot be closed
			/// from underneath it.
			/// </summary>
			private void OnEnterDetailCollectionSkill()
			{
				m_menuSkillsRef.EnableSkillDetailPopup();
				m_menuSkillsRef.m_backButton.enabled = false;
			}

			private void OnLeaveDetailCollectionSkill()
			{
				m_menuSkillsRef.DisableSkillDetailPopup();
				m_menuSkillsRef.m_backButton.enabled = true;
			}

			/// <summary>
			/// Every slot is highlighted and made clickable, every collection button except the
			/// selected one is greyed, and the collection stops taking input. The player must then
			/// pick a slot.
			/// </summary>
			private void OnEnterEquipCollectionSkill()
			{
				for(int skillIndex = 0; skillIndex < m_menuSkillsRef.m_selectionSkillButtons.Length; skillIndex++)
				{
					MenuSkillButton skillButton = m_menuSkillsRef.m_selectionSkillButtons[skillIndex];

					skillButton.Highlight();
				}

				m_menuSkillsRef.EnableSelection();

				for(int skillIndex = 0; skillIndex < m_menuSkillsRef.m_collectionSkillButtons.Length; skillIndex++)
				{
					MenuSkillButton skillButton = m_menuSkillsRef.m_collectionSkillButtons[skillIndex];

					if(skillIndex != m_menuSkillsRef.m_collectionSkillIndex)
					{
						skillButton.ApplyGreyColor();
					}
				}

				m_menuSkillsRef.DisableCollection();
			}

			/// <summary>
			/// Undoes each change made on entering the equip state. SaveSelection must run before
			/// RefreshSelectionSkills, because the refresh reads the profile's EquippedSkills that
			/// the save has just written.
			/// </summary>
			private void OnLeaveEquipCollectionSkill()
			{
				for(int skillIndex = 0; skillIndex < m_menuSkillsRef.m_selectionSkillButtons.Length; skillIndex++)
				{
					MenuSkillButton skillButton = m_menuSkillsRef.m_selectionSkillButtons[skillIndex];

					skillButton.StopHighlight();
				}

				m_menuSkillsRef.DisableSelection();

				for(int skillIndex = 0; skillIndex < m_menuSkillsRef.m_collectionSkillButtons.Length; skillIndex++)
				{
					MenuSkillButton skillButton = m_menuSkillsRef.m_collectionSkillButtons[skillIndex];

					skillButton.RestoreDefaultColor();
				}
				
				m_menuSkillsRef.EnableCollection();
				m_menuSkillsRef.SaveSelection();
				m_menuSkillsRef.RefreshSelectionSkills();
			}
		}

		[Header("UI Prefabs")]
		[SerializeField] private GameObject m_skillButton;
		[SerializeField] private GameObject m_skillDetail;
		[SerializeField] private AnimationClip m_selectionSkillButtonAnimation;

		[Header("UI Elements")]
		[SerializeField] private Button m_backButton;
		[SerializeField] private RectTransform m_blur;
		[SerializeField] private RectTransform m_blurAnchorMenu;
		[SerializeField] private RectTransform m_blurAnchorPopup;
		[SerializeField] private CanvasGroup m_selectionCanvas;
		[SerializeField] private CanvasGroup m_collectionCanvas;
		[SerializeField] private LayoutGroup m_selectionLayout;
		[SerializeField] private LayoutGroup m_collectionLayout;
		[SerializeField] private ScrollRect m_collectionScrollRect;
		[SerializeField] private RectTransform m_contextualMenuTransform;
		[SerializeField] private CanvasGroup m_contextualMenuCanvas;
		[SerializeField] private MenuSkillButton m_contextualMenuSkillButton;
		[SerializeField] private CanvasGroup m_detailPopupCanvas;
		[SerializeField] private Text m_detailPopupTitleText;
		[SerializeField] private CanvasGroup m_detailPopupEquipButton;
		[SerializeField] private RectTransform m_detailPopupContentTransform;
		[SerializeField] private int m_selectionSkillButtonFontSize = 50;
		[SerializeField] private int m_collectionSkillButtonFontSize = 40;

		[Header("Tutorial requirements:")]
		[SerializeField] private Button m_contextualMenuEquipButton;

		private CanvasGroup m_canvasMain;
		private Vector2 m_referenceResolution;
		/// <summary>
		/// Fixed at the set count and filled once in Awake. Each profile slot maps to the button at
		/// the same index.
		/// </summary>
		private MenuSkillButton[] m_selectionSkillButtons = new MenuSkillButton[MightySkillSets.SetCount];
		/// <summary>
		/// Rebuilt by Initialize on every Enable, with one entry per skill in m_richSkillsData, in
		/// the same order.
		/// </summary>
		private MenuSkillButton[] m_collectionSkillButtons;
		private SkillDisplay m_detailPopupSkillDisplay;

		private MenuSkillsFSM m_FSM;
		private List<MightyLevelUpManager.RichSkillData> m_richSkillsData;
		/// <summary>
		/// Indexes m_richSkillsData and m_collectionSkillButtons while a skill is selected.
		/// int.MinValue marks no selection, and it must not be used as an index then.
		/// </summary>
		private int m_collectionSkillIndex = int.MinValue;

		public MenuSkillButton[] CollectionSkillButtons
		{
			get { return m_collectionSkillButtons; }
		}

		public MenuSkillButton[] SelectionSkillButtons
		{
			get { return m_selectionSkillButtons; }
		}

		public Button ContextualMenuEquipButton
		{
			get { return m_contextualMenuEquipButton; }
		}

		public Button DetailPopupEquipButton
		{
			// Looks the component up on every access.
			get { return m_detailPopupEquipButton.GetComponent<Button>(); }
		}

		public CanvasGroup CanvasMain
		{
			get { return m_canvasMain; }
		}

		public Button BackButton
		{
			get { return m_backButton; }
		}

		private void Awake()
		{
			m_canvasMain = GetComponent<CanvasGroup>();
			// The root of this hierarchy must have a CanvasScaler. Its reference resolution
			// converts screen heights in GetReferenceHeight.
			m_referenceResolution = transform.root.GetComponent<CanvasScaler>().referenceResolution;

			for(int selectionSkillButtonIndex = 0; selectionSkillButtonIndex < m_selectionSkillButtons.Length; selectionSkillButtonIndex++)
			{
				GameObject skillButtonObject = Instantiate<GameObject>(m_skillButton);
				MenuSkillButton skillButton = skillButtonObject.GetComponent<MenuSkillButton>();
				skillButton.SetSkillSelectedCallback(ReplaceSelectionSkill, selectionSkillButtonIndex);
				skillButton.SetFontSize(m_selectionSkillButtonFontSize);
				skillButton.AddAnimation(m_selectionSkillButtonAnimation);
				skillButton.transform.SetParent(m_selectionLayout.transform, false);
				m_selectionSkillButtons[selectionSkillButtonIndex] = skillButton;
			}

			// One detail display is created and reused, and it is refreshed with each skill that
			// is opened.
			GameObject skillDetailObject = Instantiate<GameObject>(m_skillDetail);
			m_detailPopupSkillDisplay = skillDetailObject.GetComponent<SkillDisplay>();
			m_detailPopupSkillDisplay.transform.SetParent(m_detailPopupContentTransform, false);

			m_FSM = new MenuSkillsFSM(this);
			m_richSkillsData = new List<MightyLevelUpManager.RichSkillData>();
		}

		/// <summary>
		/// Disable_Simple is used here rather than Disable, so hiding at startup does not re-enable
		/// the menu system's inputs or consume the unlock marker.
		/// </summary>
		private void Start()
		{
			m_FSM.Start();
			Disable_Simple();
		}

		private void Initialize()
		{
			m_richSkillsData.Clear();

			MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
			// The list is cleared first, so the call refills it rather than appending to it.
			menuSystem.LevelUpManager.GetSkills(ref m_richSkillsData);

			int richSkillsDatCount = m_richSkillsData.Count;
			m_collectionSkillButtons = new MenuSkillButton[richSkillsDatCount];

			for(int skillIndex = 0; skillIndex < richSkillsDatCount; skillIndex++)
			{
				GameObject skillButtonObject = null;

				// Existing children of the collection layout are reused in order. New buttons are
				// created only when there are more skills than children.
				if(skillIndex < m_collectionLayout.transform.childCount)
				{
					skillButtonObject = m_collectionLayout.transform.GetChild(skillIndex).gameObject;
				}
				else
				{
					skillButtonObject = Instantiate<GameObject>(m_skillButton);
				}

				// Button index and list index are the same, which lets SelectCollectionSkill's
				// index address m_richSkillsData directly.
				MightyLevelUpManager.RichSkillData richSkillData = m_richSkillsData[skillIndex];

				MenuSkillButton skillButton = skillButtonObject.GetComponent<MenuSkillButton>();
				skillButton.SetSkillData(skillIndex, richSkillData.SkillData.m_icon, 1, 2, richSkillData.UnlockLevel);
				skillButton.SetSkillSelectedCallback(SelectCollectionSkill, skillIndex);
				skillButton.SetFontSize(m_collectionSkillButtonFontSize);
				skillButton.SetButtonData(SelectCollectionSkill);
				skillButton.Refresh();
				skillButton.transform.SetParent(m_collectionLayout.transform, false);
				m_collectionSkillButtons[skillIndex] = skillButton;
			}

			for(int childIndex = richSkillsDatCount; childIndex < m_collectionLayout.transform.childCount; childIndex++)
			{
				DestroyImmediate(m_collectionLayout.transform.GetChild(childIndex).gameObject);
			}

			m_collectionScrollRect.viewport = m_collectionScrollRect.viewport;

			RefreshSelectionSkills();
		}

		/// <summary>
		/// Rebuilds each slot from the profile by finding its skill in m_richSkillsData by
		/// reference. If no match is found, the slot gets int.MaxValue as its skill index and its
		/// icon from the list entry at the slot's own position. For example, an unmatched slot 2
		/// shows the icon of skill 2. The slot buttons are indexed by profile position, so the
		/// profile array must not be longer than SetCount.
		/// </summary>
		public void RefreshSelectionSkills()
		{
			int richSkillsDataCount = m_richSkillsData.Count;

			SkillData[] equippedSkills = MightyGlobalData.Instance.PlayerProfile.EquippedSkills;

			for(int index = 0; index < equippedSkills.Length; index++)
			{
				SkillData skillData = equippedSkills[index];

				int localRichSkillDataIndex = int.MaxValue;

				for(int richSkillDataIndex = 0; richSkillDataIndex < richSkillsDataCount; richSkillDataIndex++)
				{
					if(skillData == m_richSkillsData[richSkillDataIndex].SkillData)
					{
						localRichSkillDataIndex = richSkillDataIndex;
						break;
					}
				}

				MightyLevelUpManager.RichSkillData richSkillData = (localRichSkillDataIndex == int.MaxValue) ? m_richSkillsData[index] : m_richSkillsData[localRichSkillDataIndex];

				MenuSkillButton skillButton = m_selectionSkillButtons[index];
				skillButton.SetSkillData(localRichSkillDataIndex, richSkillData.SkillData.m_icon, 1, 2, richSkillData.UnlockLevel);
				skillButton.SetButtonData(ReplaceSelectionSkill);
				skillButton.Refresh();
			}
		}

		/// <summary>
		/// Blocks the rest of the menu system's input while this menu is shown. It then rebuilds
		/// the collection and the slots.
		/// </summary>
		public void Enable()
		{
			MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
			menuSystem.DisableInputs();

			m_canvasMain.blocksRaycasts = true;
			m_canvasMain.alpha = 1f;

			Initialize();
		}
		
		/// <summary>
		/// Restores menu system input, hides the menu, returns the state machine to Idle and
		/// consumes the skill-unlocked marker.
		/// </summary>
		public void Disable()
		{
			MightyMenuSystem.Instance.EnableInputs();
			Disable_Simple();

			MightyMenuSystem.Instance.ConsumeSkillUnlockedMarker();
		}

		private void Disable_Simple()
		{
			// Returns the state machine to Idle before the contextual menu and detail popup are
			// hidden.
			m_FSM.SetState((int)MenuSkillsState.Idle);

			m_canvasMain.blocksRaycasts = false;
			m_canvasMain.alpha = 0f;

			DisableContextualMenu();
			DisableSkillDetailPopup();
		}

		private void EnableSelection()
		{
			m_selectionCanvas.blocksRaycasts = true;
		}

		private void DisableSelection()
		{
			m_selectionCanvas.blocksRaycasts = false;
		}

		private void EnableCollection()
		{
			m_collectionCanvas.blocksRaycasts = true;
		}

		private void DisableCollection()
		{
			m_collectionCanvas.blocksRaycasts = false;
		}

		/// <summary>
		/// Requires a valid m_collectionSkillIndex. Heights are converted to reference-resolution
		/// units. If the button plus half the contextual button's height rises above the viewport
		/// top, the content moves down. For example, a top of 1500, a button at 1480 and a half
		/// height of 50 give -30. If the button minus the menu's height falls below the canvas
		/// bottom, the content moves up. For example, 0 - (300 - 400) gives +100. The Unrestricted
		/// movement type stops the ScrollRect from pulling the content back, and
		/// DisableContextualMenu restores Elastic.
		/// </summary>
		private void EnableContextualMenu()
		{
			m_contextualMenuCanvas.alpha = 1f;
			m_contextualMenuCanvas.blocksRaycasts = true;

			m_contextualMenuSkillButton.SetSkillData(m_collectionSkillIndex, m_richSkillsData[m_collectionSkillIndex].SkillData.m_icon, 1, 2, 0);
			m_contextualMenuSkillButton.Refresh();

			Camera menuCameraUI = MightyMenuSystem.Instance.MenuCameraUI;

			MenuSkillButton collectionSkillButton = m_collectionSkillButtons[m_collectionSkillIndex];
			RectTransform collectionSkillButtonTransform = collectionSkillButton.transform as RectTransform;
			RectTransform canvasMaintransform = transform as RectTransform;
			RectTransform contextualSkillButtonTransform = m_contextualMenuSkillButton.transform as RectTransform;

			float collectionSkillButtonReferenceHeight = GetReferenceHeight(menuCameraUI, canvasMaintransform, collectionSkillButtonTransform.position);
			float canvasMainReferenceHeight = GetReferenceHeight(menuCameraUI, canvasMaintransform, canvasMaintransform.position) + canvasMaintransform.rect.yMin;
			float collectionScrollViewportReferenceHeight = GetReferenceHeight(menuCameraUI, canvasMaintransform, m_collectionScrollRect.viewport.position) + m_collectionScrollRect.viewport.rect.yMax;

			float contextualSkillButtonHalfHeight = contextualSkillButtonTransform.rect.size.y * 0.5f;
			float contextualMenuHeight = m_contextualMenuTransform.rect.height;

			float positionUpDelta = collectionScrollViewportReferenceHeight - (collectionSkillButtonReferenceHeight + contextualSkillButtonHalfHeight);

			if(positionUpDelta < 0)
			{
				m_collectionScrollRect.movementType = ScrollRect.MovementType.Unrestricted;
				RectTransform content = m_collectionScrollRect.content;
				content.localPosition = content.localPosition + new Vector3(0, positionUpDelta, 0);
			}

			float positionDownDelta = canvasMainReferenceHeight - (collectionSkillButtonReferenceHeight - contextualMenuHeight);

			if(positionDownDelta > 0)
			{
				m_collectionScrollRect.movementType = ScrollRect.MovementType.Unrestricted;
				RectTransform content = m_collectionScrollRect.content;
				content.localPosition = content.localPosition + new Vector3(0, positionDownDelta, 0);
			}

			// The position is read after the content shifts, so the menu lands on the button where
			// it now sits.
			m_contextualMenuTransform.position = collectionSkillButtonTransform.transform.position;
		}

		/// <summary>
		/// Converts a world position to a screen y, then scales it from camera pixels to reference
		/// units. For example, a screen y of 540 on a 1080-pixel camera with a reference height of
		/// 1920 gives 960.
		/// </summary>
		private float GetReferenceHeight(Camera menuCameraUI, RectTransform mainCanvas, Vector3 position)
		{
			float normalizedReferenceHeight = RectTransformUtility.WorldToScreenPoint(menuCameraUI, position).y * m_referenceResolution.y / menuCameraUI.pixelHeight;
			return normalizedReferenceHeight;
		}

		private void DisableContextualMenu()
		{
			m_contextualMenuCanvas.alpha = 0f;
			m_contextualMenuCanvas.blocksRaycasts = false;
			m_collectionScrollRect.movementType = ScrollRect.MovementType.Elastic;
		}

		/// <summary>
		/// The title shows the skill's localization ID as it is. The blur moves under the popup
		/// anchor, and DisableSkillDetailPopup moves it back.
		/// </summary>
		private void EnableSkillDetailPopup()
		{
			SkillData skillData = m_richSkillsData[m_collectionSkillIndex].SkillData;

			m_detailPopupCanvas.alpha = 1f;
			m_detailPopupCanvas.blocksRaycasts = true;

			m_detailPopupTitleText.text = skillData.m_localizationID;
			m_detailPopupSkillDisplay.Refresh(skillData);

			m_blur.SetParent(m_blurAnchorPopup, false);

			// If a filled slot already holds this skill, the equip button is hidden and stops
			// taking input. The early return skips showing it.
			for(int selectionSkillIndex = 0; selectionSkillIndex < m_selectionSkillButtons.Length; selectionSkillIndex++)
			{
				MenuSkillButton skillButton = m_selectionSkillButtons[selectionSkillIndex];

				if(!skillButton.IsEmpty() && skillButton.SkillIndex == m_collectionSkillIndex)
				{
					m_detailPopupEquipButton.alpha = 0f;
					m_detailPopupEquipButton.blocksRaycasts = false;
					return;
				}
			}

			m_detailPopupEquipButton.alpha = 1f;
			m_detailPopupEquipButton.blocksRaycasts = true;
		}

		private void DisableSkillDetailPopup()
		{
			m_detailPopupCanvas.alpha = 0f;
			m_detailPopupCanvas.blocksRaycasts = false;

			m_blur.SetParent(m_blurAnchorMenu, false);
		}

		/// <summary>
		/// Returns the first slot whose SkillIndex matches, or null if none does.
		/// </summary>
		private MenuSkillButton FindSelectionSkillButton(int skillIndex)
		{
			for(int index = 0; index < m_selectionSkillButtons.Length; index++)
			{
				MenuSkillButton skillButton = m_selectionSkillButtons[index];

				if(skillIndex == skillButton.SkillIndex)
				{
					return skillButton;
				}
			}

			return null;
		}

		/// <summary>
		/// The index is stored before the state changes, because entering SelectCollectionSkill
		/// reads it to place the contextual menu.
		/// </summary>
		public void SelectCollectionSkill(int skillIndex)
		{
			m_collectionSkillIndex = skillIndex;
			m_FSM.SetState((int)MenuSkillsState.SelectCollectionSkill);
		}

		public void DeselectCollectionSkill()
		{
			m_collectionSkillIndex = int.MinValue;
			m_FSM.SetState((int)MenuSkillsState.Idle);
		}

		public void DetailSkill()
		{
			m_FSM.SetState((int)MenuSkillsState.DetailCollectionSkill);
		}

		public void CloseSkillDetailPopup()
		{
			m_FSM.SetState((int)MenuSkillsState.SelectCollectionSkill);
		}

		public void EquipSkill()
		{
			m_FSM.SetState((int)MenuSkillsState.EquipCollectionSkill);
		}

		/// <summary>
		/// Choosing the selected skill's own index just cancels. Otherwise, the slot holding
		/// skillIndex receives the selected collection skill. If that skill already sat in another
		/// slot, that slot takes skillIndex, which swaps the two. For example, slots holding 3 and
		/// 5, with collection skill 5 selected and the slot with 3 tapped, end up holding 5 and 3.
		/// When skillIndex is outside the list, such as int.MaxValue, the old slot keeps the moved
		/// skill's icon with unlock level 0.
		/// </summary>
		public void ReplaceSelectionSkill(int skillIndex)
		{
			if(m_collectionSkillIndex == skillIndex)
			{
				m_collectionSkillIndex = int.MinValue;
				m_FSM.SetState((int)MenuSkillsState.Idle);
				return;
			}

			MightyLevelUpManager.RichSkillData collectionRichSkillData = m_richSkillsData[m_collectionSkillIndex];
			MenuSkillButton selectionSkillButton = FindSelectionSkillButton(m_collectionSkillIndex);
			MenuSkillButton replaceSkillButton = FindSelectionSkillButton(skillIndex);

			replaceSkillButton.SetSkillData(m_collectionSkillIndex, collectionRichSkillData.SkillData.m_icon, 1, 2, collectionRichSkillData.UnlockLevel);
			replaceSkillButton.Refresh();

			if(selectionSkillButton != null)
			{
				if(skillIndex < 0 || skillIndex >= m_richSkillsData.Count)
				{
					selectionSkillButton.SetSkillData(skillIndex, collectionRichSkillData.SkillData.m_icon, 1, 2, 0);
				}
				else
				{
					collectionRichSkillData = m_richSkillsData[skillIndex];
					selectionSkillButton.SetSkillData(skillIndex, collectionRichSkillData.SkillData.m_icon, 1, 2, collectionRichSkillData.UnlockLevel);
				}

				selectionSkillButton.Refresh();
			}

			// The selection is cleared and the state returns to Idle. Leaving the equip state is
			// where OnLeaveEquipCollectionSkill saves the slots.
			m_collectionSkillIndex = int.MinValue;
			m_FSM.SetState((int)MenuSkillsState.Idle);
		}

		/// <summary>
		/// Empty slots are skipped and filled skills are packed from slot 0, so gaps close up;
		/// profile entries past the last filled slot are cleared.
		/// </summary>
		private void SaveSelection()
		{
			MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;

			int skillLevelSetSlot = 0;

			for(int selectionSkillIndex = 0; selectionSkillIndex < m_selectionSkillButtons.Length; selectionSkillIndex++)
			{
				MenuSkillButton selectionSkillButton = m_selectionSkillButtons[selectionSkillIndex];

				if(selectionSkillButton.IsEmpty())
				{
					continue;
				}

				// Any non-empty slot must hold a valid index into m_richSkillsData.
				MightyLevelUpManager.RichSkillData richSkillData = m_richSkillsData[selectionSkillButton.SkillIndex];

				playerProfile.EquippedSkills[skillLevelSetSlot++] = richSkillData.SkillData;

				// The post-increment has already run, so the tracked slot is 1-based. The first
				// filled slot is written at index 0 and reported as 1.
				MightyTrackingManager.SkillEquipEvent(richSkillData.SkillData.Name, richSkillData.SkillData.m_level, skillLevelSetSlot);
			}

			for(; skillLevelSetSlot < playerProfile.EquippedSkills.Length; skillLevelSetSlot++)
			{
				playerProfile.EquippedSkills[skillLevelSetSlot] = null;
			}

			// Listeners are notified before the profile is saved.
			playerProfile.NotifySkillChanged();

			SaveManager.Instance.Save(playerProfile, true);
		}
	}
}
