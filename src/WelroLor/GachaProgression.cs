/*
 * Persists the last opening time of each gacha type as DateTime binary values in a four-slot array
 * indexed by the GachaType value. It also registers a save converter that clears the free gacha's
 * cooldown when a save is upgraded to that version.
 */
using System;
using Rendavio;

namespace WelroLor
{
    [Serializable]
    public class GachaProgression : ISaveConverter
    {
        private long[] SavedData = new long[4];

        // Methods, Public
        public DateTime GetLastOpeningTime(GachaType type)
        {
            return DateTime.FromBinary(this.SavedData[(int)type]);
        }

        public void SaveData(GachaType type, DateTime time)
        {
            this.SavedData[(int)type] = time.ToBinary();
        }

        public void ResetSavedData(GachaType type)
        {
            // Zero decodes to DateTime.MinValue, so any cooldown computed from it has already
            // elapsed.
            this.SavedData[(int)type] = 0L;
        }

        // Methods, Explicit
        void ISaveConverter.RegisterSaveConverters(SaveManager saveManager)
        {
            saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_4_1_RC7_ResetFreeGacha_ifCooldown, new SaveManager.ConvertSaveDelegate(GachaProgression.ConvertSaveTo_0_4_1_RC7_ResetFreeGacha_ifCooldown));
        }

        // Methods, Static
        private static void ConvertSaveTo_0_4_1_RC7_ResetFreeGacha_ifCooldown(SavableData source)
        {
            PlayerProfileData playerProfileData = (PlayerProfileData)source;
            DateTime now = DateTime.Now;
            DateTime lastOpeningTime = playerProfileData.m_gachaProgression.GetLastOpeningTime(GachaType.Free);
            // Example: a free gacha opened three hours before the upgrade has slot 0 zeroed; one
            // opened five hours before is left alone.
            if ((now - lastOpeningTime).TotalHours <= 4.0)
            {
                playerProfileData.m_gachaProgression.SavedData[0] = 0L;
            }
        }
    }
}
