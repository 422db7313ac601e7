/*
 * Distance tiers for audio level of detail, from interior out to far.
 */
namespace Code.Infrastructure.Audio
{ 
    public enum AudioLODLevel
    {
        Interior, 
        Close, 
        Distant, 
        Far
    }
}
