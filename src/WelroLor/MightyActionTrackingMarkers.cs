/*
 * Marks an action with its source kind and whether it is a skill.
 */
namespace WelroLor
{
    public enum MightyActionTrackingSourceType
    {
        BaseEnemy,
        Boss,
        Player,
        Summon,
    }

    public struct MightyActionTrackingMarkers
    {
        public MightyActionTrackingSourceType SourceType;

        public bool IsSkill;
    }
}
