/*
 * Names the two behaviours a cheat entry can take: Button or Toggle.
 */
namespace WelroLor.Cheats
{
    public enum MightyCheatCodeBehaviorType
    {
        Button,
        Toggle,
    }
}
