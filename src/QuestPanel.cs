/*
 * Drives a quest screen with one summary slot at index 0, for the whole quest set and its chest
 * reward, followed by one slot per active quest, where slot i shows QuestManager.activeQuests[i -
 * 1]. Each time the panel is enabled it checks whether finished quests may be reset, then redraws
 * every slot. When a reset is not yet due, a coroutine counts down to
 * QuestManager.nextTimeToReload once per second and resets the quests when it reaches zero. Claim
 * and refresh buttons follow each quest's completed and claimed flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestPanel : MonoBehaviour
{
    public GameObject timerParent;
    public Text timerText;

    public Sprite goldIcon;
    public Sprite gemsIcon;
    public Sprite freeChestIcon;
    public Sprite woodenChestIcon;
    public Sprite epicChestIcon;

    public Button backButton;

    /// <summary>
    /// Parallel lists indexed by slot. Index 0 is the summary slot and index i is active quest i -
    /// 1, so every list needs at least backQuests.Count entries.
    /// </summary>
    [Header("Quests")]
    public List<GameObject> backQuests;
    public List<LocalizedCombinedAsset> questNames;
    public List <Text> questNamesTexts;
    public List<Text> fillTexts;
    public List<Image> fillAmounts;
    public List<Image> icons;
    public List<Text> amounts;
    public List<Button> claimButtons;
    public List<Button> refreshButtons;
    public List<Text> claimTexts;
    public List<Text> completeTexts;
    public List<Image> blockers;

    private void Awake()
    {
        backButton.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayClip(GUIManagerMenu.instance.backSound, false);

            GUIManagerMenu.instance.HideQuestsPanel();
        });
    }

    /// <summary>
    /// Hides the timer first so that only the not-yet-due branch of CheckIfReloadQuests shows it.
    /// Any reset happens before UpdateInfo draws.
    /// </summary>
    private void OnEnable()
    {
        Utils.Log("Time: " + System.DateTime.Now.ToString());
        timerParent.SetActive(false);
        CheckIfReloadQuests();
        UpdateInfo();
    }
    private void OnDisable()
    {
        StopAllCoroutines();
    }
    /// <summary>
    /// Acts only when questsState is 2; any other state leaves the timer hidden and starts nothing.
    /// Example: last reload at 10:00 and now 14:30 gives 4.5 hours, which is under 6, so the timer
    /// shows and counts toward 16:00.
    /// </summary>
    public void CheckIfReloadQuests()
    {
        System.TimeSpan timeDifference = System.DateTime.Now - GameManager.instance.lastQuestsReload;
        Utils.Log("Time: " + timeDifference);
        if(GameManager.instance.questsState == 2 && timeDifference.TotalHours >= 6)
        {
            Utils.Log("Reload Quests");
            ReloadQuests();
        }
        else if(GameManager.instance.questsState == 2)
        {
            Utils.Log("Cannot Reload Quests");
            timerParent.SetActive(true);
            QuestManager.instance.nextTimeToReload = GameManager.instance.lastQuestsReload.AddHours(6);
            StartCoroutine(CheckTime());
        }
    }
    /// <summary>
    /// Ticks once per second and shows the time left as zero-padded hh:mm:ss, for example 1 h 5 min
    /// 9 s as "01:05:09". Only the Hours component of the TimeSpan is used, so whole days are not
    /// shown.
    /// </summary>
    IEnumerator CheckTime()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            if(System.DateTime.Compare(System.DateTime.Now, QuestManager.instance.nextTimeToReload) < 0)
            {
                System.TimeSpan timeDifference = QuestManager.instance.nextTimeToReload - System.DateTime.Now;

                string hours;
                string minutes;
                string seconds;

                if(timeDifference.Hours < 10)
                {
                    hours = "0" + timeDifference.Hours;
                }
                else
                {
                    hours = timeDifference.Hours.ToString();
                }

                if (timeDifference.Minutes < 10)
                {
                    minutes = "0" + timeDifference.Minutes;
                }
                else
                {
                    minutes = timeDifference.Minutes.ToString();
                }

                if (timeDifference.Seconds < 10)
                {
                    seconds = "0" + timeDifference.Seconds;
                }
                else
                {
                    seconds = timeDifference.Seconds.ToString();
                }

                timerText.text = hours + ":" + minutes + ":" + seconds;
            }
            else
            {
                // When the target time is reached, the display is pinned to zero, the countdown is
                // stopped and the quests are reset.
                timerText.text = "00:00:00";
                StopAllCoroutines();
                ReloadQuests();
            }
        }
    }

    /// <summary>
    /// Also stops every coroutine on this component, which ends the countdown.
    /// </summary>
    public void ReloadQuests()
    {
        timerParent.SetActive(false);
        QuestManager.instance.ResetQuests();
        StopAllCoroutines();
    }

    /// <summary>
    /// Resets the claim indicator before drawing the slots, so it ends up on only if some
    /// completed, unclaimed quest turns it on again, including the summary slot.
    /// </summary>
    public void UpdateInfo()
    {
        GUIManagerMenu.instance.canClaimIcon.SetActive(false);
        UpdateAllQuestInfo();
        // Starts at 1 because slot 0 belongs to UpdateAllQuestInfo.
        for (int i = 1; i < backQuests.Count; i++)
        {
            fillTexts[i].text = QuestManager.instance.activeQuests[i - 1].quest.progress + "/" + QuestManager.instance.activeQuests[i - 1].quest.target;
            // Bar fill is progress divided by target as a float, so 3 of 10 gives 0.3.
            fillAmounts[i].fillAmount = (float)QuestManager.instance.activeQuests[i - 1].quest.progress / (float)QuestManager.instance.activeQuests[i - 1].quest.target;
            QuestManager.REWARD_TYPES type = QuestManager.instance.activeQuests[i - 1].quest.rewardType;
            // Reward types other than gold and gems leave the sprite as it was.
            switch(type)
            {
                case QuestManager.REWARD_TYPES.GOLD:
                    icons[i].sprite = goldIcon;
                    break;
                case QuestManager.REWARD_TYPES.GEMS:
                    icons[i].sprite = gemsIcon;
                    break;
            }
            // The label is built from two localization keys: the quest type name and the object
            // name of the quest's item.
            questNames[i].firstLocalizedKey = QuestManager.instance.activeQuests[i - 1].quest.questType.ToString();
            questNames[i].secondLocalizedKey = ElementsStore.instance.GetElement(QuestManager.instance.activeQuests[i - 1].quest.itemType).GetComponent<ItemInfo>().objectName;
            questNames[i].UpdateText();
            amounts[i].text = "x" + QuestManager.instance.activeQuests[i - 1].quest.rewardAmount.ToString();
            if (QuestManager.instance.activeQuests[i - 1].completed)
            {
                if (!QuestManager.instance.activeQuests[i - 1].claimed)
                {
                    GUIManagerMenu.instance.canClaimIcon.SetActive(true);
                }
                claimButtons[i].interactable = true;
                refreshButtons[i].interactable = false;
                claimTexts[i].color = Color.white;
            }
            else
            {
                claimButtons[i].interactable = false;
                refreshButtons[i].interactable = true;
                claimTexts[i].color = Color.grey;
            }

            // A claimed quest shows its blocker and its complete text instead of the claim and
            // refresh buttons.
            bool claimed = QuestManager.instance.activeQuests[i - 1].claimed;

            
                blockers[i].gameObject.SetActive(claimed);
                completeTexts[i].gameObject.SetActive(claimed);
                claimButtons[i].gameObject.SetActive(!claimed);
                refreshButtons[i].gameObject.SetActive(!claimed);

                //Refresh
                if(!AdsManager.isAdAvai())
                {
                    refreshButtons[i].gameObject.SetActive(false);
                }
        }
    }

    /// <summary>
    /// Fills slot 0 from the number of completed quests out of all quests, for example 2 of 5 shows
    /// "2/5" and fills 0.4. Chest types without a case keep the previous icon.
    /// </summary>
    void UpdateAllQuestInfo()
    {
        fillTexts[0].text = QuestManager.instance.allQuests.GetCompletedQuests() + "/" + QuestManager.instance.allQuests.quests.Count;
        fillAmounts[0].fillAmount = (float)QuestManager.instance.allQuests.GetCompletedQuests() / (float)QuestManager.instance.allQuests.quests.Count;
        GachaManager.CHEST_TYPES type = QuestManager.instance.allQuests.chestReward;
        switch(type)
        {
            case GachaManager.CHEST_TYPES.FREE_CHEST:
                icons[0].sprite = freeChestIcon;
                break;
            case GachaManager.CHEST_TYPES.WOODEN_CHEST:
                icons[0].sprite = woodenChestIcon;
                break;
            case GachaManager.CHEST_TYPES.EPIC_CHEST:
                icons[0].sprite = epicChestIcon;
                break;
        }
        // Slot 0 has no reward amount text and no refresh button.
        amounts[0].gameObject.SetActive(false);
        
        if (QuestManager.instance.allQuests.GetCompletedQuests() >= QuestManager.instance.allQuests.quests.Count)
        {
            if (!QuestManager.instance.allQuests.claimed)
            {
                GUIManagerMenu.instance.canClaimIcon.SetActive(true);
            }
            claimButtons[0].interactable = true;
            claimTexts[0].color = Color.white;
        }
        else
        {
            claimButtons[0].interactable = false;
            claimTexts[0].color = Color.grey;
        }

        bool claimed = QuestManager.instance.allQuests.claimed;

        
            blockers[0].gameObject.SetActive(claimed);
            completeTexts[0].gameObject.SetActive(claimed);
            claimButtons[0].gameObject.SetActive(!claimed);
            refreshButtons[0].gameObject.SetActive(false);
    }
    /// <summary>
    /// Passes the index to QuestManager unchanged, unlike CompleteQuest, which adds 1 to skip the
    /// summary slot.
    /// </summary>
    public void ClaimReward(int index)
    {
        // Interstitial al reclamar recompensa de quest
        AdsManager.showInterAd1();


        QuestManager.instance.ClaimReward(index);
    }

    /// <summary>
    /// Index is the active quest's position; the + 1 maps it to its slot. The slot's current name,
    /// fill text and fill amount go to the in-level quest popup.
    /// </summary>
    public void CompleteQuest(int index)
    {
        LevelSettings.instance.guiManager.popUpQuestScript.AddQuest(questNamesTexts[index+1].text, fillTexts[index+1].text, fillAmounts[index+1].fillAmount);
    }
}
