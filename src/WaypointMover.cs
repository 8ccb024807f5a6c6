using UnityEngine;

public class WaypointMover : MonoBehaviour
{
    // SKELETON: written in full by the NPC issue
    public string GetNPCID() => name;
    public NPCSaveData GetSaveData() => new NPCSaveData { npcID = GetNPCID(), position = transform.position };
    public void LoadSaveData(NPCSaveData data) { }
    public void ResetToInitialState() { }
}
