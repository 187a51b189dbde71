/*
 * Names three component states; their integer values follow declaration order, 0 to 2.
 */
namespace CYNORIA {
    public enum ComponentState { Created, Initialized, Ready };
}
