/*
 * Keeps one interactable whose 2D trigger was entered and forwards action presses to it. Entering
 * stores an object only if CanInteract is true at that moment; exiting clears only that same
 * object. OnInteract calls Interact after presence and CanInteract checks, and drops the reference
 * if a check fails or Interact throws.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InteractionDetector : MonoBehaviour
{
    private IInteractable interactableInRange = null;

    void Start()
    {
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        // Only respond to performed (button pressed) actions, not started (button held)
        if (!context.performed)
        {
            // Ignores the started and canceled phases so one press triggers one interaction.
            return;
        }

        if (interactableInRange == null)
        {
            Debug.Log("No interactable object in range");
            return;
        }

        if (!interactableInRange.CanInteract())
        {
            Debug.Log("Interactable object cannot be interacted with");
            // Once dropped, the object is not retried until its trigger is entered again.
            interactableInRange = null;
            return;
        }

        try
        {
            interactableInRange.Interact();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error during interaction with {interactableInRange}: {ex.Message}\n{ex.StackTrace}");
            interactableInRange = null;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision == null)
        {
            return;
        }

        if (collision.TryGetComponent(out IInteractable interactableObject) && interactableObject != null && interactableObject.CanInteract())
        {
            interactableInRange = interactableObject;
            Debug.Log($"Entered interaction range with: {collision.gameObject.name}");
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision == null)
        {
            return;
        }

        // Exiting an earlier-entered, overlapping object leaves the current one stored.
        if (collision.TryGetComponent(out IInteractable interactableObject) && interactableObject == interactableInRange)
        {
            interactableInRange = null;
            Debug.Log($"Exited interaction range with: {collision.gameObject.name}");
        }
    }

    public bool HasInteractableInRange()
    {
        // Rechecks CanInteract, since the stored object can become unavailable while still in
        // range.
        return interactableInRange != null && interactableInRange.CanInteract();
    }

    public IInteractable GetCurrentInteractable()
    {
        return interactableInRange;
    }
}
