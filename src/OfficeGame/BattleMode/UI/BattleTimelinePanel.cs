/*
 * Battle timeline panel: one row per entity, showing how many frames the action last set for that
 * entity takes.
 */
using System.Collections.Generic;
using System.Threading;
using Code.Infrastructure.UI;
using Code.OfficeGame.BattleMode.Timeline;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Code.OfficeGame.BattleMode.UI
{
    public class BattleTimelinePanel : UIPanel
    {
        /// <summary>
        /// Rows are created lazily, one per entity id, on the first action set for that entity.
        /// </summary>
        private readonly Dictionary<EntityId, Text> _rows = new();

        public void SetAction(TimelineBattleAction action)
        {
            if (!_rows.TryGetValue(action.EntityId, out Text row))
            {
                var rowObject = new GameObject($"Entity {action.EntityId}");
                rowObject.transform.SetParent(transform, false);
                _rows[action.EntityId] = row = rowObject.AddComponent<Text>();
            }

            // The text is overwritten on each call, so a row shows only the latest action. With
            // the attack's 40 frames it reads "Entity <id>: 40 frames"; Program's show command
            // prints these texts as the timeline.
            row.text = $"Entity {action.EntityId}: {action.Frame} frames";
        }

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
