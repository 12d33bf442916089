/*
 * Popup where the player picks gear filters by star count, element and slot, and gets the choice
 * back through a callback when the popup is hidden. ManualStart must run once before ShowPopup: it
 * builds the three modules and wires every button, storing element and slot buttons in
 * dictionaries keyed by the enum's int value. ShowPopup stores the filters and callback, shows
 * only the modules whose flag is in the mask, and refreshes them. Each button press edits
 * m_filters in place and calls Refresh, which runs the update of every active module. HidePopup
 * hands the final filters back to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    public class FilterGearsPopup : MonoBehaviour
    {
        /// <summary>
        /// Value type, so copies passed in or out are independent. A value of -1 in any field means
        /// no restriction on that field.
        /// </summary>
        public struct GearFilters
        {
            private int m_starsCount;
            private GearElement m_gearElement;
            private GearSlot m_gearSlot;
            
            /// <summary>
            /// Element and slot arrive as int and are cast, which lets -1 be stored as the "All"
            /// value.
            /// </summary>
            public GearFilters(int stars, int element, int slot)
            {
                m_starsCount = stars;
                m_gearElement = (GearElement)element;
                m_gearSlot = (GearSlot)slot;
            }

            public int StarsCount
            {
                get { return m_starsCount; }
            }

            public GearElement GearElement
            {
                get { return m_gearElement; }
            }

            public GearSlot GearSlot
            {
                get { return m_gearSlot; }
            }

            public void SetStarsCount(int stars)
            {
                m_starsCount = stars;
            }

            public void SetGearElement(int gearElement)
            {
                m_gearElement = (GearElement)gearElement;
            }

            public void SetGearSlot(int gearSlot)
            {
                m_gearSlot = (GearSlot)gearSlot;
            }

            /// <summary>
            /// A gear passes when every active filter matches. Stars apply only above zero and are
            /// compared with RankLevelMax. Element applies at zero or above, so element 0 is a real
            /// filter. Slot applies only above zero, so slot 0 behaves like All. Example: filters
            /// (3, -1, -1) accept any gear whose RankLevelMax is 3.
            /// </summary>
            public bool IsGearValid(Gear gear)
            {
                if( m_starsCount > 0 )
                {
                    if (m_starsCount != gear.RankLevelMax) { return false; }
                }

                if( (int)m_gearElement >= 0 )
                {
                    if (m_gearElement != gear.Element) { return false; }
                }

                if ((int)m_gearSlot > 0)
                {
                    if (m_gearSlot != gear.GearSlot) { return false; }
                }

                return true;
            }

            /// <summary>
            /// Uses the same thresholds as IsGearValid; the default filters print "[ All stars;
            /// Element All; Slot All ]".
            /// </summary>
            public override string ToString()
            {
                string stars = string.Format("{0} stars", m_starsCount > 0 ? m_starsCount.ToString() : "All");
                string elem = string.Format("Element {0}", ( (int)m_gearElement >= 0 ) ? m_gearElement.ToString() : "All");
                string slot = string.Format("Slot {0}", ((int)m_gearSlot > 0) ? m_gearSlot.ToString() : "All");
                
                return string.Format("[ {0}; {1}; {2} ]", stars, elem, slot);
            }
        }


        #region Private static structs

        /// <summary>
        /// Static default with every field at -1; DefaultGearFilters returns a struct copy, so
        /// callers cannot alter it.
        /// </summary>
        private static GearFilters m_defaultFilters = new GearFilters(-1, -1, -1);

        public static GearFilters DefaultGearFilters { get { return m_defaultFilters; } }

        /// <summary>
        /// Bit flags choosing which modules ShowPopup displays; All is -1, so every bit is set.
        /// </summary>
        public enum ModuleMask
        {
            All =           -1,
            None =          0,
            Stars =         1 << 0,
            GearElement =   1 << 1,
            GearSlot =      1 << 2,
        }

        /// <summary>
        /// Pairs a module's flag with its root object and with the refresh method that runs while
        /// the module is shown.
        /// </summary>
        private struct Module
        {
            private ModuleMask m_mask;
            private GameObject m_root;

            private Action m_update;

            public Module(ModuleMask mask, GameObject root, Action update)
            {
                m_mask = mask;
                m_root = root;
                m_update = update;
            }

            public Action Update
            {
                get { return m_update; }
            }

            /// <summary>
            /// Shows or hides the root depending on whether this module's flag is in the mask: with
            /// All (-1) every flag matches, with None (0) none does.
            /// </summary>
            public bool CheckEnable(ModuleMask mask)
            {
                bool enabled = ( mask & m_mask ) > 0;
                m_root.SetActive(enabled);
                return enabled;
            }
        }

        #endregion

        #region Serialized

        [Header("Stars")]

        [SerializeField]
        private GameObject m_starsModuleRoot;

        [SerializeField]
        private Image m_selectedStarsIcon;

        [SerializeField]
        private Text m_selectedStarsText;

        [SerializeField]
        private Button m_selectStarsLeftArrow;

        [SerializeField]
        private Button m_selectStarsRightArrow;

        [Header("Gear Element")]

        [SerializeField]
        private GameObject m_gearElementModuleRoot;

        [SerializeField]
        private Button m_elementAllButton;

        /// <summary>
        /// Each entry's Element becomes a dictionary key, so two entries for one element, or an
        /// element whose value is -1, make InitializeElements throw.
        /// </summary>
        [SerializeField]
        private GearElementButton[] m_elementButtons;
        
        [Serializable]
        private struct GearElementButton
        {
            public GearElement Element;
            public Button Button;

            public GearElementButton(GearElement element)
            {
                Element = element;
                Button = null;
            }
        }

        [Header("Gears slot")]

        [SerializeField]
        private GameObject m_gearSlotModuleRoot;

        [SerializeField]
        private Button m_slotAllButton;

        [SerializeField]
        private GearSlotButton[] m_slotButtons;

        [Serializable]
        private struct GearSlotButton
        {
            public GearSlot Slot;
            public Button Button;

            public GearSlotButton(GearSlot slot)
            {
                Slot = slot;
                Button = null;
            }
        }

        /// <summary>
        /// Styles applied to filter buttons: selected for the chosen value, unselected for every
        /// other button.
        /// </summary>
        [Header("Common")]

        [SerializeField]
        private ButtonState m_unselectedButtons = new ButtonState();

        [SerializeField]
        private ButtonState m_selectedButtons = new ButtonState();

        #endregion

        private Action<GearFilters> m_onQuitCallback;


        /// <summary>
        /// Working copy that the button handlers edit in place; the Set methods change this field
        /// directly because it is a field, not a property.
        /// </summary>
        private GearFilters m_filters = m_defaultFilters;

        /// <summary>
        /// Caches the parts of a filter button that get restyled. The button needs an Image of its
        /// own and a first child carrying both an Image and a Shadow; any missing component makes
        /// the constructor throw.
        /// </summary>
        private struct FilterButton
        {
            public Image BackgroundImage;
            public Image IconImage;
            public Shadow Shadow;
            public Button Button;

            public FilterButton(Button bton)
            {
                if(bton == null)
                {
                    throw new ArgumentNullException("bton");
                }

                Button = bton;
                BackgroundImage = Button.GetComponent<Image>();
                if( BackgroundImage == null )
                {
                    throw new ArgumentException("No background image found on button " + bton.name);
                }

                Transform iconTransform = Button.transform.GetChild(0);
                IconImage = iconTransform.GetComponent<Image>();
                if( IconImage == null )
                {
                    throw new ArgumentException("No icon image found on button " + bton.name);
                }

                Shadow = iconTransform.GetComponent<Shadow>();
                if( Shadow == null )
                {
                    throw new ArgumentException("No shadow found on button " + bton.name);
                }
            }

            public void ApplyButtonState(ButtonState buttonState)
            {
                IconImage.color = buttonState.IconColor;
                BackgroundImage.sprite = buttonState.BackSprite;
                Shadow.effectColor = buttonState.ShadowColor;

                // Disabling the Button component also stops clicks, so a state with ButtonEnabled
                // false leaves buttons in that state unclickable.
                Button.enabled = buttonState.ButtonEnabled;
            }
        }

        private Dictionary<int, FilterButton> m_gearElementFilterButtons = new Dictionary<int, FilterButton>();
        private Dictionary<int, FilterButton> m_gearSlotFilterButtons = new Dictionary<int, FilterButton>();
        /// <summary>
        /// Built by ManualStart; calling ShowPopup before that leaves this null when
        /// CheckEnableModules loops over it.
        /// </summary>
        private Module[] m_modules;

        private ModuleMask m_currentModuleMask = ModuleMask.All;

        [Serializable]
        private struct ButtonState
        {
            public Color IconColor;
            public Color ShadowColor;
            public Sprite BackSprite;
            public bool ButtonEnabled;
        }

        /// <summary>
        /// Call once: a second call would add the same keys to the button dictionaries again, and
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void ManualStart()
        {
            m_modules = new Module[] {  new Module(ModuleMask.Stars, m_starsModuleRoot, RefreshStars),
                                        new Module(ModuleMask.GearElement, m_gearElementModuleRoot, RefreshGearElement),
                                        new Module(ModuleMask.GearSlot, m_gearSlotModuleRoot, RefreshGearSlot),};

            InitializeStars();
            InitializeElements();
            InitializeGearSlots();
        }

        public void ShowPopup(GearFilters filters, Action<GearFilters> onQuitCallback, ModuleMask moduleMask = ModuleMask.All)
        {
            // A callback is required, because HidePopup reports the result only through it.
            if (onQuitCallback == null) { throw new ArgumentNullException("onQuitCallback"); }
            m_currentModuleMask = moduleMask;
            m_filters = filters;
            m_onQuitCallback = onQuitCallback;

            gameObject.SetActive(true);

            // Module visibility must be settled before Refresh, since Refresh runs only the
            // updates collected here.
            CheckEnableModules();

            Refresh();
        }

        public void HidePopup()
        {
            if (m_onQuitCallback != null)
            {
                m_onQuitCallback(m_filters);
            }

            gameObject.SetActive(false);
        }

        void Refresh()
        {
            UpdateModules();
        }

        /// <summary>
        /// Update actions of the modules shown for the current mask; each one touches only its own
        /// widgets, so their order does not matter.
        /// </summary>
        private HashSet<Action> m_activeModuleUpdates = new HashSet<Action>();

        private void CheckEnableModules()
        {
            m_activeModuleUpdates.Clear();
            for( int i = 0; i < m_modules.Length; i++ )
            {
                if( m_modules[i].CheckEnable( m_currentModuleMask ) )
                {
                    m_activeModuleUpdates.Add(m_modules[i].Update);
                }
            }
        }

        private void UpdateModules()
        {
            foreach (Action act in m_activeModuleUpdates)
            {
                act();
            }
        }

        private FilterButton GetFilterButton(Button bton)
        {
            return new FilterButton(bton);
        }

        private void InitializeStars()
        {
            // Listeners are cleared first so that wiring again does not stack duplicate handlers.
            m_selectStarsLeftArrow.onClick.RemoveAllListeners();
            m_selectStarsLeftArrow.onClick.AddListener(SelectPreviousStarsCount);

            m_selectStarsRightArrow.onClick.RemoveAllListeners();
            m_selectStarsRightArrow.onClick.AddListener(SelectNextStarsCount);
        }

        /// <summary>
        /// Cycles All, 1, 2, … up to BestRankMax, then back to All. With a maximum of 5, -1 becomes
        /// 1, and 5 becomes 6, which wraps to -1.
        /// </summary>
        private void SelectNextStarsCount()
        {
            int currentStarsFilter = m_filters.StarsCount;

            int maxRank = Singleton<GearSystemData>.Instance.BestRankMax;

            if (currentStarsFilter == -1)
            {
                currentStarsFilter = 1;
            }
            else
            {
                ++currentStarsFilter;
            }

            if( currentStarsFilter == maxRank + 1 )
            {
                currentStarsFilter = -1;
            }

            m_filters.SetStarsCount(currentStarsFilter);
            Refresh();
        }

        /// <summary>
        /// Reverse cycle: with a maximum of 5, -1 becomes 5, and 1 becomes 0, which wraps to -1.
        /// </summary>
        private void SelectPreviousStarsCount()
        {
            int currentStarsFilter = m_filters.StarsCount;

            int maxRank = Singleton<GearSystemData>.Instance.BestRankMax;

            if ( currentStarsFilter == -1 )
            {
                currentStarsFilter = maxRank;
            }
            else
            {
                --currentStarsFilter;
            }

            if (currentStarsFilter == 0)
            {
                currentStarsFilter = -1;
            }

            m_filters.SetStarsCount(currentStarsFilter);
            Refresh();
        }

        private void RefreshStars()
        {
            int currentStarsFilter = m_filters.StarsCount;

            // All shows the icon; a specific count hides the icon and shows the number.
            if(currentStarsFilter == -1)
            {
                m_selectedStarsIcon.gameObject.SetActive(true);
                m_selectedStarsText.gameObject.SetActive(false);
            }
            else
            {
                m_selectedStarsIcon.gameObject.SetActive(false);
                m_selectedStarsText.gameObject.SetActive(true);
                m_selectedStarsText.text = currentStarsFilter.ToString();
            }
        }

        private void InitializeElements()
        {
            m_elementAllButton.onClick.RemoveAllListeners();
            // The All button is stored under key -1, the same value as an unset element, so
            // RefreshGearElement highlights it when no element is chosen.
            m_elementAllButton.onClick.AddListener( () => { OnGearElementPressed((GearElement)(-1)); });
            m_gearElementFilterButtons.Add(-1, GetFilterButton(m_elementAllButton));

            for ( int i = 0; i < m_elementButtons.Length; i++ )
            {
                m_elementButtons[i].Button.onClick.RemoveAllListeners();
                // Copied into a loop-local variable so each listener captures its own element
                // rather than reading the array later.
                GearElement element = m_elementButtons[i].Element;
                m_elementButtons[i].Button.onClick.AddListener(() => { OnGearElementPressed(element); });

                m_gearElementFilterButtons.Add( (int)element, GetFilterButton( m_elementButtons[i].Button ) );
            }
        }
        
        /// <summary>
        /// Pressing the selected element clears it back to -1. The All button passes -1, so it
        /// always ends with no element filter.
        /// </summary>
        private void OnGearElementPressed(GearElement element)
        {
            if( m_filters.GearElement == element )
            {
                m_filters.SetGearElement(-1);
            }
            else
            {
                m_filters.SetGearElement((int)element);
            }

            Refresh();
        }

        private void RefreshGearElement()
        {
            GearElement currentElementPressed = m_filters.GearElement;

            foreach( var kv in m_gearElementFilterButtons )
            {
                int element = kv.Key;
                // Only the button whose key equals the current element gets the selected style;
                // every other button gets the unselected one.
                bool selected = (element == (int)currentElementPressed);
                kv.Value.ApplyButtonState( selected ? m_selectedButtons : m_unselectedButtons );
            }
        }

        private void InitializeGearSlots()
        {
            m_slotAllButton.onClick.RemoveAllListeners();
            // Same scheme as elements: the All button uses key -1, and pressing the current slot
            // clears it.
            m_slotAllButton.onClick.AddListener(() => { OnGearSlotPressed((GearSlot)(-1)); });
            m_gearSlotFilterButtons.Add(-1, GetFilterButton(m_slotAllButton));

            for (int i = 0; i < m_slotButtons.Length; i++)
            {
                m_slotButtons[i].Button.onClick.RemoveAllListeners();
                GearSlot slot = m_slotButtons[i].Slot;
                m_slotButtons[i].Button.onClick.AddListener(() => { OnGearSlotPressed(slot); });

                m_gearSlotFilterButtons.Add((int)slot, GetFilterButton(m_slotButtons[i].Button));
            }
        }

        private void OnGearSlotPressed(GearSlot slot)
        {
            if (m_filters.GearSlot == slot)
            {
                m_filters.SetGearSlot(-1);
            }
            else
            {
                m_filters.SetGearSlot((int)slot);
            }

            Refresh();
        }

        private void RefreshGearSlot()
        {
            GearSlot currentSlotPressed = m_filters.GearSlot;

            foreach (var kv in m_gearSlotFilterButtons)
            {
                int slot = kv.Key;
                // The button whose key matches the current slot is highlighted, with -1 being the
                // All button.
                bool selected = (slot == (int)currentSlotPressed);
                kv.Value.ApplyButtonState(selected ? m_selectedButtons : m_unselectedButtons);
            }
        }
    }
}
