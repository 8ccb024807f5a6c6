/*
 * Builds the MainMenu scene: a canvas with the title, a SimpleMainMenuManager and its four
 * buttons.
 */
using UnityEngine;
using static SceneKit;

/// <summary>Scene "MainMenu" (build index 0): the title menu.</summary>
public static class MainMenuScene
{
    public static void Build()
    {
        var canvas = Canvas("MainMenuCanvas");
        Text("Title", canvas.transform, "Top-Down RPG", 0, 200);
        var menu = canvas.AddComponent<SimpleMainMenuManager>();
        menu.continueButton = Button("ContinueButton", canvas.transform, "Continue", 0, 60);
        menu.newGameButton = Button("NewGameButton", canvas.transform, "New Game", 0, 0);
        menu.quitButton = Button("QuitButton", canvas.transform, "Quit", 0, -60);
        menu.linkButton = Button("LinkButton", canvas.transform, "Visit our website", 0, -200);
        // Reuses GameScene's audio setup, so this scene gets the same audio objects.
        GameScene.BuildAudio();
    }
}
