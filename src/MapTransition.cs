using Cinemachine;
using UnityEngine;

/// <summary>
/// Trigger on the way into another map area: when the player enters it, the camera is confined to
/// that area, SaveController makes it the active area and the map is generated for it.
/// </summary>
public class MapTransition : MonoBehaviour
{
    [SerializeField] private PolygonCollider2D nextAreaBounds;

    private CinemachineConfiner confiner;
    private SaveController saveController;

    void Start()
    {
        confiner = FindObjectOfType<CinemachineConfiner>();
        saveController = FindObjectOfType<SaveController>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            confiner.m_BoundingShape2D = nextAreaBounds;
            saveController.OnAreaTransition(nextAreaBounds.name);
            MapController_Dynamic.Instance.GenerateMap(nextAreaBounds);
        }
    }
}
