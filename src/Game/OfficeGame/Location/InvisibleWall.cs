/*
 * Brush entity that, when imported from a map, moves its object to the Environment layer.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    [BrushEntity]
    public class InvisibleWall: MonoBehaviour, IOnImportFromMapEntity
    {
        public void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity)
        {
            gameObject.layer = LayerMask.NameToLayer("Environment");
        }
    }
}
