/*
 * Panel where the player picks the next battle action: one button per action of the deciding
 * entity, named after its BattleActionType. GetDecision completes with the type of the next
 * button clicked.
 */
using System.Collections.Generic;
using System.Threading;
using Code.Infrastructure.UI;
using Code.OfficeGame.BattleMode.Actions;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Code.OfficeGame.BattleMode.UI
{
    public class BattleActionDecisionPanel : UIPanel
    {
        /// <summary>
        /// Holds the buttons built by the last SetEntityInfo call, so the next call can destroy
        /// them.
        /// </summary>
        private readonly List<GameObject> _buttons = new();
        private BattleActionType _clicked;

        /// <summary>
        /// Rebuilds the buttons: one per key, named after the enum value, which is the name
        /// Program's click command looks up. The dictionary's values are not read.
        /// </summary>
        public void SetEntityInfo(Dictionary<BattleActionType, BattleAction> actions)
        {
            foreach (GameObject button in _buttons)
                Destroy(button);
            _buttons.Clear();

            foreach (BattleActionType actionType in actions.Keys)
            {
                var button = new GameObject(actionType.ToString());
                button.transform.SetParent(transform, false);
                // Each listener captures its own actionType; a click only stores it for
                // GetDecision to poll.
                button.AddComponent<Button>().onClick.AddListener(() => _clicked = actionType);
                _buttons.Add(button);
            }
        }

        public async UniTask<BattleActionType> GetDecision(CancellationToken cancellationToken)
        {
            // Reset to None before waiting, so a click made before this call never completes it.
            // None therefore can't be returned as a decision.
            _clicked = BattleActionType.None;
            await UniTask.WaitUntil(() => _clicked != BattleActionType.None, cancellationToken: cancellationToken);
            return _clicked;
        }

        /// <summary>
        /// Open and Close only toggle the GameObject and complete at once.
        /// </summary>
        public override UniTask Open(CancellationToken cancellationToken = default)
        {
            gameObject.SetActive(true);
            return UniTask.CompletedTask;
        }

        public override UniTask Close(CancellationToken cancellationToken = default)
        {
            gameObject.SetActive(false);
            return UniTask.CompletedTask;
        }
    }
}
