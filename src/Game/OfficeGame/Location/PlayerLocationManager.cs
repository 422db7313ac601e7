/*
 * On construction, builds a last-position record at the origin, with identity rotation, in the
 * TestOffice location. It then loads that location's scene additively and places the character
 * motor at the recorded pose. The location ID is cast directly to SceneId.
 */
using Code.Infrastructure.SceneLoader;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Code.Game.OfficeGame.Location
{
    public class PlayerLocationManager
    {
        private ISceneLoader _sceneLoader;

        public PlayerLocationManager(ISceneLoader sceneLoader, KinematicCharacterMotor kinematicCharacterMotor)
        {
            _sceneLoader = sceneLoader;
            
            var lastPositionData = new PlayerLastPositionData
            {
                Position = Vector3.zero,
                Rotation = Quaternion.identity,
                LocationID = LocationIDs.TestOffice
            };

            _sceneLoader.LoadSceneAsync((SceneId)lastPositionData.LocationID, LoadSceneMode.Additive, false);
            kinematicCharacterMotor.SetPositionAndRotation(lastPositionData.Position, lastPositionData.Rotation);
        }
    }
}
