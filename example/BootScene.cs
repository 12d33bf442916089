using System.Reflection;
using Rendavio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelroLor;

namespace Example
{
    /// <summary>
    /// The engine's part of loading build scene 0: its root objects with the project's components,
    /// and the serialized references the scene file would set (private fields set by reflection, as the
    /// engine's deserialisation does). Prefabs the scene points at are placeholders kept inactive, and
    /// assets come from src/Resources. Scene 0 stays loaded under the scenes the game loads beside it;
    /// of those, only the Login scene's root is built here.
    /// </summary>
    public static class BootScene
    {
        /// <summary>Builds scene 0; the components wake as their objects are activated.</summary>
        public static void Build()
        {
            // The build's scenes, in the order the game's scene index names them.
            SceneManager.BuildScenes.Clear();
            foreach (ScenesIndex scene in System.Enum.GetValues(typeof(ScenesIndex)))
                if (scene != ScenesIndex.None) SceneManager.BuildScenes.Add(scene.ToString());
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;

            var assets = new GameObject("(assets)");
            assets.SetActive(false);

            // Global data: tables, fades, event system and the default profile prefab.
            var globalData = Inactive("MightyGlobalData");
            var data = globalData.AddComponent<MightyGlobalData>();
            var fadeCanvas = Child(globalData, "FadeCanvas");
            Set(data, "m_fadeCanvas", fadeCanvas.AddComponent<Canvas>());
            var fadeOverlay = fadeCanvas.AddComponent<FadeOverlay>();
            Set(fadeOverlay, "m_canvasGroup", fadeCanvas.AddComponent<CanvasGroup>());
            Set(data, "m_fadeOverlay", fadeOverlay);
            Set(data, "m_fancyFade", FancyFade(globalData));
            Set(data, "m_eventSystem", Child(globalData, "EventSystem").AddComponent<EventSystem>());
            var profile = Child(assets, "DefaultPlayerProfile");
            Set(profile.AddComponent<DefaultPlayerProfileHolder>(), "DefaultPlayerProfile",
                JsonUtility.FromJson<MightyPlayerProfile>(Resources.Load<TextAsset>("Data/DefaultPlayerProfile").text));
            Set(data, "m_defaultProfileData", profile);
            Set(data, "m_DailyQuestList", Resources.Load<DailyQuestsHolder>("Data/DailyQuestsHolder"));
            SetTables(data);

            // Saves.
            var saves = Inactive("SaveManager");
            saves.AddComponent<SaveManager>();

            // Tutorials.
            var tutorials = Inactive("MightyTutorialManager");
            tutorials.AddComponent<MightyTutorialManager>();

            // The main process with its camera and the shared audio.
            var main = Inactive("MainProcess");
            var process = main.AddComponent<MainProcess>();
            Set(process, "m_mainProcessCamera", Child(main, "MainProcessCamera").AddComponent<Camera>());
            var audioObject = Child(main, "SharedAudio");
            var audio = audioObject.AddComponent<SharedAudio>();
            Set(audio, "m_soundPlayerSingle", SoundPlayerPrefab<SoundPlayerSingle>(assets));
            Set(audio, "m_soundPlayerRandom", SoundPlayerPrefab<SoundPlayerRandom>(assets));
            Set(audio, "m_buttonReleased", Sound("ButtonReleased"));
            Set(audio, "m_buttonBackReleased", Sound("ButtonBackReleased"));
            Set(audio, "m_audioMixer", new UnityEngine.Audio.AudioMixer { name = "Master" });
            Set(process, "m_sharedAudio", audio);

            // The scene is loaded: its objects wake in order.
            globalData.SetActive(true);
            saves.SetActive(true);
            tutorials.SetActive(true);
            main.SetActive(true);
        }

        /// <summary>
        /// Another scene is loaded: the Login scene's root object holds the login process; the other
        /// scenes are not built here.
        /// </summary>
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Debug.Log("Scene loaded: " + scene.name);
            if (scene.buildIndex == (int)ScenesIndex.Login)
            {
                var login = new GameObject("Login");
                SceneManager.MoveGameObjectToScene(login, scene);
                login.AddComponent<MightyLogin>();
            }
        }

