/*
 * Holds a single game state value that any code can read or set.
 */
namespace CYNORIA
{
    public static class FWGameState
    {
        public static eFWGameState GameState;
    }
}
