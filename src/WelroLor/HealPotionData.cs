/*
 * Holds the heal potion settings: how many potions exist, the enemy kills needed between drops,
 * the heal amount and the health fraction that counts as low. GetPotionData builds these settings
 * from the game mode and the story difficulty.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public struct HealPotionData
    {
        public int PotionCount;
        public int EnemyKillCount;
        public float PotionHealRegen;
        public float PlayerHpPercentage;

        public HealPotionData(int potionCount, int enemyKillCount, float potionHealRegen, float playerHpPercentage)
        {
            PotionCount = potionCount;
            EnemyKillCount = enemyKillCount;
            PotionHealRegen = potionHealRegen;
            PlayerHpPercentage = playerHpPercentage;
        }

        public static HealPotionData GetPotionData(GameModes mode = GameModes.Story, StoryCastleDifficulty difficulty = StoryCastleDifficulty.NORMAL)
        {
            int[] diffPotionCount =
            {
                5,  //Normal
                3,  //Hard
                1   //Nightmare
            };
            int[] gameModePotionCount =
            {
                0,      //Story
                0,      //Ordeal
                0,      //Estimated
                3       //MEV
            };

            // Modes 0 to 2 (Story, Ordeal, Estimated) use the difficulty table, and later modes
            // use their own entry. Story on Hard gives 3, and mode 3 (MEV) gives 3 whatever the
            // difficulty. The difficulty value serves as an array index, so it must be 0, 1 or 2.
            int potCount = (int)mode <= 2 ? diffPotionCount[(int) difficulty] : gameModePotionCount[(int) mode];
            int killCount = 15;
            float regen = 0.15f;
            float hp = 0.2f;

            return new HealPotionData(potCount, killCount, regen, hp);
        }
    }
}
