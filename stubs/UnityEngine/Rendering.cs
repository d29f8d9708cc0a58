// Stand-in for Unity's rendering types (Sprite, Material, Mesh, the renderers, MeshFilter, Gradient) and
// ParticleSystem: data holders that keep what is set on them so it can be read back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Material : Object
    {
        [NonSerialized] Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : default(Color); }
    }

    public class Mesh : Object
    {
        public Vector2[] uv = new Vector2[0];
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        /// <summary>Reading gives a mesh even when none was set, as Unity makes one.</summary>
        public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, value); } }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
    }

    /// <summary>Plain two-colour gradient: Evaluate blends from start (0) to end (1).</summary>
    [Serializable]
    public class Gradient
    {
        public Color start = Color.white, end = Color.white;
        public Color Evaluate(float time) { return Color.Lerp(start, end, time); }
    }

    public enum ParticleSystemStopBehavior { StopEmitting }

    /// <summary>A data holder: isPlaying follows Play and Stop, and ends after duration unless loop is set.</summary>
    public class ParticleSystem : Component
    {
        public struct EmissionModule { }

        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;
        public float time;
        /// <summary>A system that does not loop stops playing once its duration has passed (scaled time).</summary>
        public float duration = 1f;
        public bool loop;
        public bool isPlaying { get { return playing && (loop || Time.time - startedAt < duration); } }
        public EmissionModule emission { get { return new EmissionModule(); } }
        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { playing = false; }
        public void Clear() { }
    }
}