        static MightyFancyFadeOverlay FancyFade(GameObject parent)
        {
            var root = Child(parent, "FancyFade");
            var fade = root.AddComponent<MightyFancyFadeOverlay>();
            Set(fade, "m_worldFade", Child(root, "WorldFade"));
            Set(fade, "m_circle", Child(root, "Circle"));
            foreach (string text in new[] { "m_title", "m_subtitle", "m_tips", "m_downloadingLabel", "m_downloadingValue", "m_loadingLabel", "m_loadingValue" })
                Set(fade, text, Child(root, text.Substring(2)).AddComponent<Text>());
            Set(fade, "m_decal", Child(root, "Decal"));
            var background = Child(root, "DecalBackground");
            background.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "DecalBackground" };
            Set(fade, "m_decalBackground", background);
            Set(fade, "m_downloadPopup", Child(root, "DownloadPopup").AddComponent<MightyLoadingDownloadPopup>());
            Set(fade, "m_errorPopup", Child(root, "ErrorPopup").AddComponent<MightyLoadingErrorPopup>());
            foreach (string curve in new[] { "m_circleAnimationCurve", "m_FadeInCurve", "m_fadeOutAlphaCurve", "m_fadeOutScaleCurve" })
                Set(fade, curve, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            return fade;
        }

        static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static GameObject Prefab(GameObject assets, string name, params System.Type[] components)
        {
            var go = Child(assets, name);
            foreach (System.Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>A sound-player prefab: its AudioSource beside the player that plays through it.</summary>
        public static GameObject SoundPlayerPrefab<T>(GameObject assets) where T : SoundPlayer
        {
            var prefab = Prefab(assets, typeof(T).Name, typeof(AudioSource), typeof(T));
            Set(prefab.GetComponent<T>(), "m_AudioSource", prefab.GetComponent<AudioSource>());
            return prefab;
        }

        /// <summary>A sound's data: one placeholder clip (a tenth of a second of silence) played by a single-clip player.</summary>
        public static SoundData Sound(string name)
        {
            var sound = ScriptableObject.CreateInstance<SoundData>();
            sound.name = name;
            sound.m_Sounds = new System.Collections.Generic.List<AudioClip> { AudioClip.Create(name, 4410, 1, 44100, false) };
            sound.m_SoundPlayerData = ScriptableObject.CreateInstance<SoundPlayerSingleData>();
            return sound;
        }

        /// <summary>The CSV tables the scene's global data points at (shipped in Resources).</summary>
        public static void SetTables(MightyGlobalData data)
        {
            Set(data, "m_experiencePerLevelCsv", Csv("ExperiencePerLevel"));
            Set(data, "m_gearVariables", Csv("GearVariables"));
            Set(data, "m_playerWeaponsData", Csv("PlayerWeaponsData"));
            Set(data, "m_gearStats", Csv("GearStats"));
            Set(data, "m_enemyStats", Csv("EnemyStats"));
            Set(data, "m_gearUpgrades", Csv("GearUpgrades"));
            Set(data, "m_gearUpgradeCostsSC", Csv("GearUpgradeCostsSC"));
            Set(data, "m_gearRankUpRecipes", Csv("GearRankUpRecipes"));
            Set(data, "m_gearConversionToFuse", Csv("GearFusePointsConversion"));
            Set(data, "m_gearFuseCosts", Csv("GearFuseCosts"));
            Set(data, "m_gearFuseRequirements", Csv("GearFuseRequirements"));
        }

        static TextAsset Csv(string name)
        {
            return Resources.Load<TextAsset>("Data/CSV/" + name);
        }

        /// <summary>A serialized field the scene sets on the object, declared on its type or a base (the engine's part).</summary>
        public static void Set(object target, string field, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null) { info.SetValue(target, value); return; }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
