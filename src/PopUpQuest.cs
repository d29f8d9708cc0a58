/*
 * Shows queued quest progress pop-ups one at a time. AddQuest only enqueues an entry. A coroutine
 * started in Awake checks the queue every checkTime seconds and shows the next entry when none is
 * on screen. ShowPopUp slides the panel to a device-specific position, and HidePopUp slides it
 * back after delayInScreen. The isShowing flag is cleared only when the return slide ends, so
 * pop-ups never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PopUpQuest : MonoBehaviour {

    public Text questName;
    public Text fillText;
    public Image fillAmount;

    Queue<QuestStatus> quests;
    bool isShowing = false;
    public WaitForSeconds waitTime;
    public float checkTime = 2f;
    public float delayInScreen = 2f;

    Vector3 initPosition;
    public List<Transform> popUpPositions;

    private void Awake()
    {
        initPosition = transform.position;
        // The wait is built once from checkTime, so later changes to checkTime do not change the
        // polling rate.
        waitTime = new WaitForSeconds(checkTime);
        quests = new Queue<QuestStatus>();
        StartCoroutine(CheckQueue());
    }

    IEnumerator CheckQueue ()
    {
        while (true)
        {
            // Shows at most one entry per check. With the defaults, a cycle of 1 second in, 2
            // seconds on screen and 1 second out, plus up to 2 seconds until the next check,
            // spaces pop-ups about 4 to 6 seconds apart.
            if (!isShowing)
            {
                if (quests.Count > 0)
                {
                    ShowPopUp();
                }
            }
            yield return waitTime;
        }
	}

    public void AddQuest(string name, string fillT, float fillA)
    {
        QuestStatus quest = new QuestStatus();
        quest.name = name;
        quest.fillT = fillT;
        quest.fillA = fillA;
        quests.Enqueue(quest);

    }

    void ShowPopUp()
    {
        QuestStatus quest = quests.Dequeue();
        questName.text = quest.name;
        fillText.text = quest.fillT;
        fillAmount.fillAmount = quest.fillA;
        // The device type's integer value indexes popUpPositions, so the list needs one entry per
        // device type in enum order. HidePopUp is chained to run when the slide-in ends.
        transform.DOMove(popUpPositions[(int)GameManager.instance.deviceType].position, 1f, false).SetEase(Ease.OutBack).OnComplete(HidePopUp);
        // The flag is set here, so a check that runs during the slide-in does not dequeue another
        // entry.
        isShowing = true;
    }

    void HidePopUp()
    {
        // The delay keeps the pop-up on screen for delayInScreen seconds before it slides back to
        // where it started.
        transform.DOMove(initPosition, 1f, false).SetDelay(delayInScreen).SetEase(Ease.InBack).OnComplete(() => { isShowing = false; });
    }

    /// <summary>
    /// Holds the title, progress text and fill fraction for one queued pop-up.
    /// </summary>
    public class QuestStatus
    {
        public string name;
        public string fillT;
        public float fillA;
    }
}
