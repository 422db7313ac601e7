/*
 * Stores a player's position, rotation and the identifier of the location they were in.
 */
using Code.OfficeGame.Player;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    public struct PlayerLastPositionData
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public LocationIDs LocationID;
    }
}
