/*
 * Config asset that holds the audio mixer, which ConfigLocator registers as a single Addressables
 * reference.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.Audio;

namespace Code.Infrastructure.Audio
{
    [CreateAssetMenu(fileName = "AudioMixerSettings", menuName = "Configs/Audio/AudioMixer")]
    [Config("Configs/Audio/AudioMixer")]
    public class AudioMixerSettings : ScriptableObject
    {
        public AudioMixer mixerAsset;
    }
}
