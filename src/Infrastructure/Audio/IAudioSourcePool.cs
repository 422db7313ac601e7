/*
 * Gives out audio sources of a requested type and takes them back into the pool.
 */
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    public interface IAudioSourcePool
    {
        AudioSource GetSource(AudioSourceType sourceType);
        void ReleaseSource(AudioSource source);
    }
}
