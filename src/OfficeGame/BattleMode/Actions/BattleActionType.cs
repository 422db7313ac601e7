/*
 * Battle action kinds with fixed integer values, where None is zero.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public enum BattleActionType
    {
        None = 0,
        Wait = 1,
        Move = 2,
        PlayerAttackMMA = 3,
        Stugger = 4
    }
}
