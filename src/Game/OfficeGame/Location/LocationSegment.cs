/*
 * Links map-imported trigger brushes to the location segment they belong to. During import the
 * preprocessor first finds the LocationSegment under the worldspawn root. Then, for each brush
 * whose classname matches, it gives the trigger a back reference to that segment and adds it to
 * the segment's list. The trigger itself moves to the LocationTrigger layer.
 */
using System.Collections.Generic;
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    public class LocationSegment : Worldspawn
    {
        public LocationIDs locationID;

        public List<LocationSegmentTrigger> triggers = new();
    }
    
    public class LocationSegmentPreProcessor : MapProcessorBase
    {
        private LocationSegment _locationSegment;

        public override void ProcessWorldSpawnProperties(MapBsp mapBsp, BspEntity entity, GameObject rootGameObject)
        {
            // Brush processing depends on this having run first; until then _locationSegment is
            // unset.
            _locationSegment = rootGameObject.GetComponentInChildren<LocationSegment>();
        }

        public override void ProcessBrushEntity(MapBsp mapBsp, BspEntity entity, GameObject brush)
        {
            if (entity.GetClassname() != "func_LocationSegmentTrigger")
                return;

            var trigger = brush.GetComponent<LocationSegmentTrigger>();
            trigger.segment = _locationSegment;
            _locationSegment.triggers.Add(trigger);
        }
    }

    [BrushEntity("LocationSegmentTrigger", null, BrushType.Trigger)]
    public class LocationSegmentTrigger : MonoBehaviour, IOnImportFromMapEntity
    {
        public LocationSegment segment;

        public void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity)
        {
            gameObject.layer = LayerMask.NameToLayer("LocationTrigger");
        }
    }
}
