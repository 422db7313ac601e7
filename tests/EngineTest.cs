using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The stand-in engine is static: every test starts and ends with a fresh one.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();
    }
}
