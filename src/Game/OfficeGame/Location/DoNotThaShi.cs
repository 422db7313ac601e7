/*
 * Point entity type for map import that adds no behaviour of its own.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    [PointEntity]
    public class DoNotThaShi : MonoBehaviour
    {
    }
}
