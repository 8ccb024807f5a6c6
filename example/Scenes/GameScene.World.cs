using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>World: map areas, area transitions, map panel, bench, Reset, manual save button</summary>
    static void BuildWorld()
    {
        // Two map areas meeting at x = 6, each the camera bounds of its part of the world: the start
        // around the spawn point, the forest with the enemies east of it.
        var startingArea = Area("StartingArea", "grass", -3, 9, 6);
        var forestArea = Area("ForestArea", "forest_floor", 18, 12, 16);
        var saveController = GameObject.Find("GameManagers").GetComponent<SaveController>();
        Set(saveController, "allMapAreas", new List<GameObject> { startingArea.gameObject, forestArea.gameObject });
        GameObject.Find("CM vcam1").GetComponent<CinemachineConfiner>().m_BoundingShape2D = startingArea;

        // On the border: walking right crosses into the forest last, walking left into the start.
        Transition("ToStartingArea", 5.5f, startingArea);
        Transition("ToForestArea", 6.5f, forestArea);

        // The map, a page of the Tab menu.
        var mapPanel = Panel("MapPanel", MenuCanvas.transform, -300, -200);
        Text("MapTitle", mapPanel.transform, "Map", 0, 80);
        var areaEntry = GameObject.CreatePrefab("MapAreaEntry", typeof(RectTransform));
        areaEntry.AddComponent<Image>().sprite = Sprite("map_area");
        Text("Label", areaEntry.transform);
        var map = mapPanel.AddComponent<MapController_Dynamic>();
        Set(map, "mapAreas", new List<PolygonCollider2D> { startingArea, forestArea });
        Set(map, "mapContent", Obj("MapContent", mapPanel.transform).transform);
        Set(map, "areaEntryPrefab", areaEntry);

        // The bench in the forest, with its animator and the rest message on the HUD.
        var bench = Sprite2D("Bench", "bench", null, 9, 1).AddComponent<Bench>();
        var seatRange = bench.gameObject.AddComponent<BoxCollider2D>();
        seatRange.isTrigger = true;
        seatRange.size = new Vector2(1.6f, 1.2f);
        bench.benchAnimator = bench.gameObject.AddComponent<Animator>();
        bench.benchAnimator.runtimeAnimatorController = new RuntimeAnimatorController()
            .AddState("Idle", 1f, loop: true)
            .AddState("Sitting", 0.5f, thenState: "StartSleeping")
            .AddState("StartSleeping", 0.5f, thenState: "Sleeping")
            .AddState("Sleeping", 1f, loop: true)
            .AddTrigger("Sit", "Sitting")
            .AddTrigger("Idle", "Idle");
        bench.sitPosition = Obj("SitPosition", bench.transform, 0, 0.2f).transform;
        bench.saveTextPanel = Panel("SaveTextPanel", HudCanvas.transform, 0, -200);
        bench.saveText = Text("SaveText", bench.saveTextPanel.transform);
        bench.playerGameObject = Player;

        // Save and Reset buttons on the Tab menu.
        Button("SaveButton", MenuCanvas.transform, "Save", 300, -250).onClick.AddListener(saveController.ManualSave);
        Set(Obj("SceneReset").AddComponent<Reset>(), "resetButton", Button("ResetButton", MenuCanvas.transform, "Reset", 300, -310));
    }

    /// <summary>A map area: its ground, and its polygon as camera bounds (a trigger, so it blocks nothing).</summary>
    static PolygonCollider2D Area(string name, string ground, float x, float halfWidth, float halfHeight)
    {
        var area = Sprite2D(name, ground, null, x, 0).AddComponent<PolygonCollider2D>();
        area.points = new[] { new Vector2(-halfWidth, -halfHeight), new Vector2(halfWidth, -halfHeight), new Vector2(halfWidth, halfHeight), new Vector2(-halfWidth, halfHeight) };
        area.isTrigger = true;
        return area;
    }

    static void Transition(string name, float x, PolygonCollider2D nextArea)
    {
        var trigger = Obj(name, null, x, 0).AddComponent<BoxCollider2D>();
        trigger.isTrigger = true;
        trigger.size = new Vector2(1, 12);
        Set(trigger.gameObject.AddComponent<MapTransition>(), "nextAreaBounds", nextArea);
    }
}
