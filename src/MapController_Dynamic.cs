using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map panel, generated from the map areas: one entry per discovered area, placed as the area
/// lies in the world, the area the camera is confined to marked. Holds the discovered area names
/// that the save keeps.
/// </summary>
public class MapController_Dynamic : MonoBehaviour
{
    public static MapController_Dynamic Instance { get; private set; }

    [Header("Map Areas")]
    [SerializeField] private List<PolygonCollider2D> mapAreas = new List<PolygonCollider2D>();

    [Header("Map UI")]
    [SerializeField] private Transform mapContent; // Entries are built under this
    [SerializeField] private GameObject areaEntryPrefab; // Image with a Text label
    [SerializeField] private float mapScale = 5f; // Map units per world unit
    [SerializeField] private Color discoveredColor = Color.white;
    [SerializeField] private Color currentAreaColor = Color.yellow;

    private HashSet<string> discoveredAreas = new HashSet<string>();
    private string currentAreaName;

    void Awake()
    {
        Instance = this;
    }

    public HashSet<string> GetDiscoveredAreas()
    {
        return discoveredAreas;
    }

    public void DiscoverArea(string areaName)
    {
        if (discoveredAreas.Add(areaName))
        {
            Debug.Log($"Discovered area: {areaName}");
            BuildMap();
        }
    }

    public void ResetDiscovery()
    {
        discoveredAreas.Clear();
        BuildMap();
    }

    /// <summary>
    /// Called when the camera bounds change: the area with these bounds is discovered and marked as
    /// the current one. Null marks none.
    /// </summary>
    public void GenerateMap(PolygonCollider2D bounds)
    {
        currentAreaName = bounds != null ? bounds.name : null;
        if (currentAreaName != null && discoveredAreas.Add(currentAreaName))
        {
            Debug.Log($"Discovered area: {currentAreaName}");
        }
        BuildMap();
    }

    void BuildMap()
    {
        foreach (Transform entry in mapContent)
        {
            Destroy(entry.gameObject);
        }

        foreach (PolygonCollider2D area in mapAreas)
        {
            if (!discoveredAreas.Contains(area.name)) continue;

            GameObject entry = Instantiate(areaEntryPrefab, mapContent);
            entry.name = area.name;
            entry.transform.localPosition = area.transform.position * mapScale;
            bool isCurrent = area.name == currentAreaName;
            entry.GetComponent<Image>().color = isCurrent ? currentAreaColor : discoveredColor;
            entry.GetComponentInChildren<Text>(true).text = isCurrent ? $"{area.name} (you are here)" : area.name;
        }
    }
}
