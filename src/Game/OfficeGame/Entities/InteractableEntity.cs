/*
 * Base for scene objects that react to being interacted with by overriding Interact.
 */
using UnityEngine;

namespace Code.Game.OfficeGame.Entities
{
    public abstract class InteractableEntity : MonoBehaviour
    {
        public abstract void Interact();
    }
}
