using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The stand-in engine is static: every test starts and ends with a fresh one, and its log is captured.</summary>
    public abstract class EngineTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Log = new();

        protected EngineTest()
        {
            EngineLoop.Reset();
            Console.SetOut(Log);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Console.SetOut(_console);
        }

        protected void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int frame = 0; frame < maxFrames && !condition(); frame++)
                EngineLoop.Step();
            Assert.True(condition(), $"condition not reached in time; log:\n{Log}");
        }
    }
}
