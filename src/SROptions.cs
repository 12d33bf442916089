/*
 * Exposes one shared options object whose public methods and properties, tagged with a Category,
 * act as debug buttons and tunable values. Most actions look up an entry in the cheat bundle table
 * and activate it. Properties read and write live game singletons, device parameters and Unity
 * audio settings. Getters guarded by IsCreated return false or 0 when their singleton does not
 * exist yet, and the matching setters then do nothing. Nested attributes carry range, step, sort
 * order and display name metadata.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WelroLor;
using WelroLor.Cheats;
using Rendavio;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Handler shape for PropertyChanged: the options instance that raised it and the name of the
/// property concerned.
/// </summary>
public delegate void SROptionsPropertyChanged(SROptions sender, string propertyName);

public class SROptions
{
	/// <summary>
	/// Created once when the type initializes; Current returns this same instance, so every caller
	/// shares one set of options.
	/// </summary>
	static readonly SROptions _current = new SROptions();
	public static SROptions Current
	{
		get { return _current; }
	}

	public event SROptionsPropertyChanged PropertyChanged;

	/// <summary>
	/// Invokes PropertyChanged with this instance, and the null check makes it a no-op when nothing
	/// is subscribed. The setters in this class do not call it, so code that changes a value and
	/// wants listeners told must call it itself.
	/// </summary>
	public void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null) PropertyChanged(this, propertyName);
	}

	/// <summary>
	/// Metadata holding a lower and an upper bound for a numeric property; the constructor takes
	/// min first, then max, although the fields are declared in the opposite order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NumberRangeAttribute : Attribute
	{
		public readonly double Max;
		public readonly double Min;

		public NumberRangeAttribute(double min, double max)
		{
			this.Min = min;
			this.Max = max;
		}
	}

	/// <summary>
	/// Metadata holding the step size for a numeric property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IncrementAttribute : Attribute
	{
		public readonly double Increment;

		public IncrementAttribute(double increment)
		{
			this.Increment = increment;
		}
	}

	/// <summary>
	/// Ordering priority that can be placed on either a property or a method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class SortAttribute : Attribute
	{
		public readonly int SortPriority;

		public SortAttribute(int priority)
		{
			this.SortPriority = priority;
		}
	}

	/// <summary>
	/// Label for a property or method. It shares its name with
	/// System.ComponentModel.DisplayNameAttribute, which is also imported; inside SROptions, an
	/// unqualified DisplayName resolves to this nested type because enclosing-class members are
	/// found before using imports.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class DisplayNameAttribute : Attribute
	{
		public readonly string Name;

		public DisplayNameAttribute(string name)
		{
			this.Name = name;
		}
	}

	/// <summary>
	/// Members 0 to 2 mirror the integer VBlankCount on device params; VBlankCount casts between
	/// the two, so a stored value outside 0 to 2 becomes an unnamed enum value rather than failing.
	/// </summary>
	public enum VBlankCountSpace
	{
		_0 = 0,
		_1 = 1,
		_2 = 2,
	}

	// Testing Tools --

    [Category("Menu")]
    public void UnlockAllLevels()
    {
        UseCheatCode(MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty);
    }

    [Category("Energy")]
    public bool IsEnergyCheckDisabled
    {
        // Read live from MightyCheats on each access; there is no setter, so within this class the
        // flag changes through ToggleEnergyCheck.
        get { return MightyCheats.SR_IsEnergyCheckDisabled(); }
    }

    [Category("Energy")]
    public void ToggleEnergyCheck()
    {
        MightyCheats.SR_ToggleEnergyCheck();
    }

    [Category("Stash")]
    public void AddAllStuffVisualsToStash()
    {
        UseCheatCode(MightyCheatCode.AddAllStuffVisualsToStash);
    }

    [Category("Stash")]
    public void AddLargeQuantityOfSoftCurrency()
    {
        UseCheatCode(MightyCheatCode.AddLargeQuantityOfSoftCurrency);
    }

    [Category("Stash")]
    public void AddLargeQuantityOfHardCurrency()
    {
        UseCheatCode(MightyCheatCode.AddLargeQuantityOfHardCurrency);
    }

    [Category("Stash")]
    public void AddLargeRangeOfMaterials()
    {
        UseCheatCode(MightyCheatCode.AddLargeRangeOfMaterials);
    }

    [Category("Affixes")]
    public void AddAffixesStuffToStash()
    {
        UseCheatCode(MightyCheatCode.AddAffixesStuffToStash);
    }

    [Category("Game")]
    public void PlayerOneShotAttack()
    {
        UseCheatCode(MightyCheatCode.PlayerOneShotAttack);
    }

    [Category("Game")]
    public void CompleteFloor()
    {
        UseCheatCode(MightyCheatCode.CompleteFloor);
    }

    [Category("Game")]
    public void CompleteStage()
    {
        UseCheatCode(MightyCheatCode.CompleteStage);
    }

    [Category("Game")]
    public void PlayerInvincible()
    {
        UseCheatCode(MightyCheatCode.PlayerInvincible);
    }

    [Category("Game")]
    public void EnemiesInvincible()
    {
        UseCheatCode(MightyCheatCode.EnemiesInvincible);
    }

    [Category("Game")]
    public void KillFloorEnemies()
    {
        UseCheatCode(MightyCheatCode.KillFloorEnemies);
    }

    [Category("Misc")]
    public bool IsTutorialCompleted
    {
        get
        {
            // Short-circuits to false when the tutorial manager singleton has not been created, so
            // Instance is not touched before it exists.
            return SingletonMonoBehaviour<MightyTutorialManager>.IsCreated() &&
                   SingletonMonoBehaviour<MightyTutorialManager>.Instance.IsPrimaryTutorialCompleted();
        }
    }

    [Category("Gacha")]
    public void ResetFreeChest()
    {
        UseCheatCode(MightyCheatCode.ResetFreeChest);
    }

    /// <summary>
    /// Indexes CheatCodeBundleList by the enum's integer value, so the list's order must line up
    /// with MightyCheatCode numbering. A bundle whose IsValid returns false is skipped without any
    /// message.
    /// </summary>
    void UseCheatCode(MightyCheatCode code)
    {
        MightyCheats.CheatCodeBundle cheatCodeBundle = MightyCheats.CheatCodeBundleList[(int)code];

        if (cheatCodeBundle.IsValid() == true)
        {
            cheatCodeBundle.Activate();
        }
    }

    [Category("Resources")]
    public void DumpResourcesToCSV()
    {
        // Dumps go into a Logs folder under the platform's temporary cache path, which is created
        // on first use.
        string logs_path = Application.temporaryCachePath + "/Logs";

        if (Directory.Exists(logs_path) == false)
        {
            Directory.CreateDirectory(logs_path);
        }

        // Builds a prefix of the form UnityResources_YYYYMMDD_HHMMSS_ from local time with zero
        // padding, so dumps sort by name in time order. Two dumps within the same second share a
        // prefix, and the later one overwrites the earlier files.
        DateTime dateTime = DateTime.Now;
        string prefix = logs_path + "/UnityResources_" +
            dateTime.Year.ToString() +
            dateTime.Month.ToString("00") +
            dateTime.Day.ToString("00") + "_" +
            dateTime.Hour.ToString("00") +
            dateTime.Minute.ToString("00") +
            dateTime.Second.ToString("00") + "_";
        // Writes one CSV per resource type, all sharing the timestamp prefix.
        DumpResourceType(prefix, typeof(Texture));
        DumpResourceType(prefix, typeof(Mesh));
        DumpResourceType(prefix, typeof(AudioClip));
        DumpResourceType(prefix, typeof(AnimationClip));
        DumpResourceType(prefix, typeof(ParticleSystem));
    }

    /// <summary>
    /// Collects every loaded object of the given type through FindObjectsOfTypeAll, which includes
    /// assets not placed in a scene. It pairs each object's name with
    /// Profiler.GetRuntimeMemorySize, sorts the pairs largest first, and writes one row per object.
    /// </summary>
    void DumpResourceType(string prefix, System.Type resourceType)
    {
        // Pluralizes by appending s, so the files end in Textures.csv, Meshs.csv, AudioClips.csv
        // and so on.
        string path = prefix + resourceType.Name + "s" + ".csv";
        UnityEngine.Object[] allResources = Resources.FindObjectsOfTypeAll(resourceType);

        // Sort resources by memory size (using Comparison<T>).
        Comparison<KeyValuePair<string, int>> comparison = (l, r) =>
        {
            // Subtracting left from right sorts in descending order: sizes 100 and 300 give 300 -
            // 100 = 200 > 0, so the 300 entry comes first. Both sizes are non-negative ints, so
            // the difference cannot overflow.
            return (r.Value - l.Value);
        };

        // Presized to the resource count because exactly one entry is added per object.
        List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>(allResources.Length);

        for (int index = 0; index < allResources.Length; ++index)
        {
            entries.Add(new KeyValuePair<string, int>(allResources[index].name, Profiler.GetRuntimeMemorySize(allResources[index])));
        }

        entries.Sort(comparison);

        // File.CreateText overwrites any existing file at the path, and the using block closes the
        // writer even if a write throws.
        using (StreamWriter writer = File.CreateText(path))
        {
            foreach (KeyValuePair<string, int> entry in entries)
            {
                // Semicolon-separated with a trailing separator; for example, a texture named Foo
                // of 4096 bytes produces the row Foo;4096;
                string line = entry.Key + ";" + entry.Value + ";";
                writer.WriteLine(line);
            }
        }
    }

    [Category("Resources")]
    public void UnloadUnusedAssets()
    {
        // Starts Unity's asynchronous unload of unreferenced assets and ignores the returned
        // operation, so this method returns before the memory is actually freed.
        Resources.UnloadUnusedAssets();
    }

    [Category("Render")]
    public bool Compositing
    {
        get
        {
            // FindObjectOfType searches the loaded scenes on every get and every set. When no
            // GameCompositing is found, the getter reports false and the setter does nothing.
            WelroLor.GameCompositing gameCompositing = UnityEngine.Object.FindObjectOfType<WelroLor.GameCompositing>();

            return (gameCompositing != null) ? gameCompositing.enabled : false;
        }
        set
        {
            WelroLor.GameCompositing gameCompositing = UnityEngine.Object.FindObjectOfType<WelroLor.GameCompositing>();

            if (gameCompositing != null)
            {
                gameCompositing.enabled = value;
            }
        }
    }

	// Menu Touch Zone --

    [Category("MenuTouchZone")]
    public float TouchZoneMinVelocity
    {
        // Like the other touch-zone properties, this reads MenuTouchZone only once the menu system
        // singleton exists and otherwise returns 0. Values set before then are discarded.
        get
        {
            const float minVelocity = 0.0f;

            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MinVelocity;
            }

            return minVelocity;
        }
        set
        {
            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MinVelocity = value;
            }
        }
    }

    [Category("MenuTouchZone")]
    public float TouchZoneMaxVelocity
    {
        get
        {
            const float maxVelocity = 0.0f;

            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MaxVelocity;
            }

            return maxVelocity;
        }
        set
        {
            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MaxVelocity = value;
            }
        }
    }

    [Category("MenuTouchZone")]
    public float TouchZoneDamping
    {
        get
        {
            const float scrollDamping = 0.0f;

            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.ScrollDamping;
            }

            return scrollDamping;
        }
        set
        {
            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.ScrollDamping = value;
            }
        }
    }

    [Category("MenuTouchZone")]
    public float DragSpeed
    {
        get
        {
            const float dragSpeed = 0.0f;

            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                return SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.DragSpeed;
            }

            return dragSpeed;
        }
        set
        {
            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.DragSpeed = value;
            }
        }
    }

	// Misc --

    [Category("Menu")]
    public void ResetSave()
    {
        // Quits immediately after resetting, so the next launch starts from the cleared save.
        // Application.Quit is ignored in the editor, so there play continues with the reset data.
        SingletonMonoBehaviour<WelroLor.MightyGlobalData>.Instance.ResetSave();
        Application.Quit();
    }

    [Category("Menu")]
    public void StartTutorial()
    {
        // Order matters here. The save is reset first, and then the fresh profile's tutorial flag
        // is set and saved. Only after that does the app quit, so the next launch has tutorials
        // enabled.
        SingletonMonoBehaviour<WelroLor.MightyGlobalData>.Instance.ResetSave();
        WelroLor.MightyPlayerProfile profile = SingletonMonoBehaviour<WelroLor.MightyGlobalData>.Instance.PlayerProfile;
        profile.TutorialProgression.m_areTutorialsAllowed = true;
        SingletonMonoBehaviour<SaveManager>.Instance.Save(profile, true);
        Singleton<ControlManager>.Instance.Initialize();
        Application.Quit();
    }

    [Category("Menu")]
    public void SkipTutorialsAndQuitApp()
    {
        // Unlike StartTutorial, this keeps the current save and only clears the tutorial flag
        // before saving and quitting.
        WelroLor.MightyPlayerProfile profile = SingletonMonoBehaviour<WelroLor.MightyGlobalData>.Instance.PlayerProfile;
        profile.TutorialProgression.m_areTutorialsAllowed = false;
        SingletonMonoBehaviour<SaveManager>.Instance.Save(profile, true);
        Application.Quit();
    }

    // Device profile --
    [Category("Device Params")]
    public VBlankCountSpace VBlankCount
    {
        get
        {
            return (VBlankCountSpace)SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.VBlankCount;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.VBlankCount = (int)value;
        }
    }

    [Category("Device Params")]
    public WelroLor.DisplayResolution PreferredResolution
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.PreferredResolution;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.PreferredResolution = value;
        }
    }

    [Category("Device Params")]
    public bool ChromaticAberration
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.ChromaticAberration;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.ChromaticAberration = value;
        }
    }

    [Category("Device Params")]
    public WelroLor.MSAALevel MSAA
    {
        get
        {
            // MightyDeviceParams stores MSAA as an int and this property casts it to and from
            // MSAALevel, so the enum's numeric values must match what the device params expect.
            return (WelroLor.MSAALevel)SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.MSAA;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.MSAA = (int)value;
        }
    }

    [Category("Device Params")]
    public bool FullPrecisionRT
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.FullPrecisionRT;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.FullPrecisionRT = value;
        }
    }

    [Category("Device Params")]
    public bool Weather
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.Weather;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.Weather = value;
        }
    }

    [Category("Device Params")]
    public bool PointLight
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.PointLight;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.PointLight = value;
        }
    }

    [Category("Device Params")]
    public bool HeightFog
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.HeightFog;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.HeightFog = value;
        }
    }

    [Category("Device Params")]
    public bool FBM
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.FBM;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.FBM = value;
        }
    }

    [Category("Device Params")]
    public bool DistanceFog
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.DistanceFog;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.DistanceFog = value;
        }
    }

    [Category("Device Params")]
    public bool CharacterPlanarShadows
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.CharacterPlanarShadows;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.CharacterPlanarShadows = value;
        }
    }

    [Category("Device Params")]
    public bool Clouds
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.Clouds;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.Clouds = value;
        }
    }

    [Category("Device Params")]
    public int VfxLodLevel
    {
        get
        {
            return SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.VfxLodLevel;
        }
        set
        {
            SingletonMonoBehaviour<WelroLor.MightyDeviceParams>.Instance.VfxLodLevel = value;
        }
    }

    [Category("Device Params")]
    public int MaxRealVoices
    {
        get
        {
            // The getter reads the current audio configuration. The setter copies that
            // configuration, changes one field and passes it to AudioSettings.Reset, which
            // reinitializes Unity's audio output with the new voice count.
            return AudioSettings.GetConfiguration().numRealVoices;
        }
        set
        {
            var config = AudioSettings.GetConfiguration();
            config.numRealVoices = value;
            AudioSettings.Reset(config);
        }
    }

    [Category("Device Params")]
    public int MaxVirtualVoices
    {
        get
        {
            return AudioSettings.GetConfiguration().numVirtualVoices;
        }
        set
        {
            var config = AudioSettings.GetConfiguration();
            config.numVirtualVoices = value;
            AudioSettings.Reset(config);
        }
    }

    [Category("Sounds")]
    public void PrintSoundMixerVolumes()
    {
        // This is the AudioSettings under WelroLor.SettingsManager, not the
        // UnityEngine.AudioSettings used by the voice properties above, which is why the name is
        // fully qualified.
        WelroLor.SettingsManager.AudioSettings.PrintMixerVolumes();
    }
}
