/*
 * Config asset holding the PlayerDecisionMarker prefab reference, created from the
 * Configs/PlayerDecisionMarker asset menu.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Player
{
    [Config("Configs/PlayerDecisionMarker", false)]
    [CreateAssetMenu(fileName = "PlayerDecisionMarkerConfig", menuName = "Configs/PlayerDecisionMarker")]
    public class PlayerDecisionMarkerConfig : ScriptableObject
    {
        public PlayerDecisionMarker PlayerDecisionMarkerPrefab;
    }
}
