// The start: the engine's part and no more. It keeps the saved game in ./savedata, builds the title scene, hands in
// one touch on the title screen, builds each scene the game loads, and runs until the game has reached the next scene.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Host.DataPath = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
        Host.SetScreen(1920, 1080);
        string reached = null;
        SceneManager.sceneLoaded += (scene, mode) => { Scenes.BuildScene(scene.name); reached = scene.name; };

        Scenes.BuildTitleScene();
        Host.Run(2f);   // the title takes touches once its "touch to start" first turns white, 1.5 s in
        Host.Touch(new Vector2(960, 540), TouchPhase.Began);
        bool loaded = Host.RunUntil(() => reached != null, 20f);
        Host.Run(3f);
        Console.WriteLine(loaded ? "Reached scene: " + SceneManager.GetActiveScene().name : "No scene reached");
        Application.Quit();
        return loaded ? 0 : 1;
    }
}
