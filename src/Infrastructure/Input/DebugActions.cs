/*
 * Debug map actions; TestingState binds ToggleBattleMode to switch into BattleState.
 */
namespace Code.Infrastructure.Input
{
    public enum DebugActions
    {
        ToggleBattleMode
    }
}
