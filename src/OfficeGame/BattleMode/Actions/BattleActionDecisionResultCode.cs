/*
 * Decision status: decided, still deciding, or the decision was cancelled.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public enum BattleActionDecisionResultCode
    {
        Decided, Deciding, CancelDecision
    }
}
