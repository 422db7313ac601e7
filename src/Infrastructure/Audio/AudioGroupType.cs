/*
 * Mixer group categories used to route sounds and to change group volumes.
 */
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.Audio
{
    [AudioMixerEnum]
    public enum AudioGroupType
    {
        Master,
        SFX,
        Music,
        UIFX
    }
}
