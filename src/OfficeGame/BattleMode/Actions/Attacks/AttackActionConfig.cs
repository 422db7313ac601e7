/*
 * Attack config asset holding the frame window in which the attacking body part's hitbox is live,
 * which part that is, and the damage.
 */
using Code.Infrastructure.Generators;
using Code.OfficeGame.BattleMode.HitBoxes;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Attacks
{
    [CreateAssetMenu(fileName = "AttackActionConfig", menuName = "Configs/AttackAction")]
    public class AttackActionConfig : BattleActionParameters
    {
        public int HitboxStartFrame;
        public int HitboxEndFrame;
        public HitBoxPartType AttackingBodyPart;
        public int Damage;
    }
}
