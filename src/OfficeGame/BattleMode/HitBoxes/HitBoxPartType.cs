/*
 * Body parts a hitbox can belong to: head, chest, arm and leg.
 */
namespace Code.OfficeGame.BattleMode.HitBoxes
{
    public enum HitBoxPartType
    {
        Head, Chest, Arm, Leg
    }
}
