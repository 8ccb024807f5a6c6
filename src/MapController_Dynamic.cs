using System.Collections.Generic;
using UnityEngine;

public class MapController_Dynamic : MonoBehaviour
{
    public static MapController_Dynamic Instance { get; private set; }

    // SKELETON: written in full by the save issue
    public List<string> GetDiscoveredAreas() => new List<string>();
    public void DiscoverArea(string areaName) { }
    public void ResetDiscovery() { }
    public void GenerateMap(PolygonCollider2D bounds) { }

    void Awake() { Instance = this; }
}
