using System;
using System.IO;
using UnityEngine;

/// <summary>Resets the engine and gives each test a fresh data folder.</summary>
public abstract class Game : IDisposable
{
    protected Game()
    {
        Host.Reset();
        Host.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    }

    protected static T Make<T>(string name = null, Transform parent = null) where T : Component
    {
        GameObject g = new GameObject(name ?? typeof(T).Name);
        if (parent != null) g.transform.SetParent(parent, false);
        return g.AddComponent<T>();
    }

    public void Dispose() { Host.Reset(); }
}
