/*
 * Tutorial steps in two enums. The Count sentinels are 9 for primary and 1 for secondary, so each
 * equals its number of real members.
 */
using UnityEngine;
using Rendavio.Online;

namespace WelroLor
{
    public enum TutorialPrimary
    {
        FirstDungeon,
        FirstDungeonRewards,
        InventoryEquip,
        DungeonSelection,
        SkillEquip,
        InventoryUpgrade,
        DailyQuest,
        OpenGachaFree,
        OpenGachaCurrency,
        Count,
    }

    public enum TutorialSecondary
    {
        ShortcutEquip,
        Count,
    }
}
