/*
 * Runs a frame-stepped battle. Every actor whose action has finished decides a new one; then, for
 * each TickDelta of unscaled time, each actor's current action ticks, its animator advances and
 * physics is stepped, until some actor's action finishes and the round of decisions starts again.
 * Every action an actor sets is handed on to the timeline panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.UI;
using Cysharp.Threading.Tasks;
using R3;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Timeline
{
    public class BattleTimeline
    {
        public const float TickDelta = 1f / 60f;

        private readonly BattleTimelinePanel _timelinePanel;

        public BattleTimeline(BattleTimelinePanel timelinePanel)
        {
            _timelinePanel = timelinePanel;
        }

        public async UniTask RunBattleLoopAsync(List<EntityTimelineActor> actors, CancellationToken ct)
        {
            using var subscriptions = new CompositeDisposable();
            foreach (EntityTimelineActor actor in actors)
                actor.OnActionSet.Subscribe(_timelinePanel.SetAction).AddTo(subscriptions);

            float accumulator = 0f;
            while (!ct.IsCancellationRequested)
            {
                foreach (EntityTimelineActor actor in actors.Where(a => a.Finished))
                    await actor.DecideAction(ct);

                while (!actors.Any(a => a.Finished))
                {
                    await UniTask.Yield(PlayerLoopTiming.Update, ct);
                    accumulator += Time.unscaledDeltaTime;
                    while (accumulator >= TickDelta && !actors.Any(a => a.Finished))
                    {
                        accumulator -= TickDelta;
                        foreach (EntityTimelineActor actor in actors)
                        {
                            actor.CurrentAction.Tick(TickDelta);
                            actor.animator.Update(TickDelta);
                        }

                        Physics.Simulate(TickDelta);
                    }
                }
            }
        }
    }
}
