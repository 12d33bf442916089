/*
 * Persists the event save data in its own file through the shared SaveManager. Load reads only
 * when a file exists, so a first run keeps the empty data built by the constructor.
 * SetupFromSavableObject swaps in the loaded object, replacing the reference that
 * TimeLimitedEventSaveData hands out.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [SavableFileName("TimeLimitedEvent.sav", true)]
    public sealed class TimeLimitedEventSave : Savable
    {
        [SerializeField]
        private TimeLimitedEventSaveData    m_timeLimitedEventSaveData;

        public TimeLimitedEventSave()
        {
            m_timeLimitedEventSaveData = new TimeLimitedEventSaveData();
        }

        public TimeLimitedEventSaveData TimeLimitedEventSaveData { get { return m_timeLimitedEventSaveData; } }

        public override SavableData GetSavableObject()
        {
            return m_timeLimitedEventSaveData;
        }

        public override void SetupFromSavableObject(SavableData source)
        {
            m_timeLimitedEventSaveData = (TimeLimitedEventSaveData)source;
        }

        public void Load()
        {
            SaveManager saveManager = SaveManager.Instance;

            if (saveManager.IsSaveExisting<TimeLimitedEventSave>())
            {
                saveManager.loadSavable(this);
            }
        }

        public void Save()
        {
            SaveManager.Instance.Save(this, true);
        }
    }
}
