/*
 * Savable holding music, sound effect and notification switches in MightySettings.sav and applying
 * the audio ones to the shared AudioMixer. Whichever setup path SaveManager takes, loading a file
 * or first-time defaults, ends in Initialize, which captures the mixer's current levels as the on
 * volumes and applies the switches. Each setter acts only on a real change: it marks the object
 * dirty, saves it, and for audio re-applies the mixer state.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

using Rendavio;
using Random = UnityEngine.Random;

namespace WelroLor
{
    [SavableFileName("MightySettings.sav")]
    public class SettingsManager : Savable
    {
        /// <summary>
        /// Set by the constructor, so it points at the last instance built; null before any.
        /// </summary>
        private static SettingsManager m_settingsInstance = null;
        public static SettingsManager Instance
        {
            get
            {
                return m_settingsInstance;
            }
        }

        /// <summary>
        /// Null until SetupFromSavableObject or SetupFirstTime runs, so the switch properties need
        /// one of them first.
        /// </summary>
        private SettingsSavable m_savable;
        private AudioSettings m_audioSettings;

        public SettingsManager()
        {
            m_settingsInstance = this;
        }

        #region Savable
        public override SavableData GetSavableObject()
        {
            return m_savable;
        }

        public override void SetupFromSavableObject(SavableData source)
        {
            m_savable = source as SettingsSavable;
            Initialize();
        }

        /// <summary>
        /// Runs only when no settings file exists; the fresh payload then drives the mixer.
        /// </summary>
        public override void SetupFirstTime()
        {
            base.SetupFirstTime();
            m_savable = new SettingsSavable();
            Initialize();
        }
        #endregion
        /// <summary>
        /// Each call builds fresh AudioSettings, rereading the mixer's current levels.
        /// </summary>
        void Initialize()
        {
            m_audioSettings = new AudioSettings();
            m_audioSettings.Initialize();
            ApplyAudioSettings();
        }

        public void ApplyAudioSettings()
        {
            m_audioSettings.SetMusic(MusicEnabled);
            m_audioSettings.SetSFX(SFXEnabled);

            // Master stays up while either channel is on: music off and SFX on keeps the cached
            // master level, both off drops it to the off level.
            bool isOn = MusicEnabled || SFXEnabled;
            m_audioSettings.SetMaster(isOn);
        }

        public bool MusicEnabled
        {
            get
            {
                return m_savable.IsMusicEnabled;
            }
            set
            {
                // Setting the current value does nothing, so no save or mixer change happens.
                if (value != m_savable.IsMusicEnabled)
                {
                    m_savable.IsMusicEnabled = value;
                    IsDirty = true;
                    // The dirty flag set just before makes this non-forced save write the file.
                    SaveManager.Instance.Save(this);

                    // The file is written before the mixer is updated.
                    ApplyAudioSettings();
                }
            }
        }

        public bool SFXEnabled
        {
            get
            {
                return m_savable.IsSoundEnabled;
            }

            set
            {
                if (value != m_savable.IsSoundEnabled)
                {
                    m_savable.IsSoundEnabled = value;
                    IsDirty = true;
                    SaveManager.Instance.Save(this);

                    ApplyAudioSettings();
                }
            }
        }

        public bool NotificationEnabled
        {
            get
            {
                return m_savable.IsNotificationEnabled;
            }

            set
            {
                if (value != m_savable.IsNotificationEnabled)
                {
                    m_savable.IsNotificationEnabled = value;
                    IsDirty = true;
                    // Notifications only touch the saved flag; no audio is changed.
                    SaveManager.Instance.Save(this);
                }
            }
        }

        #region GameSettings Savable Class
        /// <summary>
        /// Private payload; all switches default to on, so a first run starts with everything
        /// enabled.
        /// </summary>
        [Serializable]
        private class SettingsSavable : SavableData
        {
            public bool IsMusicEnabled = true;
            public bool IsSoundEnabled = true;
            public bool IsNotificationEnabled = true;
        }
        #endregion
        /// <summary>
        /// Caches the mixer's exposed volume parameters so switching off and back on restores the
        /// levels seen at Initialize.
        /// </summary>
        public class AudioSettings
        {
            #region Parameters Names
            private const string c_VolumeMaster     = "Volume_Master";
            private const string c_VolumeMusic      = "Volume_Music";
            private const string c_VolumeUI         = "Volume_UI";
            private const string c_VolumeHero       = "Volume_Hero";
            private const string c_VolumeAmbiant    = "Volume_Ambiant";
            private const string c_VolumeLoot       = "Volume_Loot";
            private const string c_VolumeImpacts    = "Volume_Impacts";
            private const string c_VolumeBusREV    = "Volume_REV";

            /// <summary>
            /// Level written for any switched-off parameter.
            /// </summary>
            private const float c_volumeOff = -80f;
            #endregion
            #region Cache Values
            /// <summary>
            /// Cached on levels; they stay 0 until Initialize, so it has to run before any Set
            /// call.
            /// </summary>
            private float m_volumeMaster;
            private float m_volumeMusic;
            private float m_volumeUI;
            private float m_volumeHero;
            private float m_volumeAmbiant;
            private float m_volumeLoot;
            private float m_volumeImpacts;
            private float m_volumeBusREV;
            #endregion
            /// <summary>
            /// Reads whatever the mixer holds at call time, which becomes the restore level.
            /// </summary>
            public void Initialize()
            {
                AudioMixer mixer = MainProcess.Instance.SharedAudio.AudioMixer;
                mixer.GetFloat(c_VolumeMaster, out m_volumeMaster);
                mixer.GetFloat(c_VolumeMusic, out m_volumeMusic);
                mixer.GetFloat(c_VolumeUI, out m_volumeUI);
                mixer.GetFloat(c_VolumeHero, out m_volumeHero);
                mixer.GetFloat(c_VolumeAmbiant, out m_volumeAmbiant);
                mixer.GetFloat(c_VolumeLoot, out m_volumeLoot);
                mixer.GetFloat(c_VolumeImpacts, out m_volumeImpacts);
                mixer.GetFloat(c_VolumeBusREV, out m_volumeBusREV);
            }

            /// <summary>
            /// On restores the cached music level, off writes c_volumeOff.
            /// </summary>
            public void SetMusic(bool value)
            {
                AudioMixer mixer = MainProcess.Instance.SharedAudio.AudioMixer;
                mixer.ClearFloat(c_VolumeMusic);

                mixer.SetFloat(c_VolumeMusic, value ? m_volumeMusic : AudioSettings.c_volumeOff);
            }

            /// <summary>
            /// One switch drives all six effect parameters together.
            /// </summary>
            public void SetSFX(bool value)
            {
                AudioMixer mixer = MainProcess.Instance.SharedAudio.AudioMixer;

                mixer.ClearFloat(c_VolumeUI);
                mixer.ClearFloat(c_VolumeHero);
                mixer.ClearFloat(c_VolumeAmbiant);
                mixer.ClearFloat(c_VolumeLoot);
                mixer.ClearFloat(c_VolumeImpacts);
                mixer.ClearFloat(c_VolumeBusREV);

                mixer.SetFloat(c_VolumeUI, value ? m_volumeUI : AudioSettings.c_volumeOff);
                mixer.SetFloat(c_VolumeHero, value ? m_volumeHero : AudioSettings.c_volumeOff);
                mixer.SetFloat(c_VolumeAmbiant, value ? m_volumeAmbiant : AudioSettings.c_volumeOff);
                mixer.SetFloat(c_VolumeLoot, value ? m_volumeLoot : AudioSettings.c_volumeOff);
                mixer.SetFloat(c_VolumeImpacts, value ? m_volumeImpacts : AudioSettings.c_volumeOff);
                mixer.SetFloat(c_VolumeBusREV, value ? m_volumeBusREV : AudioSettings.c_volumeOff);

            }

            /// <summary>
            /// Unlike the others, master is not cleared before being set.
            /// </summary>
            public void SetMaster(bool value)
            {
                AudioMixer mixer = MainProcess.Instance.SharedAudio.AudioMixer;
                mixer.SetFloat(c_VolumeMaster, value ? m_volumeMaster : AudioSettings.c_volumeOff);
            }

            public static void PrintMixerVolumes()
            {
                AudioMixer mixer = MainProcess.Instance.SharedAudio.AudioMixer;

                float vol = 0;
                string volName;

                volName = c_VolumeMaster;
                mixer.GetFloat(volName, out vol);

                volName = c_VolumeMusic;
                mixer.GetFloat(volName, out vol);

                volName = c_VolumeUI;
                mixer.GetFloat(volName, out vol);
    
                volName = c_VolumeHero;
                mixer.GetFloat(volName, out vol);

                volName = c_VolumeAmbiant;
                mixer.GetFloat(volName, out vol);

                volName = c_VolumeLoot;
                mixer.GetFloat(volName, out vol);

                volName = c_VolumeImpacts;
                mixer.GetFloat(volName, out vol);

                volName = c_VolumeBusREV;
                mixer.GetFloat(volName, out vol);
            }
        }
    }
}
