/*
 * Keeps a copy of the equipped gear and skills: the array constructor clones the given gear array
 * and starts with no skills, while UpdateGamePlayerInfo refills both from a player profile's stash
 * and skills.
 */
namespace WelroLor
{
    /// <summary>
    /// Saves the last game played from the game scene 
    /// </summary>
    public class WelroLorPlayerInfo
    {
        public Gear[] EquippedStuff;

        public SkillData[] EquippedSkills;

        public WelroLorPlayerInfo()
        {
        }

        public WelroLorPlayerInfo(Gear[] equippedStuff)
        {
            EquippedStuff = (Gear[])equippedStuff.Clone();
            EquippedSkills = new SkillData[0];
        }

        public void UpdateGamePlayerInfo(MightyPlayerProfile playerProfile)
        {
            playerProfile.Stash.CloneEquippedStuff(out EquippedStuff);
            EquippedSkills = (SkillData[])playerProfile.EquippedSkills.Clone();
        }
    }
}
