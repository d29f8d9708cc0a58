/*
 * Shows one damage number as pooled UI text that fades in, rises, then fades out and hides itself.
 * ChangeMessage sets the number, size and colour and starts the DOTween animation. When the
 * fade-out completes, EndMessage clears isShowing, which the manager polls before returning the
 * object to its pool.
 */
using FenvotiaPool;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MessageText : MonoBehaviour,IPooleableObject
{
    Text txt;
    public MESSAGE_TYPE type;

    public bool isShowing;

    public Color criticalColor;

    void Awake()
    {
        txt = GetComponent<Text>();
        txt.enabled = false;
    }

    public IPooleableObject Generate()
    {
        // Clones this object under the GUI manager's transform and leaves it inactive, as a new
        // pooled copy.
        GameObject go = GameObject.Instantiate(this.gameObject, LevelSettings.instance.guiManager.transform);
        go.SetActive(false);
        return go.GetComponent<MessageText>();
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }

    public void ChangeMessage(MESSAGE_TYPE messageType ,int amount, float duration = 1f, float delayInScreen = 1f, bool critical = false, bool ignoreTimescale = false)
    {
        type = messageType;
        GetComponent<Text>().enabled = true;
        txt.text = amount.ToString();
        isShowing = true;
        if (critical)
        {
            // Critical hits use larger text in criticalColor; other hits reset to size 60 and
            // white, since a reused copy may still carry critical styling.
            txt.fontSize = 100;
            txt.color = criticalColor;
        }
        else
        {
            txt.fontSize = 60;
            txt.color = Color.white;
        }
        StartFade(duration, delayInScreen, ignoreTimescale, critical);
    }

    public void StartFade(float duration, float delayInScreen, bool ignoreTimescale, bool critical)
    {
        // Fade-in and a 1-unit rise run over duration; after delayInScreen the fade-out and a rise
        // to 4 units above the start begin. With the manager's 0.3 and 1, the text is fully shown
        // at 0.3 s and EndMessage runs at 1.3 s.
        txt.DOFade(1f, duration).SetUpdate(ignoreTimescale).SetEase(Ease.Flash);
        txt.DOFade(0f, duration).SetDelay(delayInScreen).OnComplete(this.EndMessage).SetUpdate(ignoreTimescale);

        txt.transform.DOMoveY(txt.transform.position.y + 1, duration);
        txt.transform.DOMoveY(txt.transform.position.y + 4, duration).SetDelay(delayInScreen);

        if (critical)
        {
            // Critical hits pop to double size in 0.2 s and return to normal size over the next
            // 0.2 s.
            txt.transform.DOScale(2f, 0.2f).SetEase(Ease.InOutFlash);
            txt.transform.DOScale(1f, 0.2f).SetEase(Ease.InOutFlash).SetDelay(0.2f);
        }
    }

    public void EndMessage()
    {
        isShowing = false;
        txt.enabled = false;
    }
}
