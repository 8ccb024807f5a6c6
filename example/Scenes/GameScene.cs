using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using static SceneKit;

/// <summary>
/// Scene "GameScene" (build index 1). The core is built here; each part of the game adds its own
/// objects in its GameScene.*.cs file.
/// </summary>
public static partial class GameScene
{
    // Objects the parts share, as references between scene objects in the editor.
    public static GameObject Player, HudCanvas, MenuCanvas, OverlayCanvas, EquipmentPanel;
    public static PlayerInput PlayerInputs;

    public static void Build()
    {
        BuildCore();
        BuildItems();
        BuildCombat();
        BuildNpcs();
        BuildShop();
        BuildAudio();
        BuildWorld();
    }

    static void BuildCore()
    {
        var camera = Obj("Main Camera", null, 0, 0);
        camera.tag = "MainCamera";
        Obj("CM vcam1").AddComponent<CinemachineConfiner>();

        Obj("SpawnPoint", null, 0, 0).tag = "SpawnPoint";

        Player = Sprite2D("Player", "player", null, 0, 0);
        Player.tag = "Player";
        Player.layer = LayerMask.NameToLayer("Player");
        var body = Player.AddComponent<Rigidbody2D>();
        body.gravityScale = 0;
        body.freezeRotation = true;
        Player.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.8f);
        Player.AddComponent<Animator>();
        Player.AddComponent<PlayerHealth>();
        Player.AddComponent<PlayerMovement>();
        Player.AddComponent<PlayerAttack>();
        Player.AddComponent<WeaponVisualController>();
        // The interaction and pickup range is a child trigger, so its scripts hear that one collider
        // and not the player's box as well.
        var range = Obj("InteractionRange", Player.transform);
        var interactRange = range.AddComponent<CircleCollider2D>();
        interactRange.isTrigger = true;
        interactRange.radius = 0.8f;
        var detector = range.AddComponent<InteractionDetector>();
        range.AddComponent<PlayerItemCollector>();

        var managers = Obj("GameManagers");
        managers.AddComponent<SaveController>();
        managers.AddComponent<PauseController>();
        Obj("CurrencyController").AddComponent<CurrencyController>();

        HudCanvas = Canvas("HUD");

        // The Tab menu: its canvas starts active so the equipment slots are found in Awake;
        // MenuController hides it in Start.
        var menuRoot = Canvas("MenuCanvas");
        MenuCanvas = Panel("MenuPanel", menuRoot.transform);
        menuRoot.AddComponent<MenuController>().menuCanvas = MenuCanvas;
        EquipmentPanel = Panel("EquipmentPanel", MenuCanvas.transform, 300, 0);
        string[] slotNames = { "WeaponSlot", "HelmetSlot", "ArmorSlot", "BootsSlot", "AccessorySlot" };
        for (int i = 0; i < slotNames.Length; i++)
        {
            var slotObject = Panel(slotNames[i], EquipmentPanel.transform, 0, 120 - i * 60, "slot_empty");
            var slot = slotObject.AddComponent<EquipmentSlot>();
            slot.slotType = (EquipmentSlot.EquipmentType)i;
            slotObject.AddComponent<UnityEngine.UI.Button>();
            Set(slot, "emptySlotSprite", Sprite("slot_empty"));
        }
        Obj("EquipmentController").AddComponent<EquipmentController>();

        // The keys' readers come after MenuController, so Tab closing a barrel is not also read
        // as opening the menu.
        PlayerInputs = Player.AddComponent<PlayerInput>();
        PlayerInputs.Bind("Interact", KeyCode.E).AddListener(detector.OnInteract);
        PlayerInputs.Bind("Attack", KeyCode.Mouse0).AddListener(Player.GetComponent<PlayerAttack>().Attack);
        var barrelInput = Obj("BarrelInputHandler").AddComponent<BarrelInputHandler>();
        PlayerInputs.Bind("CloseInventory", KeyCode.Tab).AddListener(barrelInput.OnCloseInventory);

        // The in-game main menu overlay, shown at launch.
        OverlayCanvas = Canvas("InGameMenuCanvas");
        var overlay = OverlayCanvas.AddComponent<InGameMainMenu>();
        overlay.mainMenuPanel = Panel("MainMenuPanel", OverlayCanvas.transform);
        Text("Title", overlay.mainMenuPanel.transform, "Top-Down RPG", 0, 200);
        overlay.continueButton = Button("ContinueButton", overlay.mainMenuPanel.transform, "Continue", 0, 60);
        overlay.newGameButton = Button("NewGameButton", overlay.mainMenuPanel.transform, "New Game", 0, 0);
        overlay.quitButton = Button("QuitButton", overlay.mainMenuPanel.transform, "Quit", 0, -60);
        overlay.linkButton = Button("LinkButton", overlay.mainMenuPanel.transform, "Visit our website", 0, -200);
        overlay.playerObject = Player;
        overlay.gameUI = HudCanvas;
    }
}
