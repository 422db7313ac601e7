/*
 * Scene ids for the testing level and the two segment scenes loaded additively with it.
 */
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.SceneLoader
{
    [SceneIdEnum]
    public enum SceneId
    {
        Testing,
        FirstTestingSegment,
        SecondTestingSegment
    }
}
