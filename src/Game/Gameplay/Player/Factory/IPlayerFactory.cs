/*
 * Contract for creating the player GameObject asynchronously and injecting it from a given Reflex
 * container.
 */
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;

namespace Code.Game.Gameplay.Player.Factory
{
    public interface IPlayerFactory
    {
        UniTask<GameObject> CreatePlayer();
        void InjectPlayer(Container container);
    }
}
