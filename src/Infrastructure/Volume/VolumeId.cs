/*
 * Identifiers of the rendering volumes that can be loaded; only one is defined.
 */
namespace Code.Infrastructure.Volume
{
    public enum VolumeId
    {
        MenuRetro
    }
}
