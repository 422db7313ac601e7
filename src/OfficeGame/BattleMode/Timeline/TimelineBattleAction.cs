/*
 * A battle action placed on the timeline at a frame, for one entity.
 */
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Timeline
{
    public struct TimelineBattleAction
    {
        public int Frame; 
        public EntityId EntityId; 
    }
}
