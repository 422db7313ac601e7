/*
 * Step handling options: none, standard, or extra.
 */
namespace KinematicCharacterController
{
    public enum StepHandlingMethod
    {
        None, Standard, Extra
    }
}
