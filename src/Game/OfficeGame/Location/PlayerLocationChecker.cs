/*
 * Tracks which location segment the player occupies by watching segment triggers. Entering a
 * segment makes it current and keeps the old one as previous. Leaving the current segment swaps
 * the two back.
 */
using Code.Infrastructure.Camera;
using Reflex.Attributes;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    public class PlayerLocationChecker : MonoBehaviour
    {
        [Inject] 
        private CameraStateMachine _cameraStateMachine;
        
        private LocationSegment _currentSegment;
        private LocationSegment _previousSegment;
        
        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out LocationSegmentTrigger locationSegmentTrigger))
                return;
            
            Debug.Log($"Entered {locationSegmentTrigger.segment.locationID}");

            _previousSegment = _currentSegment;
            _currentSegment = locationSegmentTrigger.segment;
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.TryGetComponent(out LocationSegmentTrigger locationSegmentTrigger))
                return;
            
            Debug.Log($"Exited {locationSegmentTrigger.segment.locationID}");

            // Example: enter A, then enter B, giving current B and previous A. Leaving A changes
            // nothing, and leaving B gives current A and previous B.
            if (_currentSegment != locationSegmentTrigger.segment)
                return;

            (_currentSegment, _previousSegment) = (_previousSegment, _currentSegment);
        }
    }
}
