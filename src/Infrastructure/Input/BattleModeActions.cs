/*
 * Actions of the BattleMode input map, passed to the input service as int ids.
 */
namespace Code.Infrastructure.Input
{
    public enum BattleModeActions
    {
        Movement,
        Watchment,
        Select,
        Confirm,
        Cancel,
        RightClick
    }
}
