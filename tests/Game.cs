/*
 * Base for the engine tests. Its constructor resets Host and points Host.DataPath at a new,
 * uniquely named temporary folder, and Dispose resets Host again. This way each test starts and
 * ends on a clean engine and on fresh save data. The static helpers make bare components, open the
 * main menu past the tutorial, find main-panel buttons, name the active scene and fail a test when
 * a condition is not met in time.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Resets the engine and gives each test a fresh data folder; the ways into the game the tests share.</summary>
public abstract class Game : IDisposable
{
    protected Game()
    {
        Host.Reset();
        // A new GUID per instance keeps files saved by one test out of the next.
        Host.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    }

    protected static T Make<T>(string name = null, Transform parent = null) where T : Component
    {
        GameObject g = new GameObject(name ?? typeof(T).Name);
        // Passing false to SetParent keeps the new object's local position, rotation and scale as
        // they are under the parent.
        if (parent != null) g.transform.SetParent(parent, false);
        return g.AddComponent<T>();
    }

    /// <summary>A player past the tutorial, in the menu.</summary>
    protected static GUIManagerMenu Menu()
    {
        Host.SetScreen(1920, 1080);
        // All four tutorial flags are set before the scene is built, so the menu opens for a
        // player past the tutorial.
        foreach (string k in new[] { "TUTORIAL", "FTUE_DONE", "TUTORIAL_BARRICADE", "TUTORIAL_BRACER" }) PlayerPrefsX.SetBool(k, true);
        Host.SetScene("1_MainMenu");
        GUIManagerMenu menu = Scenes.BuildMainMenuScene();
        Host.Step();
        return menu;
    }

    protected static Button MainButton(GUIManagerMenu menu, string name) { return menu.mainPanel.transform.Find(name).GetComponent<Button>(); }
    /// <summary>
    /// Asserts on RunUntil's result, so a condition still false after the given seconds fails the
    /// test.
    /// </summary>
    protected static void Until(Func<bool> condition, float seconds) { Assert.True(Host.RunUntil(condition, seconds)); }
    protected static string Scene() { return SceneManager.GetActiveScene().name; }

    public void Dispose() { Host.Reset(); }
}
