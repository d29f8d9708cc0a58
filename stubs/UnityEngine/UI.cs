// Stand-in for Unity's UI (UnityEngine.UI widgets, Canvas, UnityEngine.Events.UnityEvent and
// UnityEngine.EventSystems.EventSystem): data holders that keep what is set on them; Button.onClick is a working event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static EventSystem cur;
        static EventSystem() { Host.Resetting += () => cur = null; }
        /// <summary>
        /// Reading creates an EventSystem when none is set, unlike Unity, where current stays null
        /// until an EventSystem is enabled in the scene.
        /// </summary>
        public static EventSystem current { get { return cur ?? (cur = new EventSystem()); } set { cur = value; } }

        /// <summary>Set by a test to make touches land on the UI.</summary>
        public bool pointerOverGameObject;
        /// <summary>
        /// pointerId is ignored and the answer is the field a test sets, unlike Unity, which checks
        /// the pointer against the UI under it.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return pointerOverGameObject; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp(value, 0f, 1f); } }
    }

    public class RawImage : Graphic { }

    public struct SpriteState
    {
        public Sprite pressedSprite, disabledSprite;
    }

    public struct ColorBlock
    {
        public Color disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;
        public ColorBlock colors;
        [SerializeField] Image m_Image;
        /// <summary>The target image; by default the Image on the same object.</summary>
        public Image image { get { return m_Image ? m_Image : (m_Image = GetComponent<Image>()); } set { m_Image = value; } }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, 0f, 1f); } }
    }
}
