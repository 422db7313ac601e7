/*
 * Base contract for a battle action: DecideAction gathers the choice and its frame duration, and
 * Tick runs the action each timeline tick until Finished.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public abstract class BattleAction : MonoBehaviour
    {
        public abstract void Tick(float tickDelta);
        public abstract UniTask<BattleActionDecisionResult> DecideAction();
        public abstract BattleActionType ActionType { get; }
        public bool Finished { get; protected set; }
    }
}
