/*
 * Result of a battle action decision: its status code and its duration in frames.
 */
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public struct BattleActionDecisionResult
    {
        public BattleActionDecisionResultCode ResultCode;
        public int FrameDuration;
    }
}
