using FenvotiaPool;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message shown as a sprite (READY, AIM, GO, skull shot, deaths), the Image twin of
/// MessageText. Its Image stays disabled until ChangeMessage; EndMessage, run by the fade-out
/// tween, clears isShowing so the manager can go on or release it.
/// </summary>
public class Message : MonoBehaviour, IPooleableObject
{
    Image img;
    public MESSAGE_TYPE type;

    public bool isShowing;

    void Awake()
    {
        img = GetComponent<Image>();
        img.enabled = false;
    }

    public IPooleableObject Generate()
    {
        GameObject go = GameObject.Instantiate(this.gameObject, LevelSettings.instance.guiManager.transform);
        go.SetActive(false);
        return go.GetComponent<Message>();
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }

    public void ChangeMessage(MESSAGE_TYPE messageType, Sprite sprite, float duration = 1f, float delayInScreen = 1f, float scale = 1f, bool ignoreTimescale = false)
    {
        type = messageType;
        img.enabled = true;
        img.sprite = sprite;
        isShowing = true;
        StartFade(duration, delayInScreen, scale, ignoreTimescale);
    }

    /// <summary>
    /// Fades in while growing to scale over duration; after delayInScreen the fade-out starts, and
    /// its end ends the message.
    /// </summary>
    public void StartFade(float duration, float delayInScreen, float scale, bool ignoreTimescale)
    {
        img.DOFade(1f, duration).SetUpdate(ignoreTimescale).SetEase(Ease.Flash);
        img.DOFade(0f, duration).SetDelay(delayInScreen).OnComplete(this.EndMessage).SetUpdate(ignoreTimescale);
        img.transform.DOScale(scale, duration).SetEase(Ease.OutBack).SetUpdate(ignoreTimescale);
    }

    public void EndMessage()
    {
        isShowing = false;
        img.enabled = false;
    }
}
