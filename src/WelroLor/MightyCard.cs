/*
 * Turns one piece of game data (a gear item, a crafting material, a currency amount or a drop
 * preview) into the visual state of a UI card. Each SetCardData overload or CopyFromCard stores
 * the data in serialized fields and then calls RefreshCardVisual. That method hides every element,
 * applies the palette and re-enables only the parts that the card type and drop type need.
 * Selection saves the current colours into m_cardSelectedOldState so unselection can restore them.
 * Reveal callbacks are queued until OnCardRevealed runs them and clears the list.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{	
	public class MightyCard : MonoBehaviour
	{
		/// <summary>
		/// Bit flags combined with | (for example Good | AnimateArrow = 10). NoFlag is a separate
		/// bit that ShowMarkers treats as "show no markers at all".
		/// </summary>
		public enum AdditionalFlag
		{
			None = 0,
			Equipped = 1,
			Good = 2,
			Bad = 4,
			AnimateArrow = 8,
			CanBeSold = 16,
			NoFlag = 1024
		}

		[Serializable]
		private struct AffixLevelIconsPattern
		{
			public GameObject PatternRoot;
			public Image[] AffixIcons;
		}
		
		[Serializable]
		private struct CardCorner
		{
			public Image Corner;
		}
		
		[Serializable]
		private struct CardCorners
		{
			public CardCorner TopLeft;
			public CardCorner BottomRight;
		}
		
		/// <summary>
		/// Colours and shadow state captured by OnCardSelected and written back by
		/// OnCardUnselected.
		/// </summary>
		public struct CardState
		{
			public Color       BackgroundColor;
			public Color       BottomRightCornerColor;
			public Color       TopLeftCornerColor;
			public bool        IsShadowEnabled;
		}
		
		public delegate void OnCardRevealedDelegate(MightyCard card);
		
        public const string LevelTextFormat = "<size=18>LVL</size> {0}";

		[SerializeField]
		private DropType m_dropType;
		[SerializeField]
		private DropRarity m_dropRarity;
		[SerializeField]
		[Header("Gear Parameters")]
		private Sprite m_thumbnailSprite;
		[SerializeField]
		private GearType m_gearType;
		/// <summary>
		/// Stored as UpgradeLevel + 1 by the Gear overload of SetCardData, so an item at upgrade
		/// level 0 reads "LVL 1".
		/// </summary>
		[Range(0, 250)]
		[SerializeField]
		private int m_gearLevel;
		[Range(0, 3)]
		[SerializeField]
		private int m_affixLevel;
		[Range(0, 3)]
		[SerializeField]
		private int m_maxAffixLevel;
		[SerializeField]
		private GearElement m_gearElement;
		[SerializeField]
		private AdditionalFlag m_additionalFlag;
		
		[SerializeField]
		[Header("Material Parameters")]
		private MaterialType m_materialType;
		[SerializeField]
		private MaterialElement m_materialElement;
		
		[SerializeField]
		[Header("Currency Parameters")]
		private MightyCurrencyType m_currencyType;
		[SerializeField]
		[Range(0, 999999)]
		private int m_currencyAmount;
		

		[SerializeField]
		[Header("GUI Refs")]
		private Image m_background;
		[SerializeField]
		private Image m_shadow;
		[SerializeField]
		private Text m_level;
		[SerializeField]
		private Text m_amountCurrency;
		
		[SerializeField]
		[Header("Generic Thumbnail")]
		private GameObject m_genericGameObject;
		[SerializeField]
		private Image m_genericThumbnail;
		[SerializeField]
		private Image m_genericShadow;
		
		[SerializeField]
		[Header("Thumbnail")]
		private Image m_thumbnail;
		[SerializeField]
		private Image m_thumbnailCurrency;
		
		[SerializeField]
		[Header("Markers")]
		private Image m_equipMarker;
		[SerializeField]
		private Image m_betterMarker;
		private const float c_cardSelectedScale = 1.1f;
		
		[SerializeField]
		[Header("Element")]
		private Image m_elementThumbnail;
		
		[SerializeField]
		[Header("Affixes")]
		private AffixLevelIconsPattern[] m_affixLevelIconsPatterns;
		[SerializeField]
		private Sprite m_emptyAffixLevelIconSprite;
		[SerializeField]
		private Sprite m_fullAffixLevelIconSprite;
		
		[SerializeField]
		[Header("Stars")]
		private GameObject m_starsGameObject;
		/// <summary>
		/// ShowStars indexes this array up to maxStars - 1, so it needs at least as many entries as
		/// the largest maximum star count it will be given.
		/// </summary>
		[SerializeField]
		private Image[] m_starImages = new Image[10];
		
		[SerializeField]
		[Header("Corners")]
		private CardCorners m_cardCorners;
		
		/// <summary>
		/// Only meaningful between an OnCardSelected call and its matching OnCardUnselected call. A
		/// second selection without an unselection overwrites the saved colours with the selected
		/// ones.
		/// </summary>
		public CardState m_cardSelectedOldState = new CardState();
		
		[SerializeField]
		private CardType m_cardType = CardType.Unknown;
		[Range(0, 10)]
		[SerializeField]
		private int m_stars = 1;
		[Range(0, 10)]
		[SerializeField]
		private int m_maxStars = 10;
		
		// no serialization for animations
		[NonSerialized]
		private List<OnCardRevealedDelegate> m_cardRevealedWatchers = new List<OnCardRevealedDelegate>();
		
		private static AdditionalFlag s_goodAnimatedArrow = AdditionalFlag.Good | AdditionalFlag.AnimateArrow;
		private static AdditionalFlag s_badAnimatedArrow = AdditionalFlag.Bad | AdditionalFlag.AnimateArrow;
		
		private static string s_revealCardTrigger = "Reveal";
		/// <summary>
		/// Hashed once so each RevealCard call passes an int to the Animator instead of looking up
		/// the string.
		/// </summary>
		private static int    s_revealCardTriggerHash = Animator.StringToHash(s_revealCardTrigger);
		private static string s_goodArrowAnimatorTrigger = "GoodStat";
		private static string s_badArrowAnimatorTrigger = "BadStat";
		
		private Animator m_animator;
		
		private Button m_cardButton;
		
		private enum StarState
		{
			Ranked  = 0,
			Filling = 1,
			Unranked = 2
		}
		
		public CardType CardType
		{
			get
			{
				return m_cardType;
			}
			
			set
			{
				m_cardType = value;
			}
		}
		
		public Image Shadow
		{
			get
			{
				return m_shadow;
			}
		}
		
		public List<OnCardRevealedDelegate> CardRevealedWatchers
		{
			get
			{
				return m_cardRevealedWatchers;
			}
		}
		
		public void Awake()
		{
			m_animator = gameObject.GetComponent<Animator>();
		}
		
		public Button Button
		{
			get
			{
				return m_cardButton;
			}
		}
		
		/// <summary>
		/// Reuses the cached Button, then any Button already on the object, and only adds a new one
		/// as a last resort. A newly added Button keeps white as its disabled colour so a
		/// non-interactable card is not tinted. Each call adds one more listener without removing
		/// earlier ones, so calling it twice runs both delegates per click until Unbuttonize clears
		/// them.
		/// </summary>
		public Button Buttonize(UnityEngine.Events.UnityAction onClickDelegate)
		{
			var button = m_cardButton;
			if (null == button)
			{
				button = gameObject.GetComponent<Button>();
			}
			
			if (null == button)
			{
				button = gameObject.AddComponent<Button>();
				
				var colorBlocks = ColorBlock.defaultColorBlock;
				colorBlocks.disabledColor = Color.white;
				button.colors = colorBlocks;
			}
			
			m_cardButton = button;
			button.enabled = true;
			
			button.onClick.AddListener(onClickDelegate);
			
			button.targetGraphic = m_background;
			
			return button;
		}
		
		/// <summary>
		/// Unity's Object bool check also treats a destroyed Button as absent. The component is
		/// disabled rather than removed, so a later Buttonize finds it again through GetComponent.
		/// </summary>
		public void Unbuttonize()
		{
			if (m_cardButton)
			{
				m_cardButton.enabled = false;
				m_cardButton.onClick.RemoveAllListeners();
				m_cardButton = null;
			}
		}
		
		/// <summary>
		/// The callback is queued before the trigger is set, so it is already registered when
		/// OnCardRevealed runs at the end of the reveal.
		/// </summary>
		public void RevealCard(OnCardRevealedDelegate onCardRevealedDelegate)
		{
			CardRevealedWatchers.Add(onCardRevealedDelegate);
			
			m_animator.SetTrigger(s_revealCardTriggerHash);
		}
		
		/// <summary>
		/// Runs every queued callback with this card, then clears the list so a later reveal does
		/// not call them again.
		/// </summary>
		private void OnCardRevealed()
		{
			foreach (var handler in CardRevealedWatchers)
			{
				handler(this);
			}
			
			CardRevealedWatchers.Clear();
		}
		
		/// <summary>
		/// Builds a preview card from an unrolled drop. Only gear and material drops are accepted;
		/// any other type throws before RefreshCardVisual, so the visuals stay as they were.
		/// </summary>
		public void SetCardData(Drop drop)
		{
			m_cardType = CardType.Preview;
			
			m_dropType = drop.GetDropType();
			m_dropRarity = drop.DropRarity;
			switch (m_dropType)
			{
				case DropType.Gear:
					SetCardGear((GearDrop)drop);
					break;
				case DropType.Material:
					SetCardMaterial((MaterialDrop)drop);
					break;
				default:
					throw new ArgumentOutOfRangeException("Cannot preview this type of drop " + m_dropType.ToString());
			}
			
			RefreshCardVisual();
		}
		
		private void SetCardGear(GearDrop drop)
		{
			m_gearType = drop.GearType;
			m_gearElement = drop.Element;
			
			// A preview has no rank or affix progress yet. It shows every star and affix slot up
			// to the drop's maximums, with none of them filled.
			m_stars = 0;
			m_maxStars = drop.RankLevelMax;
			m_affixLevel = 0;
			m_maxAffixLevel = drop.AffixLevelMax;
			
		}
		
		private void SetCardMaterial(MaterialDrop drop)
		{
			m_materialType = drop.MaterialType;
			m_materialElement = drop.MaterialElement;
		}
		
		public void SetCardUnknown()
		{
			m_cardType = CardType.Unknown;
			
			RefreshCardVisual();
		}
		
		public void SetCardData(Gear gear, AdditionalFlag flag = AdditionalFlag.None, CardType cardType = CardType.Full, DropRarity dropRarity = DropRarity.Common)
		{
			m_cardType = cardType;
			
			m_dropType = DropType.Gear;
			m_dropRarity = DropRarity.Common;
			
			// The dropRarity argument is not read here; rarity is always set to Common.
			m_gearLevel = gear.UpgradeLevel + 1;
			m_gearType = gear.EquipmentType;
			m_gearElement = gear.Element;
			m_stars = gear.RankLevel;
			m_maxStars = gear.RankLevelMax;
			m_affixLevel = gear.AffixLevel;
			m_maxAffixLevel = gear.HasAffix ? gear.AffixLevelMax : 0;
			
			var stuffVisual = StuffVisual.LoadStuffVisual(gear.VisualGUID);
			m_thumbnailSprite = stuffVisual.m_thumbnailSprite;
			
			// None means "work it out". A caller that wants no markers at all passes NoFlag, which
			// is not None and so skips this computation.
			if (flag == AdditionalFlag.None)
			{
				m_additionalFlag = ComputeAdditionalFlag(gear);
			}
			else
			{
				m_additionalFlag = flag;
			}
			
			RefreshCardVisual();
		}
		
		/// <summary>
		/// Compares the gear against whatever the player has equipped in the same slot. Equipped
		/// gear gets only Equipped. If nothing is equipped, the baseline is 0, so a metascore of 12
		/// against 0 gives Good | AnimateArrow. A lower score gives Bad | AnimateArrow, and an
		/// equal score leaves the result at None.
		/// </summary>
		public static AdditionalFlag ComputeAdditionalFlag(Gear gear)
		{
			var profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			var equippedGear = profile.Stash.GetEquippedGear(gear.GearSlot);
			float currentItemMetascore = 0;
			if (equippedGear != null)
			{
				currentItemMetascore = equippedGear.Metascore;
			}
			
			float newMetascore = gear.Metascore;
			
			AdditionalFlag flag = AdditionalFlag.None;
			var isEquipped = gear.IsEquipped;
			if (isEquipped)
			{
				flag |= AdditionalFlag.Equipped;
			}
			else
			{
				if (newMetascore > currentItemMetascore)
				{
					flag |= s_goodAnimatedArrow;
				}
				else if (newMetascore < currentItemMetascore)
				{
					flag |= s_badAnimatedArrow;
				}
			}
			
			return flag;
		}
		
		public void SetCardData(MaterialType type, MaterialElement element, CardType cardType = CardType.Full, DropRarity dropRarity = DropRarity.Common)
		{
			m_cardType = cardType;
			
			m_dropType = DropType.Material;
			m_dropRarity = dropRarity;
			
			m_materialType = type;
			m_materialElement = element;
			
			RefreshCardVisual();
		}
		
		/// <summary>
		/// Maps the currency type to its matching DropType so RefreshFullCard picks the currency
		/// branch. Unmapped currencies throw before RefreshCardVisual runs.
		/// </summary>
		public void SetCardData(MightyCurrencyType type, uint amount, CardType cardType = CardType.Full)
		{
			m_dropRarity = DropRarity.Common;
			
			m_cardType = cardType;
			
			m_currencyType = type;
			m_currencyAmount = (int)amount;
			
			switch(type)
			{
				case MightyCurrencyType.Soft:
					m_dropType = DropType.Coins;
					break;
				case MightyCurrencyType.Hard:
					m_dropType = DropType.Hard;
					break;
				case MightyCurrencyType.HardGachaKey:
					m_dropType = DropType.HardGachaKey;
					break;
				case MightyCurrencyType.EventGachaKey:
					m_dropType = DropType.EventGachaKey;
					break;
				case MightyCurrencyType.GuildGachaKey:
					m_dropType = DropType.GuildGachaKey;
					break;
				case MightyCurrencyType.RaidTicket:
					m_dropType = DropType.RaidTicket;
					break;
				default :
					throw new ArgumentOutOfRangeException(string.Format("This currency type {0} is not yet handled.", type.ToString()));
			}
			
			RefreshCardVisual();
		}
		
		/// <summary>
		/// The order of calls matters. HideAll resets every element and star colour, and
		/// ApplyCardColors sets the base palette. Only then do the type-specific steps switch parts
		/// back on and override colours (for example, ShowElement recolours the top-left corner).
		/// Unknown cards get no shadow because HideAll has just hidden it.
		/// </summary>
		public void RefreshCardVisual()
		{
			HideAll();
			ApplyCardColors();
			
			switch (m_cardType)
			{
				case CardType.Full:
					ShowShadow();
					RefreshFullCard();
					break;
				case CardType.Preview:
					ShowShadow();
					RefreshPreviewCard();
					break;
				case CardType.Unknown:
					RefreshUnknownCard();
					break;
				case CardType.Small:
					// Small cards replace the palette background set by ApplyCardColors with plain
					// white.
					m_background.color = Color.white;
					ShowTopLeftCorner();
					RefreshSmallCard();
					break;
				default:
					throw new ArgumentOutOfRangeException("Unknown CardType " + m_cardType.ToString());
			}
		}
		
		private void RefreshFullCard()
		{
			switch(m_dropType)
			{
				case DropType.Gear:
					ShowTopLeftCorner();
				
					ShowThumbnail(m_thumbnailSprite);
					
					// Level text and stars are only shown for gear that Gear.IsUpgradeable accepts
					// for its current star count. ShowStars runs the same check again internally.
					if (Gear.IsUpgradeable(m_stars))
					{
						ShowLevel(m_gearLevel);
						ShowStars(m_stars, m_maxStars);
					}
					
					ShowElement(m_gearElement);
					ShowAffix(m_affixLevel, m_maxAffixLevel);
					ShowMarkers(m_additionalFlag);
					break;
				case DropType.Material:
					ShowThumbnail(MightyCardData.GetMaterialThumbnail(m_materialType, m_materialElement));
					break;
				case DropType.Coins:
				case DropType.Hard:
				case DropType.HardGachaKey:
				case DropType.EventGachaKey:
				case DropType.GuildGachaKey:
				case DropType.RaidTicket:
					ShowThumbnailCurrency(MightyCardData.GetThumbnailSprite(m_currencyType));
					ShowAmountCurrency(m_currencyAmount);
					break;
				default:
					throw new ArgumentOutOfRangeException("Unknown DropType \"" + m_dropType + "\".");
			}
		}
		
		/// <summary>
		/// Previews show a generic silhouette chosen by gear type instead of the item's own
		/// thumbnail, and show no level or markers. Drop types other than gear and material keep
		/// only the colours and shadow.
		/// </summary>
		private void RefreshPreviewCard()
		{
			switch (m_dropType)
			{
				case DropType.Gear:
					ShowTopLeftCorner();
					
					ShowGenericThumbnail(MightyCardData.GetGenericThumbnail(m_gearType));
					ShowStars(m_stars, m_maxStars);
					ShowElement(m_gearElement);
					ShowAffix(m_affixLevel, m_maxAffixLevel);
					break;
				case DropType.Material:
					ShowThumbnail(MightyCardData.GetMaterialThumbnail(m_materialType, m_materialElement));
					break;
				case DropType.Coins:
					break;

				case DropType.Shards:
					break;
					
				case DropType.Experience:
					break;
					
				case DropType.Hard:
					break;

				case DropType.Count:
					break;
				
				default:
					break;
			}
		}
		
		private void RefreshUnknownCard()
		{
			
		}
		
		/// <summary>
		/// Small cards only support gear; any other drop type throws after the colours and corner
		/// have already been applied.
		/// </summary>
		private void RefreshSmallCard()
		{
			switch (m_dropType)
			{
				case DropType.Gear :
					ShowThumbnail(m_thumbnailSprite);
					ShowElement(m_gearElement);
					ShowStars(m_stars, m_maxStars);
					ShowAffix(m_affixLevel, m_maxAffixLevel);
					break;
				default:
					throw new ArgumentOutOfRangeException("DropType \"" + m_dropType + "\" not handled by Small card.");
			}
		}
		
		/// <summary>
		/// Resets star colours to the empty colour as well as hiding them. ShowStars depends on
		/// this, because it only recolours filled stars and leaves the rest with whatever colour
		/// they already have.
		/// </summary>
		private void HideAll()
		{
			m_shadow.gameObject.SetActive(false);
			
			m_thumbnail.gameObject.SetActive(false);
			m_thumbnailCurrency.gameObject.SetActive(false);
			
			m_genericGameObject.SetActive(false);
			
			m_level.gameObject.SetActive(false);
			m_amountCurrency.gameObject.SetActive(false);
			
			m_starsGameObject.SetActive(false);
			for(int index = 0; index < m_starImages.Length; ++index)
			{
				m_starImages[index].color = MightyCardData.Instance.m_emptyStarColor;
				m_starImages[index].gameObject.SetActive(false);
			}

			m_elementThumbnail.gameObject.SetActive(false);
			
			m_equipMarker.gameObject.SetActive(false);
			m_betterMarker.gameObject.SetActive(false);
			
			m_cardCorners.TopLeft.Corner.gameObject.SetActive(false);
			m_cardCorners.BottomRight.Corner.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Gear and any drop type not listed use the default palette; only materials take colours
		/// from their element. Unknown cards use a separate palette from MightyCardData.
		/// </summary>
		private void ApplyCardColors()
		{
			switch (m_cardType)
			{
				case CardType.Full:
				case CardType.Preview:
				case CardType.Small:
					
					CardColors cardColor = MightyCardData.GetCardColors();
					switch (m_dropType)
					{
						case DropType.Gear :
							cardColor = MightyCardData.GetCardColors();
							break;
							
						case DropType.Material :
							cardColor = MightyCardData.GetCardColors(m_materialElement);
							break;
						
						default :
							break;
					}
					ApplyCardColors(cardColor);
					break;
					
				case CardType.Unknown:
					ApplyCardColors(MightyCardData.Instance.m_unknownCardColors);
					break;
					
				default :
					throw new ArgumentOutOfRangeException("Couldn't find CardType " + m_cardType.ToString());
			}
		}
		
		private void ApplyCardColors(CardColors colors)
		{
			m_background.color = colors.BackgroundColor;
			m_cardCorners.TopLeft.Corner.color = colors.CornerColor;
			m_cardCorners.BottomRight.Corner.color = colors.CornerColor;
			m_genericShadow.color = colors.ShadowColor;
		}
		
		private void ShowTopLeftCorner()
		{
			m_cardCorners.TopLeft.Corner.gameObject.SetActive(true);
		}

		private void ShowShadow()
		{
			m_shadow.gameObject.SetActive(true);
		}
		
		private void ShowThumbnail(Sprite thumbnail)
		{
			m_thumbnail.gameObject.SetActive(true);
			m_thumbnail.sprite = thumbnail;
		}
		
		private void ShowThumbnailCurrency(Sprite thumbnail)
		{
			m_thumbnailCurrency.gameObject.SetActive(true);
			m_thumbnailCurrency.sprite = thumbnail;
		}
		
		private void ShowGenericThumbnail(GenericThumbnail genericThumbnail)
		{
			m_genericGameObject.SetActive(true);
			m_genericThumbnail.sprite = genericThumbnail.Thumbnail;
			m_genericShadow.sprite = genericThumbnail.Shadow;
		}

		/// <summary>
		/// The format receives the level as a string. With the default format, level 5 becomes
		/// "&lt;size=18&gt;LVL&lt;/size&gt; 5", rendered through rich text.
		/// </summary>
		public void ShowLevel(int level, string format = LevelTextFormat)
		{
			m_level.gameObject.SetActive(true);
			m_level.text = string.Format(format, level.ToString());
		}
		
		public void ShowAmountCurrency(int amount)
		{
			m_amountCurrency.gameObject.SetActive(true);
			m_amountCurrency.text = amount.ToString();
		}
		
		/// <summary>
		/// Example: stars = 2 and maxStars = 5. Images 0 and 1 turn full-coloured and active, while
		/// images 2 to 4 become active but keep the empty colour set by HideAll. If stars exceeds
		/// maxStars, only the first loop runs, so stars decides how many images appear.
		/// </summary>
		private void ShowStars(int stars, int maxStars)
		{
			if (!Gear.IsUpgradeable(stars))
			{
				return;
			}
			
			m_starsGameObject.SetActive(true);
			
			// show/hide stars
			for (int index = 0; index < stars; ++index)
			{
				m_starImages[index].color = MightyCardData.Instance.m_fullStarColor;
				m_starImages[index].gameObject.SetActive(true);
			}
			
			for (int index = stars; index < maxStars; ++index)
			{
				m_starImages[index].gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Splits a fractional star count into whole ranked stars below its floor, with everything
		/// else counted as unranked or filling.
		/// </summary>
		private static StarState GetStarState(float starFilling, int starId)
		{
			var fullStarCount = Mathf.FloorToInt(starFilling);
			if (starId < fullStarCount)
			{
				return StarState.Ranked;
			}
		
			
			var filledStar = Mathf.CeilToInt(starFilling);
			if (starId > fullStarCount && starId < filledStar)
			{
				return StarState.Filling;
			}
			
			return StarState.Unranked;
		}
		
		/// <summary>
		/// Only when an element sprite exists does the top-left corner take the element colour,
		/// replacing the palette colour from ApplyCardColors. Otherwise both the icon and the
		/// corner colour stay as they were.
		/// </summary>
		private void ShowElement(GearElement element)
		{
			var sprite = MightyCardData.GetGearElementSprite(element);
			if (sprite == null)
			{
				return;
			}
			
			m_elementThumbnail.sprite = sprite;
			m_elementThumbnail.gameObject.SetActive(true);
			
			m_cardCorners.TopLeft.Corner.color = MightyCardData.GetGearCornerElementColor(element);
		}
		
		/// <summary>
		/// Same flow as the gear overload, but the corner colour comes from the element's card
		/// palette.
		/// </summary>
		private void ShowElement(MaterialElement element)
		{
			var sprite = MightyCardData.GetMaterialElementSprite(element);
			if (sprite == null)
			{
				return;
			}
			
			m_elementThumbnail.sprite = sprite;
			m_elementThumbnail.gameObject.SetActive(true);
			
			m_cardCorners.TopLeft.Corner.color = MightyCardData.GetCardColors(element).CornerColor;
		}
		
		/// <summary>
		/// Only the pattern at index maxLevel - 1 is shown, so each pattern holds the icon layout
		/// for one maximum. Example: level 2 and maxLevel 3 show pattern 2, with icons 0 and 1 full
		/// and icon 2 empty. With maxLevel 0, every pattern is hidden and the bottom-right corner
		/// stays off.
		/// </summary>
		private void ShowAffix(int level, int maxLevel)
		{
			for (int index = 0; index < m_affixLevelIconsPatterns.Length; ++index)
			{
				if (index != maxLevel - 1)
				{
					m_affixLevelIconsPatterns[index].PatternRoot.SetActive(false);
					continue;
				}
				
				// show
				m_affixLevelIconsPatterns[index].PatternRoot.SetActive(true);
				
				for (int level_index = 0; level_index < maxLevel; ++level_index)
				{
					bool full = level_index <= level - 1;
					Sprite sprite = full ? m_fullAffixLevelIconSprite : m_emptyAffixLevelIconSprite;
					m_affixLevelIconsPatterns[index].AffixIcons[level_index].sprite = sprite;
				}
			}
			
			if (maxLevel > 0)
			{
				m_cardCorners.BottomRight.Corner.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Equipped and Good each switch on their own marker. Only the Good bit sets the
		/// better-marker sprite.
		/// </summary>
		private void ShowMarkers(AdditionalFlag flag)
		{
			if (flag == AdditionalFlag.NoFlag)
			{
				return;
			}
			
			if ((flag & AdditionalFlag.Equipped) > 0)
			{
				m_equipMarker.gameObject.SetActive(true);
			}
			
			if ((flag & AdditionalFlag.Good) > 0)
			{
				m_betterMarker.gameObject.SetActive(true);
				m_betterMarker.sprite = MightyCardData.Instance.m_betterMarkerSprites.Better;
			}
		}

		/// <summary>
		/// Saves each colour just before overwriting it, and the shadow's enabled flag just before
		/// clearing it, so OnCardUnselected can undo exactly these changes. Neutral gear uses the
		/// selection corner colour; other elements keep their element colour on the top-left
		/// corner.
		/// </summary>
		public void OnCardSelected(GearElement element)
		{
			// select
			// base stuff
			var colors = MightyCardData.GetCardSelectedColors();
			m_cardSelectedOldState.BackgroundColor = m_background.color;
			m_background.color = colors.BackgroundColor;
			
			// corner stuff
			m_cardSelectedOldState.BottomRightCornerColor = m_cardCorners.BottomRight.Corner.color;
			m_cardCorners.BottomRight.Corner.color = colors.CornerColor;
			
			// top left corner
			m_cardSelectedOldState.TopLeftCornerColor = m_cardCorners.TopLeft.Corner.color;
			if (element == GearElement.Neutral)
			{
				m_cardCorners.TopLeft.Corner.color = colors.CornerColor;
			}
			else
			{
				m_cardCorners.TopLeft.Corner.color = MightyCardData.GetGearCornerElementColor(element);
			}
			
			// shadow stuffs
			m_cardSelectedOldState.IsShadowEnabled = m_shadow.enabled;
			m_shadow.enabled = false;
			
			// Multiplies the current scale rather than setting it, so nested selections compound
			// (1.0 becomes 1.1, then 1.21).
			transform.localScale *= c_cardSelectedScale;
		}
		
		/// <summary>
		/// The element argument is not used; every value comes from the saved state.
		/// </summary>
		public void OnCardUnselected(GearElement element)
		{
			// unselect
			// base stuff
			m_background.color = m_cardSelectedOldState.BackgroundColor;
			
			// corners stuff
			m_cardCorners.BottomRight.Corner.color = m_cardSelectedOldState.BottomRightCornerColor;
			
			m_cardCorners.TopLeft.Corner.color = m_cardSelectedOldState.TopLeftCornerColor;
			
			// shadow stuffs
			m_shadow.enabled = m_cardSelectedOldState.IsShadowEnabled;
			
			// Dividing by the same factor returns a scale of 1.1 to 1.0, up to float rounding.
			transform.localScale *= (1.0f / c_cardSelectedScale);
		}
		
		/// <summary>
		/// Copies the stored card data field by field, then rebuilds the visuals from it, so the
		/// copy does not depend on the other card's current GameObject state.
		/// </summary>
		public void CopyFromCard(MightyCard other)
		{
			m_cardType = other.m_cardType;
			
			m_dropType = other.m_dropType;
			m_dropRarity = other.m_dropRarity;
			
			m_materialType = other.m_materialType;
			m_materialElement = other.m_materialElement;
			
			m_gearLevel = other.m_gearLevel;
			m_gearType = other.m_gearType;
			m_gearElement = other.m_gearElement;
			m_stars = other.m_stars;
			m_maxStars = other.m_maxStars;
			m_affixLevel = other.m_affixLevel;
			m_maxAffixLevel = other.m_maxAffixLevel;
			m_additionalFlag = other.m_additionalFlag;
			
			m_thumbnailSprite = other.m_thumbnailSprite;
			
			RefreshCardVisual();
		}
	}
}
