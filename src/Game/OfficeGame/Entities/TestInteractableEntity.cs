/*
 * A prefab entity used for testing interaction; each Interact call logs its serialized text to the
 * Unity console.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Entities
{
    [PrefabEntity]
    public class TestInteractableEntity : InteractableEntity
    {
        public override void Interact()
        {
            Debug.Log(testText);
        }
        
        [SerializeField] 
        private string testText = "Interaction";
    }
}
