using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Class which holds every necessary data for a Card.
	/// </summary>
	public class MightyCardData : SingletonMonoBehaviour<MightyCardData>
	{
		/// <summary>
		/// The object or prefab to instantiate for a MightyCard instance.
		/// </summary>
		public GameObject m_mightyCardPrefab = null;

		/// <summary>
		/// The object or prefab to instantiate for a small MightyCard instance.
		/// </summary>
		public GameObject m_smallCardPrefab = null;

		/// <summary>
		/// The default colors of the card.
		/// </summary>
		public CardColors m_cardColors;

		/// <summary>
		/// The colors of the card when it's selected.
		/// </summary>
		public CardColors m_cardSelectedColors;

		/// <summary>
		/// The unknown card colors.
		/// </summary>
		public CardColors m_unknownCardColors;

		/// <summary>
		/// The different element colors struct.
		/// </summary>
		public ElementalColors m_elementalColors;

		/// <summary>
		/// The different element sprites struct.
		/// </summary>
		public ElementSprites m_elementSprites;

		/// <summary>
		/// The back card colors struct.
		/// </summary>
		public BackCardColors m_backCardColors;

		/// <summary>
		/// The better marker sprites.
		/// </summary>
		public BetterMarkerSprites m_betterMarkerSprites;

		/// <summary>
		/// The affixe sprites for the card.
		/// </summary>
		public AffixeSprites m_affixeSprites;

		/// <summary>
		/// The generic thumbnails struct which holds the thumbnails for every GearType.
		/// </summary>
		public GenericThumbnails m_genericThumbnails;

		/// <summary>
		/// List of the unique thumbnails of every materials.
		/// </summary>
		public List<MaterialThumbnail> m_materialThumbnails;

		/// <summary>
		/// Sprites returned by GetThumbnailSprite, one per MightyCurrencyType it handles; Shard and
		/// Experience have no sprite here, so asking for them throws.
		/// </summary>
		public Sprite m_softCurrencySprite;
		public Sprite m_hardCurrencySprite;
		public Sprite m_hardGachaKeySprite;
		public Sprite m_eventGachaKeySprite;
		public Sprite m_guildGachaKeySprite;
		public Sprite m_raidTicketSprite;

		/// <summary>
		/// Star colours for rating displays; nothing in this class reads them.
		/// </summary>
		public Color m_emptyStarColor;
		public Color m_fullStarColor;

		#region Struct
		/// <summary>
		/// Serializable so the Inspector can edit the nested fields; the static getters return
		/// copies of these structs.
		/// </summary>
		[Serializable]
		public struct ElementalColors
		{
			/// <summary>
			/// Neutral is used for Universal and Neutral materials, while Neutral gear reads the
			/// base m_cardColors instead.
			/// </summary>
			public CardColors Neutral;
			public CardColors Fire;
			public CardColors Ice;
			public CardColors Nature;
			public CardColors Darkness;
			/// <summary>
			/// Darkness and Light are stored, but no getter here maps any element to them.
			/// </summary>
			public CardColors Light;
		}

		[Serializable]
		public struct BackCardColors
		{
			public BackCardColor Common;
			public BackCardColor Uncommon;
			public BackCardColor Rare;
		}

		[Serializable]
		public struct BetterMarkerSprites
		{
			/// <summary>
			/// Better and Worst markers, set in the Inspector and not read by this class.
			/// </summary>
			public Sprite Better;
			public Sprite Worst;
		}

		[Serializable]
		public struct ElementSprites
		{
			/// <summary>
			/// Only Fire, Nature and Ice are returned by the element sprite getters; Neutral has no
			/// sprite and yields null.
			/// </summary>
			public Sprite Fire;
			public Sprite Nature;
			public Sprite Ice;
			public Sprite Darkness;
			public Sprite Light;
		}

		[Serializable]
		public struct AffixeSprites
		{
			/// <summary>
			/// Chosen by affix count, from one to three; there is no entry for zero affixes.
			/// </summary>
			public Sprite OneAffixe;
			public Sprite TwoAffixes;
			public Sprite ThreeAffixes;
		}

		[Serializable]
		public struct GenericThumbnails
		{
			/// <summary>
			/// One field per GearType handled by GetGenericThumbnail; a GearType without a field
			/// here throws there.
			/// </summary>
			public GenericThumbnail Boots;
			public GenericThumbnail Chest;
			public GenericThumbnail Gauntlets;
			public GenericThumbnail Helmet;
			public GenericThumbnail Pants;
			public GenericThumbnail Shield;
			public GenericThumbnail Shoulder;

			public GenericThumbnail OneHandAxe;
			public GenericThumbnail OneHandHammer;
			public GenericThumbnail TwoHandsHammer;
			public GenericThumbnail OneHandSpear;
			public GenericThumbnail OneHandStaff;
			public GenericThumbnail OneHandSword;
			public GenericThumbnail OneHandWand;
		}

		[Serializable]
		public struct MaterialThumbnail
		{
			/// <summary>
			/// Lookups match on the Type and Element pair, and the first matching entry in the list
			/// wins.
			/// </summary>
			public MaterialType Type;
			public MaterialElement Element;
			public Sprite Sprite;
		}
		#endregion

		/// <summary>
		/// The base Awake runs first so the singleton is registered before the list is walked.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			CheckMaterialThumbnails();
		}

		/// <summary>
		/// Walks each non-universal entry against the entries after it; the inner loop only reads
		/// the entry and changes nothing.
		/// </summary>
		private void CheckMaterialThumbnails()
		{
			for (int i = 0; i < m_materialThumbnails.Count; i++)
			{
				if (GearMaterial.IsUniversal(m_materialThumbnails[i].Type))
				{
					continue;
				}

				for (int j = i + 1; j < m_materialThumbnails.Count; j++)
				{
					MaterialThumbnail l_materialThumbnail = m_materialThumbnails[j];

				}
			}
		}

		/// <summary>
		/// Instantiates a MightyCard in default format, eventually copying another one.
		/// </summary>
		/// <param name="format">The card format.</param>
		/// <param name="cardToCopy">Null to create a new card, else the card to copy.</param>
		public static MightyCard InstantiateMightyCard(CardFormat format = CardFormat.Normal, MightyCard cardToCopy = null)
		{
			// Every static accessor throws rather than returning defaults when the singleton is
			// not in the scene yet.
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			GameObject instantiateTarget = null;
			// A format with no case leaves the target null, which the next check turns into an
			// exception.
			switch (format)
			{
				case CardFormat.Normal:
					instantiateTarget = Instance.m_mightyCardPrefab;
					break;
				case CardFormat.Small:
					instantiateTarget = Instance.m_smallCardPrefab;
					break;
			}

			if (null == instantiateTarget)
			{
				throw new Exception("Can't create MightyCard as prefab is null!");
			}

			GameObject mightyCardInstance = Instantiate(instantiateTarget);
			if (null == mightyCardInstance)
			{
				throw new Exception("Instance of m_mightyCardPrefab is null!");
			}

			MightyCard card = mightyCardInstance.GetComponent<MightyCard>();
			if (null == card)
			{
				throw new Exception("MightyCard component not found!");
			}

			// The copy is applied after the component lookup, so the new card never shows its
			// prefab defaults to the caller.
			if (null != cardToCopy)
			{
				card.CopyFromCard(cardToCopy);
			}

			return card;
		}

		/// <summary>
		/// Gets the card colors.
		/// </summary>
		/// <returns>The card colors.</returns>
		public static CardColors GetCardColors()
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			return Instance.m_cardColors;
		}

		/// <summary>
		/// Gets the card colors for the card when selected.
		/// </summary>
		/// <returns>The card colors for the card when selected.</returns>
		public static CardColors GetCardSelectedColors()
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			return Instance.m_cardSelectedColors;
		}

		/// <summary>
		/// Gets the gear corner element color.
		/// </summary>
		/// <returns>The gear corner element color.</returns>
		/// <param name="element">The GearElement to get the color.</param>
		public static Color GetGearCornerElementColor(GearElement element)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			// Neutral gear uses the plain card colours instead of an elemental entry; Darkness,
			// Light and any other element throw.
			switch (element)
			{
				case GearElement.Neutral:
					return Instance.m_cardColors.CornerColor;
				case GearElement.Fire:
					return Instance.m_elementalColors.Fire.CornerColor;
				case GearElement.Nature:
					return Instance.m_elementalColors.Nature.CornerColor;
				case GearElement.Ice:
					return Instance.m_elementalColors.Ice.CornerColor;
				default:
					throw new ArgumentOutOfRangeException("Can't find GearElement " + element.ToString());
			}
		}

		/// <summary>
		/// Gets the gear background element color.
		/// </summary>
		/// <returns>The gear background element color.</returns>
		/// <param name="element">The GearElement we want to the the color.</param>
		public static Color GetGearBackgroundElementColor(GearElement element)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			switch (element)
			{
				case GearElement.Neutral:
					return Instance.m_cardColors.BackgroundColor;
				case GearElement.Fire:
					return Instance.m_elementalColors.Fire.BackgroundColor;
				case GearElement.Nature:
					return Instance.m_elementalColors.Nature.BackgroundColor;
				case GearElement.Ice:
					return Instance.m_elementalColors.Ice.BackgroundColor;
				default:
					throw new ArgumentOutOfRangeException("Can't find GearElement " + element.ToString());
			}
		}

		/// <summary>
		/// Applies the gear element color on graphics.
		/// </summary>
		/// <param name="gearElement">The GearElement.</param>
		/// <param name="graphics">The array of Graphics to apply the color on.</param>
		public static void ApplyGearElementColorOnGraphics(GearElement gearElement, params Graphic[] graphics)
		{
			// A null array is ignored, but a null element inside it still throws when its colour
			// is set.
			if (null == graphics)
			{
				return;
			}

			// Graphics take the corner colour, not the background colour.
			Color gearElementColor = GetGearCornerElementColor(gearElement);
			foreach (Graphic graphic in graphics)
			{
				graphic.color = gearElementColor;
			}
		}

		/// <summary>
		/// Gets the card colors.
		/// </summary>
		/// <returns>The card colors.</returns>
		/// <param name="element">The MaterialElement to get the color.</param>
		public static CardColors GetCardColors(MaterialElement element)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			// Universal shares the Neutral colours, so both render the same.
			switch (element)
			{
				case MaterialElement.Universal:
				case MaterialElement.Neutral:
					return Instance.m_elementalColors.Neutral;
				case MaterialElement.Fire:
					return Instance.m_elementalColors.Fire;
				case MaterialElement.Nature:
					return Instance.m_elementalColors.Nature;
				case MaterialElement.Ice:
					return Instance.m_elementalColors.Ice;
				default:
					throw new ArgumentOutOfRangeException("Can't find MaterialElement " + element.ToString());
			}
		}

		/// <summary>
		/// Gets the back card color.
		/// </summary>
		/// <returns>The back card color.</returns>
		/// <param name="rarity">The DropRarity to get the color.</param>
		public static BackCardColor GetBackCardColor(DropRarity rarity)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			switch (rarity)
			{
				case DropRarity.Common:
					return Instance.m_backCardColors.Common;
				case DropRarity.Uncommon:
					return Instance.m_backCardColors.Uncommon;
				case DropRarity.Rare:
					return Instance.m_backCardColors.Rare;
				default:
					throw new ArgumentOutOfRangeException("Can't find DropRarity " + rarity.ToString());
			}
		}

		/// <summary>
		/// Gets the material thumbnail.
		/// </summary>
		/// <returns>The material thumbnail.</returns>
		/// <param name="type">The MaterialType to get the thumbnail from.</param>
		/// <param name="element">The MaterialElement to get the thumbnail from.</param>
		public static Sprite GetMaterialThumbnail(MaterialType type, MaterialElement element)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			// Stays null when no entry matches, so callers must handle a missing sprite.
			Sprite thumbnail = null;

			for (int i = 0; i < Instance.m_materialThumbnails.Count; i++)
			{
				MightyCardData.MaterialThumbnail materialThumbnail = Instance.m_materialThumbnails[i];
				if (materialThumbnail.Type == type && materialThumbnail.Element == element)
				{
					thumbnail = materialThumbnail.Sprite;
					break;
				}
			}

			return thumbnail;
		}

		/// <summary>
		/// Gets the gear element sprite.
		/// </summary>
		/// <returns>The element sprite to get.</returns>
		/// <param name="gearElement">The gear element.</param>
		public static Sprite GetGearElementSprite(GearElement gearElement)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			// Neutral returns null on purpose, meaning no element icon; callers should hide the
			// image rather than assign it.
			switch (gearElement)
			{
				case GearElement.Neutral:
					return null;
				case GearElement.Fire:
					return Instance.m_elementSprites.Fire;
				case GearElement.Nature:
					return Instance.m_elementSprites.Nature;
				case GearElement.Ice:
					return Instance.m_elementSprites.Ice;
				default:
					throw new ArgumentOutOfRangeException("Unknown GearElement \"" + gearElement + "\".");
			}
		}

		/// <summary>
		/// Gets the material element sprite.
		/// </summary>
		/// <returns>The element sprite to get.</returns>
		/// <param name="materialElement">Material element.</param>
		public static Sprite GetMaterialElementSprite(MaterialElement materialElement)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			// Universal and Neutral materials have no element icon and return null.
			switch (materialElement)
			{
				case MaterialElement.Universal:
				case MaterialElement.Neutral:
					return null;
				case MaterialElement.Fire:
					return Instance.m_elementSprites.Fire;
				case MaterialElement.Nature:
					return Instance.m_elementSprites.Nature;
				case MaterialElement.Ice:
					return Instance.m_elementSprites.Ice;
				default:
					throw new ArgumentOutOfRangeException("Unknown MaterialElement \"" + materialElement + "\".");
			}
		}

		/// <summary>
		/// Gets the thumbnail sprite for the specified currency type.
		/// </summary>
		/// <returns>The thumbnail sprite.</returns>
		/// <param name="currencyType">The currency type to get.</param>
		public static Sprite GetThumbnailSprite(MightyCurrencyType currencyType)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			// Soft, Hard and the ticket or key currencies only; Shard and Experience throw.
			switch (currencyType)
			{
				case MightyCurrencyType.Soft:
					return Instance.m_softCurrencySprite;
				case MightyCurrencyType.Hard:
					return Instance.m_hardCurrencySprite;
				case MightyCurrencyType.HardGachaKey:
					return Instance.m_hardGachaKeySprite;
				case MightyCurrencyType.EventGachaKey:
					return Instance.m_eventGachaKeySprite;
				case MightyCurrencyType.GuildGachaKey:
					return Instance.m_guildGachaKeySprite;
				case MightyCurrencyType.RaidTicket:
					return Instance.m_raidTicketSprite;
				default:
					throw new ArgumentOutOfRangeException("Invalid currency " + currencyType.ToString());
			}
		}

		/// <summary>
		/// Gets the generic thumbnail from GearType.
		/// </summary>
		/// <returns>The generic thumbnail.</returns>
		/// <param name="gearType">The GearType to get the thumbnail from.</param>
		public static GenericThumbnail GetGenericThumbnail(GearType gearType)
		{
			if (!IsCreated())
			{
				throw new Exception("MightyCardData is not created!");
			}

			switch (gearType)
			{
				// Armors
				case GearType.Helmet:
					return Instance.m_genericThumbnails.Helmet;
				case GearType.Shoulder:
					return Instance.m_genericThumbnails.Shoulder;
				case GearType.Chest:
					return Instance.m_genericThumbnails.Chest;
				case GearType.Gauntlets:
					return Instance.m_genericThumbnails.Gauntlets;
				case GearType.Pants:
					return Instance.m_genericThumbnails.Pants;
				case GearType.Boots:
					return Instance.m_genericThumbnails.Boots;
				case GearType.Shield:
					return Instance.m_genericThumbnails.Shield;

				// Weapons
				case GearType.OneHandSword:
					return Instance.m_genericThumbnails.OneHandSword;
				case GearType.OneHandHammer:
					return Instance.m_genericThumbnails.OneHandHammer;
				case GearType.OneHandAxe:
					return Instance.m_genericThumbnails.OneHandAxe;
				case GearType.OneHandSpear:
					return Instance.m_genericThumbnails.OneHandSpear;
				case GearType.OneHandStaff:
					return Instance.m_genericThumbnails.OneHandStaff;
				case GearType.OneHandWand:
					return Instance.m_genericThumbnails.OneHandWand;
				case GearType.TwoHandsHammer:
					return Instance.m_genericThumbnails.TwoHandsHammer;

				default:
					// The message names MaterialElement even though the value is a GearType.
					throw new ArgumentOutOfRangeException("Unknown MaterialElement \"" + gearType + "\".");
			}
		}
	}
}
