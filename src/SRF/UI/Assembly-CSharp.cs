/*
 * Provides UI helpers and shared game declarations for a Unity project. A retina scaler switches
 * the canvas to a fixed scale factor on high-density screens, and a Text subclass raises an event
 * whenever its layout is marked dirty. A Style holds a sprite and state colours, and a StyleSheet
 * looks styles up by key, falling back to parent sheets. Small components drop focus after
 * selection and drive a scrolling list, and a shop manager wraps a web request. The rest declares
 * an event interface, asset folder constants, and the enums, structs and delegates that describe
 * actions, buffs, drops, gear and game modes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using WelroLor;
using UnityEngine.Networking;
using System.Collections;
using System.Text;

namespace SRF.UI
{
	/// <summary>
	/// Runs once at start; after that, changes to screen density or to these fields are not
	/// applied.
	/// </summary>
	[AddComponentMenu("SRF/UI/Retina Scaler")]
	[RequireComponent(typeof(CanvasScaler))]
	public class SRRetinaScaler : SRMonoBehaviour
	{
		/// <summary>
		/// Only used in the high-density case, where it turns off pixel-perfect rendering on the
		/// Canvas of this same GameObject.
		/// </summary>
		[SerializeField]
		private bool _disablePixelPerfect;

		[SerializeField]
		private float _retinaScale = 2f;

		/// <summary>
		/// Compared with Screen.dpi using a strict greater-than. At the default of 250, a 250 dpi
		/// screen keeps its scaler settings, while a 326 dpi screen gets a scale factor of 2.
		/// </summary>
		[SerializeField]
		private int _thresholdDpi = 250;

		public int ThresholdDpi
		{
			get
			{
				return this._thresholdDpi;
			}
		}

		public float RetinaScale
		{
			get
			{
				return this._retinaScale;
			}
		}

		private void Start()
		{
			float dpi = Screen.dpi;
			// Screen.dpi is 0 when the density is unknown, so the scaler is left as configured
			// rather than treated as low density.
			if (dpi <= 0f)
			{
				return;
			}
			if (dpi > ThresholdDpi)
			{
				CanvasScaler component = base.GetComponent<CanvasScaler>();
				// Scale factor only takes effect in ConstantPixelSize mode; the other modes
				// compute their own factor.
				component.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
				component.scaleFactor = RetinaScale;
				if (this._disablePixelPerfect)
				{
					base.GetComponent<Canvas>().pixelPerfect = false;
				}
			}
		}
	}
}

namespace SRF.UI
{
	/// <summary>
	/// Text that notifies listeners each time its layout is marked dirty.
	/// </summary>
	[AddComponentMenu("SRF/UI/SRText")]
	public class SRText : Text
	{
		public event Action<SRText> LayoutDirty;

		public override void SetLayoutDirty()
		{
			// The base call runs first, so the layout rebuild is registered before any listener
			// reacts.
			base.SetLayoutDirty();
			// The event is null when nothing has subscribed.
			if (this.LayoutDirty != null)
			{
				this.LayoutDirty(this);
			}
		}
	}
}

namespace SRF.UI
{
	/// <summary>
	/// Serialized per-state visuals; every colour defaults to white until set.
	/// </summary>
	[Serializable]
	public class Style
	{
		public Sprite Image;

		public Color ActiveColor = Color.white;

		public Color DisabledColor = Color.white;

		public Color HoverColor = Color.white;

		public Color NormalColor = Color.white;

		/// <summary>
		/// Builds the copy through CopyFrom, so the list of copied fields lives in one place. The
		/// Sprite reference is shared with the source, not duplicated.
		/// </summary>
		public Style Copy()
		{
			Style style = new Style();
			style.CopyFrom(this);
			return style;
		}

		/// <summary>
		/// Overwrites all five fields from the argument; a null argument throws
		/// NullReferenceException.
		/// </summary>
		public void CopyFrom(Style style)
		{
			this.Image = style.Image;
			this.NormalColor = style.NormalColor;
			this.HoverColor = style.HoverColor;
			this.ActiveColor = style.ActiveColor;
			this.DisabledColor = style.DisabledColor;
		}
	}
}

namespace SRF.UI
{
	/// <summary>
	/// Asset that maps string keys to styles through two parallel lists: the key at index i of
	/// _keys names the style at index i of _styles.
	/// </summary>
	[Serializable]
	public class StyleSheet : ScriptableObject
	{
		[SerializeField]
		public StyleSheet Parent;

		[SerializeField]
		private List<string> _keys = new List<string>();

		[SerializeField]
		private List<Style> _styles = new List<Style>();

		/// <summary>
		/// Uses the first matching key, so a duplicate key later in the list is never returned. A
		/// key missing here is looked for in Parent, and the recursive call passes true so the
		/// whole parent chain is searched. It returns null when searchParent is false, when there
		/// is no parent, or when no sheet in the chain has the key.
		/// </summary>
		public Style GetStyle(string key, bool searchParent = true)
		{
			int i = this._keys.IndexOf(key);
			if (i < 0)
			{
				if (searchParent && Parent != null)
				{
					return Parent.GetStyle(key, true);
				}
				return null;
			}
			// This relies on _styles being at least as long as _keys.
			return this._styles[i];
		}
	}
}

namespace SRF.UI
{
	/// <summary>
	/// Lets the object take pointer events but gives up selection one frame after it is selected.
	/// </summary>
	[AddComponentMenu("SRF/UI/Unselectable")]
	public sealed class Unselectable : SRMonoBehaviour, ISelectHandler, IEventSystemHandler
	{
		private bool _suspectedSelected;

		public void OnSelect(BaseEventData eventData)
		{
			// Clearing is deferred to Update rather than done inside the selection callback.
			_suspectedSelected = true;
		}

		private void Update()
		{
			// Clears only if this object is still the current selection, so a newer selection of
			// another object is left alone.
			if (_suspectedSelected && EventSystem.current.currentSelectedGameObject == CachedGameObject)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
			// Reset every frame, so only a selection made since the previous Update is acted on.
			_suspectedSelected = false;
		}
	}
}

namespace BeldeFen
{
    public class UpdateScrollingContent : MonoBehaviour
    {
        public ScrollingContent ScrollingContent;
        public RectTransform RectToRefresh;

        void Start()
        {
            // The layout is rebuilt first, so ResetScrolling sees the final sizes of the rect.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectToRefresh);
            ScrollingContent.ResetScrolling();
        }

        void FixedUpdate()
        {
            // Driven from FixedUpdate, so it advances with the physics timestep rather than the
            // frame rate.
            ScrollingContent.ManualUpdate();
        }
    }
}

namespace galleRex
{
    public class ShopSandboxManager : MonoBehaviour
    {
        private const string c_baseUrl = "https://iap.store.example/store/v2/packs.ph?";

        void Start()
        {
            GetHoustonProducts();
        }

        /// <summary>
        /// Appends "name=value," and returns the same builder so calls can chain. For example, name
        /// "a" and value "1" append "a=1,".
        /// </summary>
        private StringBuilder addParameter(StringBuilder source, string name, string value)
        {
            return source.Append(name).Append("=").Append(value).Append(",");
        }

        /// <summary>
        /// When run as a coroutine, pauses until the web request completes, then checks
        /// request.isError.
        /// </summary>
        IEnumerator GetHoustonProducts()
        {
            UnityWebRequest request = UnityWebRequest.Get("test");
            yield return request.Send();
            if (request.isError)
            {
            }
        }
    }
}
/// <summary>
/// Contract for an event that can be started and that exposes the GameObject it lives on.
/// </summary>
public interface IGameEvent
{
    void StartGameEvent();
    GameObject GetGameObject();
}
namespace Mighty.Tools
{
    /// <summary>
    /// Project-relative asset folders as compile-time constants. Each ends with a slash, so a file
    /// name can be appended directly.
    /// </summary>
    public static class MightyPaths
    {
        public const string AssetDungeonDirPath = "Assets/Resources/Data/DungeonData/Dungeons/";
        public const string AssetFloorDirPath = "Assets/Resources/Data/DungeonData/Floors/";
        public const string AssetRoomDirPath = "Assets/Resources/Data/DungeonData/Rooms/";
        public const string AssetGamePrefabsPath = "Assets/Prefabs/GamePrefabs/";
        public const string AssetSpawnersDirPath = "Assets/Media/Data/DungeonData/Spawners/";
        public const string AssetEnemyPrefabsPath = "Assets/Prefabs/GameplayElements/";
        public const string AssetDestructiblePrefabsPath = "Assets/Prefabs/GameplayElements/Destructible/";
        public const string AssetPresetDirectoryPath = "Assets/Media/Data/DungeonData/Presets/";
        public const string AssetVariationDirectoryPath = "Assets/Media/Data/DungeonData/Presets/Variations/";
        public const string AssetAnimationVfxDirectoryPath = "Assets/Resources/Data/AnimationVfx/";
        public const string AssetPetDataDirectorPath = "Assets/Resources/Data/Pets/";
        public const string AssetMenuVariationDirectoryPath = "Assets/Resources/Data/MenuVariations/";
        public const string AssetReverbPresetDirectoryPath = "Assets/Media/Sounds/ReverbPresets/";
        public const string PresetTextureDirPath = "Assets/Media/Textures/Environment/";
        public const string PresetPrefabsDirPath = "Assets/Media/Prefabs/Environment/";
        public const string PresetAnimatedDirPath = "Assets/Media/Animations/Environment/";
        public const string PresetCuttedPartDirPath = "Assets/Media/Geom/Environment/";
        public const string PresetMusicsDirPath = "Assets/Media/Data/Sounds/Presets/";
        public const string RawGeometryDirPath = "Assets/RawMedia/Geom/Environment/";
        public const string AssetGachaDataPath = "Assets/Resources/Data/GachaData/";
        public const string AssetEmptyShopPackPath = "Assets/Resources/Data/Shop/EmptyShopPacks/";
        public const string AssetCommonShopPackPath = "Assets/Resources/Data/Shop/CommonShopPacks/";
        public const string AssetGachaShopPackPath = "Assets/Resources/Data/Shop/GachaShopPacks/";
        public const string VfxPath = "Assets/Media/VFX/";
        public const string TemporaryPackageExportPath = "Assets/RawMedia/PackagesExports/";
        public const string TemporaryTextureRoomDirPath = "Assets/RawMedia/RoomTextures/";
    }
}
namespace WelroLor
{
    public struct ActionAdditionalData
    {
        public bool IsLastHit;
    }
    /// <summary>
    /// Values are grouped in blocks that start at multiples of ten, and unassigned members count on
    /// from the previous one. For example, OneHandsSlash_Atk_2 is 11, Cast_WarCry is 48 and
    /// NoAnimation is 63.
    /// </summary>
    public enum ActionAnimationAlias
    {
        TwoHandsHammer_Atk_1,
        TwoHandsHammer_Atk_2,
        TwoHandsHammer_Atk_3,
        OneHandsSlash_Atk_1 = 10,
        OneHandsSlash_Atk_2,
        OneHandsSlash_Atk_3,
        OneHandsAxe_Atk_4,
        OneHandsHammer_Atk_4,
        OneHandsSword_Atk_4,
        OneHandThrust_Atk_1 = 20,
        OneHandThrust_Atk_2,
        OneHandThrust_Atk_3,
        OneHandThrust_Atk_4,
        OneHandCast_Atk_1 = 30,
        OneHandCast_Atk_2,
        OneHandWand_Atk_3,
        OneHandStaff_Atk_3,
        Roll = 40,
        Revive,
        Victory_01,
        Despawn,
        Spin,
        Cast_FireBall,
        Cast_Heal,
        Cast_Shield,
        Cast_WarCry,
        PrepareAttack_Precharge = 50,
        PrepareAttack_Loop,
        PrepareAttack_Cancel,
        Charge_Prepare = 60,
        Charge_Movement,
        Charge_Hit,
        NoAnimation
    }
    /// <summary>
    /// Count is the last member and equals the number of real types (3), so it can size arrays
    /// indexed by this enum.
    /// </summary>
    public enum ActionEffectTypes
    {
        Physical,
        Magical,
        Movement,
        Count
    }
    public enum ActionEffects
    {
        None,
        Attack,
        ChainAction,
        Explode,
        Buff,
        Heal,
        Afflict,
        Magical,
        Teleport
    }
    public enum ActionForms
    {
        ZoneEffect,
        Projectile,
        Timer,
        Target,
        BulletPattern
    }
    public struct ActionParams
    {
        public ActionType m_actionType;
        public int m_skillIndex;
        public bool m_alwaysCast;
        public bool m_useSkillIndex;
        public MightyCharacterAction m_customAction;
        public Vector3 m_teleportPosition;
    }
    public enum ActionType
    {
        None,
        Attack,
        Skill,
        Teleport,
        Custom
    }
    /// <summary>
    /// Each value is a distinct power of two, so events can be combined as bits; for example,
    /// OnEnemyHit | OnEnemyKilled is 6. Undefined is 0, meaning no bits set. Without a Flags
    /// attribute, a combined value prints as its number.
    /// </summary>
    public enum AffixActivationEvent
    {
        Undefined = 0,
        OnLoad = 1,
        OnEnemyHit = 2,
        OnEnemyKilled = 4,
        OnPlayerHit = 8,
        OnComboLastHit = 16,
        OnPlayerKilled = 32,
        OnSkillUsed = 64,
        OnPlayerRevived = 128,
        OnCollectedDrop = 256,
    }
    public delegate void AfflictDelegate(AfflictionData afflictionData, AfflictionDataModifiers afflictionDataModifiers, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId);
    public enum AfflictionBone
    {
        Top,
        Center
    }
    public enum AfflictionType
    {
        Stun,
        Immobilize,
        Dot,
        Hook,
        Knockback,
        Silence,
        CooldownModifier,
        Vortex,
        StunningKnockback,
        Count
    }
    public delegate void ApplicationPauseDelegate();
    public delegate void ApplicationQuitDelegate();
    [Serializable]
    public struct BackCardColor
    {
        public Color CornerColor;
        public Color BackgroundColor;
    }
    public delegate void BuffActionWatcher(BuffType buffType, float duration);
    [Serializable]
    public struct BuffColors
    {
        public Color STR;
        public Color DEF;
        public Color CHC;
        public Color CHD;
        public float Power;
    }
    public delegate void BuffDelegate(BuffData buffData);
    public enum BuffDurationType
    {
        Seconds,
        NbAttacks,
        Infinite
    }
    /// <summary>
    /// Undefined is -1, which keeps 0 to 9 for real types. STR through BLOCK share their numeric
    /// values with the same names in GameStats.
    /// </summary>
    public enum BuffType
    {
        Undefined = -1,
        STR = 0,
        CHC = 1,
        CHD = 2,
        HP = 3,
        DEF = 4,
        BLOCK = 5,
        MSPD = 6,
        ASPD = 7,
        Rage = 8,
        ReduceCooldown = 9
    }
    [Serializable]
    public struct CardColors
    {
        public Color BackgroundColor;
        public Color ShadowColor;
        public Color CornerColor;
    }
    public enum CardFormat
    {
        Normal,
        Small
    }
    public enum CardType
    {
        Full,
        Preview,
        Unknown,
        Small
    }
    public enum CharacterConsumableEventType
    {
        StartActionCooldown,
    }
    [Serializable]
    public struct CloudVariationData
    {
        public Mesh CloudMesh;
        public Color AmbientColor;
        public float YPosition;
        public float RevolutionTime;
    }
    public delegate void ComposedVfxTimedFunc(ComposedVfx vfxAtTime);
    public enum ContentType
    {
        String,
        Int,
        Float
    }
    public enum CooldownType
    {
        None,
        Timer,
        HitEnemy
    }
    [Serializable]
    public struct DailyQuestRewardDescriptor
    {
        public int m_playerLevel;
        public ProgressionReward m_reward1;
        public ProgressionReward m_reward2;
    }
    public enum DamageParametersType
    {
        None,
        Stats,
        Fixed
    }
    public delegate void DespawnDelegate();
    /// <summary>
    /// Members carry explicit integers instead of 0, 1, 2, so a cast to int yields those numbers;
    /// for example, (int)DisplayResolution.FHD is 1920.
    /// </summary>
    public enum DisplayResolution
    {
        HVGA = 480,
        WVGA = 800,
        FWVGA = 840,
        WSVGA = 1024,
        WXGA = 1280,
        HD = 1366,
        WXGA_P = 1440,
        HD_P = 1600,
        WSXGA_P = 1680,
        FHD = 1920,
        WQHD = 2560,
    }
    public delegate void DropCoinsDelegate();
    public enum DropRarity
    {
        Common,
        Uncommon,
        Rare
    }
    public enum DropTableConditionalRule
    {
        TutorialFinished,
        TutorialNotFinished,
        PlayerLevel,
        QuestFinished,
        MoneySpent
    }
    public enum DropTableItemType
    {
        Gear,
        Material,
        Currency,
        LootTable,
        Count
    }
    public enum DropTableRefreshRule
    {
        CurrentDraw,
        Daily
    }
    public enum DropType
    {
        Gear,
        Material,
        Coins,
        Shards,
        Experience,
        Hard,
        HardGachaKey,
        EventGachaKey,
        GuildGachaKey,
        RaidTicket,
        Count
    }
    public delegate void EndFadeDelegate();
    /// <summary>
    /// Powers of two, so flags can be combined; for example, Boss | Goblin is 9. No member has the
    /// value 0.
    /// </summary>
    public enum EnemyFlag
    {
        Boss = 1,
        Mob = 2,
        Skeleton = 4,
        Goblin = 8,
        Skaven = 16,
        Beholder = 32,
        Bear = 64,
    }
    public enum EnvironmentAliases
    {
        Null,
        Floor,
        Cliff,
        Wall,
        WallDeep,
        Pillar,
        PillarDeep,
        Bridge,
        BridgeStart,
        BridgeCliff,
        Deep,
        Roof,
        Prop,
        Landmark,
        Destructible,
        Teleport,
        Animated
    }
    public enum EpicBossIntroAnimation
    {
        Default,
        SkeletonBoss,
        Cyclop_Shaker,
        Goblin_Big_Boom,
        Blob_CrossShot,
        Boar_Grumpy,
        Roach_Swarmer,
        Spider,
        Goblin_CaC,
        Goblin_Spawner,
        Goblin_MultiBoom,
        Blob_CircleShot,
        Bear_ArmorMage,
        Necromancer
    }
    public enum ExoticAttachSlot
    {
        None,
        Goblin_CanonHead,
        Count
    }
    /// <summary>
    /// Three byte fields, each 0 to 255. The default struct equality compares every field, so two
    /// keys with the same three values are equal.
    /// </summary>
    public struct FusePointsConversionDictionaryKey
    {
        public byte RankLevelMax;
        public byte RankLevel;
        public byte AffixLevel;
    }
    public enum GachaType
    {
        Free,
        Hard,
        Event,
        Guild,
        Count
    }
    public enum GameModeId
    {
        Guild,
        Rift
    }
    public enum GameModes
    {
        Story,
        Rift,
        Tutorial,
        DailyLimitedCastle
    }
    public delegate void GameSignalFunction();
    public enum GameSignals
    {
        StartBossIntro,
        StopBossIntro,
        PauseGame,
        ResumeGame,
        PrepareGame,
        PrepareEndGame
    }
    /// <summary>
    /// COUNT is 6, the number of stats before it.
    /// </summary>
    public enum GameStats
    {
        STR,
        CHC,
        CHD,
        HP,
        DEF,
        BLOCK,
        COUNT
    }
    public enum GameplayElementType
    {
        Enemy,
        Destructible,
        Chest,
        Mimic,
        Count
    }
    /// <summary>
    /// Count is 4, the number of elements before it.
    /// </summary>
    public enum GearElement
    {
        Neutral,
        Fire,
        Nature,
        Ice,
        Count
    }
    public enum GearPlaystyle
    {
        OneHandSlash,
        OneHandThrust,
        OneHandCast,
        TwoHands
    }
}
