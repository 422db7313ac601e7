/*
 * Application states the state machine switches between: the testing level and battle.
 */
namespace Code.Infrastructure.App
{
    public enum AppStates
    {
        Testing,
        BattleState,
    }
}
