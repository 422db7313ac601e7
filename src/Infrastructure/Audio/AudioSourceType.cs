/*
 * Kinds of audio source requested from the pool: Full3D or NoBlend.
 */
namespace Code.Infrastructure.Audio
{
    public enum AudioSourceType
    {
        Full3D,
        NoBlend
    }
}
