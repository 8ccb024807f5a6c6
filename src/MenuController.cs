using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableStringList
{
    public List<string> items = new List<string>();
}

public class MenuController : MonoBehaviour
{
    public GameObject menuCanvas;

    void Start()
    {
        menuCanvas.SetActive(false);
        PauseController.SetPause(false); // the pause is static, so one left by a reload is lifted
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Check if player is dead or paused before allowing menu to open
            if (!PauseController.CanOpenMenu())
            {
                Debug.Log("Cannot open menu - player is dead");
                return; // Don't allow menu to open if player is dead
            }

            // Only allow opening the menu if the game isn't paused or the menu is closing
            if (!menuCanvas.activeSelf && PauseController.IsGamePaused)
            {
                // Checked only while the menu is closed, so a pause does not stop Tab closing it.
                return; // Don't allow opening if game is paused for other reasons
            }

            // Pause state follows the menu: opening pauses, closing resumes.
            bool isActive = !menuCanvas.activeSelf;
            menuCanvas.SetActive(isActive);
            PauseController.SetPause(isActive);
        }
    }

    // Force close the menu (called when player dies)
    public void ForceCloseMenu()
    {
        // Guarded so a pause from other sources is not lifted when the menu is already shut.
        if (menuCanvas.activeSelf)
        {
            menuCanvas.SetActive(false);
            PauseController.SetPause(false);
            Debug.Log("Menu force closed due to player death");
        }
    }
}
