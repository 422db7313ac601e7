/*
 * Settings asset holding the Addressables reference to the player prefab that PlayerFactory
 * instantiates.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Game.Gameplay.Player.Factory
{
    [CreateAssetMenu(fileName = "PlayerFactorySettings", menuName = "Configs/Gameplay/PlayerFactory")]
    [Config("Configs/Gameplay/PlayerFactory", false, false)]
    public class PlayerFactorySettings : ScriptableObject
    {
        public AssetReference Player;
    }
}
