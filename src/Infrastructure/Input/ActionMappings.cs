/*
 * Input action maps that the input service enables and disables independently.
 */
namespace Code.Infrastructure.Input
{
    public enum ActionMappings
    {
        Debug, OpenMovement, BattleMode, UI
    }
}
