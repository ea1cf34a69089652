/*
 * Names four game modes, whose underlying values run from 0 (Splash) to 3 (Shutdown).
 */
namespace EleMental_Orbs
{
    public enum GameState
    {
        Splash,
        Menu,
        Gameplay,
        Shutdown
    }
}
