/*
 * Contract for objects that report whether they can be interacted with and that respond to an
 * interaction.
 */
using UnityEngine;


public interface IInteractable {
    void Interact();
    bool CanInteract();
}
