/*
 * Serializable level data holding the transform that TestingState uses as the player spawn point.
 */
using System;
using UnityEngine;

namespace Code.Game.TestingLevel
{
    [Serializable]
    public struct TestingLevelData
    {
        public Transform playerSpawnPoint;
    }
}
