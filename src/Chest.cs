using UnityEngine;
using System.Threading.Tasks;


/// <summary>
/// Represents a chest that opens when interacted with and drops an item.
/// </summary>
public class Chest : MonoBehaviour, IInteractable
{
    public GameObject itemPrefab;

    public Sprite openedSprite;

    public Sprite closedSprite;

    private SpriteRenderer spriteRenderer;
    public bool IsOpened { get; private set; } = false;
    public string ChestID { get; private set; }
    /// <summary>
    /// ChestID stays null until Start runs, so a loader that reads it earlier sees null; once set,
    /// it is never regenerated.
    /// </summary>
    private void Start()
    {
        // Generate unique ID if not set
        if (ChestID == null)
        {
            ChestID = GlobalHelper.GenerateUniqueID(gameObject);
        }
        
        // Get sprite renderer
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // Store the initial closed sprite if not assigned
        if (closedSprite == null && spriteRenderer != null)
        {
            // The sprite shown in the scene becomes the closed sprite, so ResetToInitialState can
            // restore it without an inspector assignment.
            closedSprite = spriteRenderer.sprite;
        }
    }

    /// <summary>
    /// An opened chest refuses further interaction, which keeps each chest to a single drop until
    /// ResetToInitialState clears IsOpened.
    /// </summary>
    public bool CanInteract() => !IsOpened; 

    public void Interact() {
        if (!CanInteract())
            return;

        OpenChest();
    }

    /// <summary>
    /// OpenChest is async void, so Interact returns at once and the drop spawns later; exceptions
    /// here are not observed by the caller.
    /// </summary>
    private async void OpenChest()
    {
        Debug.Log("Opening chest - about to play sound");
        
        // Mark as opened and update sprite
        SetOpened(true);
        
        Debug.Log("Calling SoundEffectManager.Play with 'Chest'");
        SoundEffectManager.Play("Chest", false);
        Debug.Log("SoundEffectManager.Play call completed");
        
        if (itemPrefab)
        {
            // The 600 ms wait runs after the 250 ms sprite swap has started, so the item appears
            // about 350 ms after the lid sprite changes.
            await Task.Delay(600); // wait for animation/sound
            // A chest destroyed (say by a scene change) or closed again meanwhile drops nothing.
            if (this == null || !IsOpened) return;
            
            Vector3 spawnPos = transform.position + Vector3.down;
            GameObject drop = Instantiate(itemPrefab, spawnPos, Quaternion.identity);
            // The item prefab must carry a BounceEffect, or GetComponent returns null and this
            // line throws.
            drop.GetComponent<BounceEffect>().StartBounce();
        }
    }

    /// <summary>
    /// Sets the chest to opened or closed state and updates sprite accordingly
    /// </summary>
    /// <param name="opened">True for opened state, false for closed state</param>
    public async void SetOpened(bool opened)
    {
        IsOpened = opened;
        
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        if (spriteRenderer != null)
        {
            if (IsOpened)
            {
                // The opened sprite lands after this delay, unless the chest was destroyed or
                // closed again meanwhile.
                await Task.Delay(250);
                if (this == null || !IsOpened) return;
                if(openedSprite != null)
                {
                    spriteRenderer.sprite = openedSprite;
                }
                Debug.Log($"Chest {ChestID} set to opened state with opened sprite");
            }
            else
            {
                if (closedSprite != null)
                {
                    spriteRenderer.sprite = closedSprite;
                }
                Debug.Log($"Chest {ChestID} set to closed state with closed sprite");
            }
        }
        else
        {
            Debug.LogError("SpriteRenderer not found on chest!");
        }
    }

    /// <summary>
    /// Resets the chest to its initial closed state from level data
    /// </summary>
    public void ResetToInitialState()
    {
        Debug.Log($"Resetting chest {ChestID} to initial state");
        SetOpened(false);
    }

    [ContextMenu("Debug Chest State")]
    public void DebugChestState()
    {
        Debug.Log($"Chest {ChestID} - IsOpened: {IsOpened}, Current Sprite: {spriteRenderer?.sprite?.name ?? "NULL"}");
        Debug.Log($"Closed Sprite: {closedSprite?.name ?? "NULL"}, Opened Sprite: {openedSprite?.name ?? "NULL"}");
    }
}
