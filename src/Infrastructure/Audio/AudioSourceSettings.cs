/*
 * ScriptableObject config giving the spatialBlend for one AudioSourceType; AudioSourcePool loads
 * every such asset and applies the matching value to each borrowed source.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
namespace Code.Infrastructure.Audio
{
    [CreateAssetMenu(fileName = "AudioSourceSettings", menuName = "Configs/Audio/AudioSourceSettings")]
    [Config("Configs/Audio/AudioSourceSettings", multiple: true)]
    public class AudioSourceSettings : ScriptableObject
    {
        public float spatialBlend;
        public AudioSourceType sourceType;
    }
}
