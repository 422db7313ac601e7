/*
 * Partitions under which audio clips are loaded, unloaded and looked up together.
 */
namespace Code.Infrastructure.Audio
{
    public enum AudioPartition
    {
        Music,
        UI,
        SFX
    }
}
