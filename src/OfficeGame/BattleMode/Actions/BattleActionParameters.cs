/*
 * Per-action settings asset looked up by ActionType. StateHash hashes the clip's name, so playing
 * it needs an animator state with that same name.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    [Config("Configs/BattleAction")]
    [CreateAssetMenu(fileName = "BattleActionConfig", menuName = "Configs/BattleAction")]
    public class BattleActionParameters : ScriptableObject
    {
        public BattleActionType ActionType;
        public AnimationClip AnimationClip;
        public int TotalFrames;
        public int StateHash => Animator.StringToHash(AnimationClip.name);
    }
}
