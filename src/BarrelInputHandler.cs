/*
 * Keeps one persistent handler that tracks which barrels are open and closes them together, either
 * when the Input System close action is performed or when Tab or E is pressed. Barrels add
 * themselves when they open and remove themselves when they close. Closing works on a snapshot of
 * the list, because each CloseBarrel call unregisters its barrel while the loop is still running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class BarrelInputHandler : MonoBehaviour
{
    private static BarrelInputHandler instance;
    /// <summary>
    /// On first access it finds a handler already in the scene or creates a new persistent one, so
    /// callers can use it without placing one by hand.
    /// </summary>
    public static BarrelInputHandler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<BarrelInputHandler>();
                if (instance == null)
                {
                    GameObject go = new GameObject("BarrelInputHandler");
                    instance = go.AddComponent<BarrelInputHandler>();
                    DontDestroyOnLoad(go);
                }
            }
            return instance;
        }
    }

    private List<Barrel> openBarrels = new List<Barrel>();

    /// <summary>
    /// If a second handler appears, the one already stored stays and the newcomer destroys its own
    /// object.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // No need for CloseInventory input since it's handled in InventoryController
    }

    // For Input System
    public void OnCloseInventory(InputAction.CallbackContext context)
    {
        // Input System callbacks also fire for the started and canceled phases, so only the
        // performed phase closes barrels.
        if (!context.performed) return;
        CloseAllBarrels();
    }

    // Fallback for Input Manager
    private void Update()
    {
        // Tab or E to close (alternative controls for barrels)
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.E))
        {
            CloseAllBarrels();
        }
    }

    public void RegisterOpenBarrel(Barrel barrel)
    {
        if (!openBarrels.Contains(barrel))
        {
            openBarrels.Add(barrel);
        }
    }

    public void UnregisterBarrel(Barrel barrel)
    {
        openBarrels.Remove(barrel);
    }

    private void CloseAllBarrels()
    {
        // Create a copy of the list to avoid modification during iteration
        List<Barrel> barrelsToClose = new List<Barrel>(openBarrels);

        foreach (Barrel barrel in barrelsToClose)
        {
            if (barrel != null && barrel.IsOpen())
            {
                barrel.CloseBarrel();
            }
        }

        // Clearing afterwards also drops entries for destroyed or already closed barrels, which no
        // CloseBarrel call would remove.
        openBarrels.Clear();
    }
}
