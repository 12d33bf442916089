/*
 * Serializable map from GameStats values to int values.
 */
namespace WelroLor
{
[System.Serializable]
public class EnemyStatsLevelDictionary : SerializableDictionary<GameStats, int>
{
}
}
