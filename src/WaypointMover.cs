using System.Collections;
using UnityEngine;

/// <summary>
/// Walks an NPC from waypoint to waypoint in a loop, waiting at each one, and stands still while
/// the game is paused (a conversation pauses it). Registered with the SaveController, which saves
/// its position under its ID.
/// </summary>
public class WaypointMover : MonoBehaviour
{
    [Header("NPC Identity")]
    [SerializeField] private string npcID = ""; // Saved state is matched to this NPC by this ID

    [Header("Waypoints")]
    [SerializeField] private Transform[] waypoints;
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private float waitTime = 2f;

    private int currentWaypointIndex;
    private bool isWaiting;
    private Vector3 startPosition;

    void Start()
    {
        startPosition = transform.position;

        // Without an ID from the inspector, the start position gives one
        if (string.IsNullOrEmpty(npcID))
        {
            npcID = $"NPC_{gameObject.scene.name}_{startPosition.x:F1}_{startPosition.y:F1}";
        }

        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.RegisterNPC(this);
        }
    }

    void OnDestroy()
    {
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.UnregisterNPC(this);
        }
    }

    void Update()
    {
        if (PauseController.IsGamePaused || isWaiting)
            return;

        Vector3 target = waypoints[currentWaypointIndex].position;
        transform.position = Vector3.MoveTowards(transform.position, target, moveSpeed * Time.deltaTime);

        if (transform.position == target)
        {
            StartCoroutine(WaitAtWaypoint());
        }
    }

    private IEnumerator WaitAtWaypoint()
    {
        isWaiting = true;
        yield return new WaitForSeconds(waitTime);
        currentWaypointIndex = (currentWaypointIndex + 1) % waypoints.Length;
        isWaiting = false;
    }

    public string GetNPCID() => npcID;

    public NPCSaveData GetSaveData()
    {
        return new NPCSaveData { npcID = npcID, position = transform.position };
    }

    public void LoadSaveData(NPCSaveData saveData)
    {
        transform.position = saveData.position;
    }

    /// <summary>
    /// Back at the start position, heading for the first waypoint.
    /// </summary>
    public void ResetToInitialState()
    {
        StopAllCoroutines();
        isWaiting = false;
        currentWaypointIndex = 0;
        transform.position = startPosition;
    }
}
