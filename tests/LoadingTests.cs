/*
 * Checks that a Loading with two attached processes finishes and calls its completion callback
 * once, only after both have ended while the loop is stepped.
 */
using Code.Infrastructure.Loadings;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadingTests : EngineTest
    {
        [Fact]
        public void CompletesOnceOnlyAfterEveryAttachedProcessEnded()
        {
            int completions = 0;
            bool firstDone = false, secondDone = false;
            var loading = new Loading(0, () => completions++)
                .AttachProcess(() => UniTask.WaitUntil(() => firstDone))
                .AttachProcess(() => UniTask.WaitUntil(() => secondDone));

            EngineLoop.Run(3);
            firstDone = true;
            EngineLoop.Run(3);
            // One process finishing is not enough.
            Assert.False(loading.Completed);
            Assert.Equal(0, completions);

            secondDone = true;
            EngineLoop.Run(3);
            Assert.True(loading.Completed);
            Assert.Equal(1, completions);
        }
    }
}
