/*
 * Panel types the UI factory loads; TestingState loads both of them.
 */
namespace Code.Infrastructure.UI
{
    public enum UIPanelType
    {
        BattleActionDecision, BattleTimelinePanel
    }
}
