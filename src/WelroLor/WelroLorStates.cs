/*
 * Game flow states, from None at 0 through Outro at 7.
 */
namespace WelroLor
{
    public enum WelroLorStates
    {
        None,
        InitializeGameplay,
        Gameplay,
        Pause,
        BossIntro,
        PrepareEndGame,
        EndGame,
        Outro,
    }
}
