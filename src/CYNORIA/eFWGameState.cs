/*
 * Four game states; integer values follow declaration order, 0 to 3.
 */
namespace CYNORIA {
    public enum eFWGameState { STARTING, INITIALIZING, LOADGRAPHICS, RUNNING };
}
