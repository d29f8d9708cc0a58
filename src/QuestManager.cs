/*
 * Keeps the player's three active quests: it picks random quest prefabs without repeats, restores
 * them from saved game data, feeds gameplay events into their progress and pays their rewards.
 * Awake makes a single persistent instance and, once the tutorial is done, either loads saved
 * quests or generates new ones. questMask has one slot per prefab in quests and marks each as in
 * use (1) or free (-1); GenerateNewQuest reads it, while RemoveQuest and ResetQuestMask clear it.
 * activeQuests and allQuests.quests hold the same QuestState objects, so a change to a state shows
 * in both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using Assets.SimpleAndroidNotifications;
using Fyber;
using DG.Tweening;
using System;

/// <summary>
/// Class to control all quests in game. It tooks all quests and give randoms to user. 
/// </summary>
public class QuestManager : MonoBehaviour {

    /// <summary>
    /// All quest of type Quest.
    /// </summary>
    public AllQuestsQuest allQuests;

    /// <summary>
    /// All kind of quest(prefabs). 
    /// </summary>
    public List<Quest> quests;

    /// <summary>
    /// Active quest which user has now.
    /// </summary>
    public List<QuestState> activeQuests;
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static QuestManager instance;

    /// <summary>
    /// Snapshot returned by GameManager.GetQuestsInfo; it is only read inside LoadQuests.
    /// </summary>
    GameData.QuestsInfo questsInfo;

    /// <summary>
    /// Indexed like quests, so slot 2 describes quests[2]; -1 means free and 1 means an active
    /// quest was made from that prefab.
    /// </summary>
    List<int> questMask;

    /// <summary>
    /// Zero-based slot chosen in RefreshQuest and consumed by ChangeQuest; RefreshQuest(2) stores 1
    /// here.
    /// </summary>
    int changeIndex;

    public AudioClip claimQuestSound;

    public enum QUEST_TYPES
    {
        QUEST_ARROWS,
        QUEST_BOWS,
        QUEST_TOWERS,
        QUEST_BRACERS
    }

    public enum REWARD_TYPES
    {
        GOLD,
        GEMS
    }

    [System.Serializable]
    public class QuestState
    {
        public Quest quest;
        public bool completed;
        public bool claimed;
    }

    /// <summary>
    /// Both times are set only when the chest reward is claimed in GiveReward, with
    /// nextTimeToReload six hours after lastReload.
    /// </summary>
    public DateTime lastReload;
    public DateTime nextTimeToReload;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);

            activeQuests = new List<QuestState>();
            // questMask must be sized to quests.Count before any load or generation, because both
            // index it by prefab position.
            questMask = new List<int>();

            for (int i = 0; i < quests.Count; ++i)
            {
                questMask.Add(-1);
            }

            // Before the tutorial ends no quests exist; TutorialDone later builds them through
            // ResetQuests.
            if (GameManager.instance.tutorialDone)
            {
                if (GameManager.instance.canLoadData) {
                    LoadQuests();
                } else {
                    ResetQuests();
                }
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private void ResetQuestMask()
    {
        for (int i = 0; i < quests.Count; ++i)
        {
            questMask[i] = -1;
        }
    }

    public void LoadQuests()
    {
        questsInfo = GameManager.instance.GetQuestsInfo();

        // An empty saved list means nothing was stored, so fresh quests are generated; otherwise
        // at least three saved entries are expected, since entries 0 to 2 are read.
        if (questsInfo.activeQuests.Count > 0)
        {
            ResetQuestMask();
            activeQuests.Clear();
            allQuests.quests.Clear();

            for (int i = 0; i < 3; ++i)
            {
                QuestState questState = new QuestState();
                questState.completed = questsInfo.activeQuests[i].completed;
                questState.claimed = questsInfo.activeQuests[i].claimed;

                int prefabIndex = 0;
                // The last prefab whose questType matches wins; if none matches, prefabIndex stays
                // 0 and quests[0] is used.
                for (int m = 0; m < quests.Count; ++m)
                {
                    if (quests[m].questType == questsInfo.activeQuests[i].questType)
                    {
                        prefabIndex = m;
                    }
                }

                // StartQuest is not called here, so the saved item type, target and progress
                // written below replace the prefab defaults instead of being regenerated.
                questState.quest = GameObject.Instantiate(quests[prefabIndex], transform);
                questMask[prefabIndex] = 1;

                questState.quest.questType = questsInfo.activeQuests[i].questType;
                questState.quest.rewardType = questsInfo.activeQuests[i].rewardType;
                questState.quest.itemType = questsInfo.activeQuests[i].itemType;
                questState.quest.target = questsInfo.activeQuests[i].target;
                questState.quest.progress = questsInfo.activeQuests[i].progress;
                questState.quest.rewardAmount = questsInfo.activeQuests[i].rewardAmount;

                activeQuests.Add(questState);

                // The same QuestState object is shared with allQuests, not a copy.
                allQuests.quests.Add(activeQuests[i]);
            }

            allQuests.chestReward = questsInfo.chestReward;
            allQuests.claimed = questsInfo.claimed;
            GUIManagerMenu.instance.questPanelScript.UpdateInfo();
        }
        else
        {
            ResetQuests();
        }
    }

    public void ResetQuests()
    {

        Utils.Log("RESET QUESTS");

        ResetQuestMask();

        // The old quest objects are destroyed before the lists are cleared, since afterwards they
        // could no longer be reached.
        for (int i = 0; i < activeQuests.Count; ++i)
        {
            activeQuests[i].quest.DestroyQuest();
        }

        activeQuests.Clear();
        allQuests.quests.Clear();

        // activeQuests is empty at this point, so every GenerateNewQuest call takes its append
        // branch and fills slots 0, 1 and 2 in order.
        for (int i = 0; i < 3; ++i)
        {
            GenerateNewQuest(i);
            allQuests.quests.Add(activeQuests[i]);
        }

        allQuests.StartQuest();
        UpdateQuestsInfo();

        // questsState becomes 1 here and 2 after the chest claim in GiveReward.
        GameManager.instance.questsState = 1;
        GameManager.instance.UpdateQuestsState();


    }

    public void GenerateNewQuest(int index)
    {
        int prefabIndex = 0;
        int tries = 0;

        // Random.Range with ints excludes the upper bound, giving 0 to quests.Count - 1; after 500
        // tries the last pick is kept even if its slot is still marked 1.
        do
        {
            ++tries;
            prefabIndex = UnityEngine.Random.Range(0, quests.Count);
        } while (questMask[prefabIndex] != -1 && tries < 500);

        Utils.Log("SELECTED QUEST: " + prefabIndex + " COUNTER: " + tries);

        // An index past the end appends a new state; any other index replaces the quest in that
        // slot.
        if (index >= activeQuests.Count)
        {

            QuestState questState = new QuestState();
            questState.quest = GameObject.Instantiate(quests[prefabIndex], transform);
            questMask[prefabIndex] = 1;
            questState.completed = false;
            questState.claimed = false;
            questState.quest.StartQuest();

            activeQuests.Add(questState);
        }
        else
        {
            // The pick above ran before this call, so the replaced quest's own prefab was still
            // marked in use and is not chosen again unless the 500 tries run out.
            RemoveQuest(index);
            activeQuests[index].quest = GameObject.Instantiate(quests[prefabIndex], transform);
            questMask[prefabIndex] = 1;
            activeQuests[index].completed = false;
            activeQuests[index].claimed = false;
            activeQuests[index].quest.StartQuest();
        }
    }

    public void RemoveQuest(int index)
    {
        // Matching is by questType, so every prefab slot sharing that type is freed.
        for (int i = 0; i < quests.Count; ++i)
        {
            if (activeQuests[index].quest.questType.Equals(quests[i].questType))
            {
                questMask[i] = -1;
            }
        }

        activeQuests[index].quest.DestroyQuest();
    }

    public void RefreshQuest(int index)
    {
        // index is one-based from the quest panel; 0 does nothing here, whereas in GiveReward it
        // means the chest.
        if (index > 0)
        {
            changeIndex = index - 1;
            SoundManager.instance.PlayClip(GUIManagerMenu.instance.openPanelSound, false);

            AdsManager.instance.PrepareRewardRequest(AD_TYPES.CHANGE_QUEST);
            GUIManagerMenu.instance.buyMorePanelScript.OpenBuyItem("REFRESH_QUEST_LABEL", "REFRESH_QUEST_QUESTION", 0);

            GUIManagerMenu.instance.buyMorePanelScript.AddVideoAction(delegate ()
            {
                AdsManager.instance.RequestReward(AD_TYPES.CHANGE_QUEST);
                GUIManagerMenu.instance.CloseBuyMore();
            }, false);

            // The quest type is stored under questKey just before the analytics call, the same
            // order used in CompleteQuest and GiveReward.
            PersistentDataObject.instance.SetString(STRING_PARAMS.questKey, activeQuests[changeIndex].quest.questType.ToString());
            AnalyticsManager.instance.QuestChange();
        }
    }

    /// <summary>
    /// Relies on changeIndex set by an earlier RefreshQuest; without one it replaces slot 0.
    /// </summary>
    public void ChangeQuest()
    {
        GenerateNewQuest(changeIndex);
        GUIManagerMenu.instance.questPanelScript.UpdateInfo();
        GameManager.instance.UpdateGameInfo();
    }

    public void CompleteQuest(Quest quest)
    {
        // Quests are matched by reference, and the loop does not stop at the first match.
        for (int i = 0; i < activeQuests.Count; ++i)
        {
            if (quest == activeQuests[i].quest)
            {
                activeQuests[i].completed = true;
                UpdateQuestsInfo();
                GUIManagerMenu.instance.questPanelScript.CompleteQuest(i);
                PersistentDataObject.instance.SetString(STRING_PARAMS.questKey, activeQuests[i].quest.questType.ToString());
                AnalyticsManager.instance.QuestCompleted();
            }
        }
    }

    public void ClaimReward(int index)
    {
        GiveReward(index);
        GameManager.instance.UpdateGameInfo();
    }

    public void GiveReward(int index)
    {
        SoundManager.instance.PlayClip(claimQuestSound, false);

        // A positive index pays activeQuests[index - 1], so GiveReward(1) pays slot 0; 0 claims
        // the chest reward for the whole set.
        if (index > 0)
        {
            activeQuests[index - 1].claimed = true;
            PersistentDataObject.instance.SetString(STRING_PARAMS.questKey, activeQuests[index - 1].quest.questType.ToString());
            PersistentDataObject.instance.SetInt(INT_PARAMS.productAmount, activeQuests[index - 1].quest.rewardAmount);
            switch (activeQuests[index - 1].quest.rewardType)
            {
                case REWARD_TYPES.GOLD:
                    UserManager.instance.ModifyGold(activeQuests[index - 1].quest.rewardAmount);
                    AnalyticsManager.instance.QuestClaimed(false);
                    break;

                case REWARD_TYPES.GEMS:
                    UserManager.instance.ModifyGems(activeQuests[index - 1].quest.rewardAmount);
                    AnalyticsManager.instance.QuestClaimed(true);
                    break;
            }
        }
        else
        {
            allQuests.ClaimQuest();
            // DateTime.Now is local time; the notification below is scheduled with the same
            // six-hour delay as nextTimeToReload.
            lastReload = System.DateTime.Now;
            GameManager.instance.lastQuestsReload = lastReload;
            GameManager.instance.questsState = 2;
            nextTimeToReload = (lastReload.AddHours(6));

            Utils.Log("ReloadQuests: " + lastReload);
            Utils.Log("NextReload: " + nextTimeToReload);
            // The localized text holds literal backslash-n pairs, which are turned into real line
            // breaks for the notification.
            String body = SmartLocalization.LanguageManager.Instance.GetTextValue("NOTIFICATION_QUESTS").Replace("\\n", "\n");
            TimeSpan notificationTime = new System.TimeSpan(6, 0, 0);
            NotificationManager.SendWithAppIcon(notificationTime, "Skull Towers", body, Color.white, Assets.SimpleAndroidNotifications.Enums.NotificationIcon.IconBlack, true);


            GameManager.instance.UpdateQuestsInfo();
            GameManager.instance.UpdateQuestsState();
            GUIManagerMenu.instance.questPanelScript.CheckIfReloadQuests();
        }

        GUIManagerMenu.instance.questPanelScript.UpdateInfo();
    }

    public void UpdateQuestsInfo()
    {
        GUIManagerMenu.instance.questPanelScript.UpdateInfo();
        GameManager.instance.UpdateGameInfo();
    }

    /// <summary>
    /// Only after the tutorial, and only uncompleted arrow quests gain 1 progress; every matching
    /// quest is advanced, not just the first. The three Cast methods below follow the same rule for
    /// bows, towers and bracers.
    /// </summary>
    public void CastDeadArrow(ELEMENT_TYPE arrow)
    {
        if (GameManager.instance.tutorialDone)
        {
            for (int i = 0; i < activeQuests.Count; ++i)
            {
                if (!activeQuests[i].completed && activeQuests[i].quest.questType.Equals(QUEST_TYPES.QUEST_ARROWS))
                {
                    Utils.Log("QUEST_DEAD_ARROW");
                    activeQuests[i].quest.AddProgression(1, arrow);
                }
            }
        }
    }

    public void CastDeadBow(ELEMENT_TYPE bow)
    {
        if (GameManager.instance.tutorialDone)
        {
            for (int i = 0; i < activeQuests.Count; ++i)
            {
                if (!activeQuests[i].completed && activeQuests[i].quest.questType.Equals(QUEST_TYPES.QUEST_BOWS))
                {
                    Utils.Log("QUEST_DEAD_BOW");
                    activeQuests[i].quest.AddProgression(1, bow);
                }
            }
        }
    }

    public void CastDeadTower(ELEMENT_TYPE tower)
    {
        if (GameManager.instance.tutorialDone)
        {
            for (int i = 0; i < activeQuests.Count; ++i)
            {
                if (!activeQuests[i].completed && activeQuests[i].quest.questType.Equals(QUEST_TYPES.QUEST_TOWERS))
                {
                    Utils.Log("QUEST_DEAD_TOWER");
                    activeQuests[i].quest.AddProgression(1, tower);
                }
            }
        }
    }

    public void CastUseBracer(ELEMENT_TYPE bracer)
    {
        if (GameManager.instance.tutorialDone)
        {
            for (int i = 0; i < activeQuests.Count; ++i)
            {
                if (!activeQuests[i].completed && activeQuests[i].quest.questType.Equals(QUEST_TYPES.QUEST_BRACERS))
                {
                    Utils.Log("QUEST_USE_BRACER");
                    activeQuests[i].quest.AddProgression(1, bracer);
                }
            }
        }
    }

    /// <summary>
    /// Called when the tutorial ends, which Awake skipped, so this builds the first set of quests.
    /// </summary>
    public void TutorialDone()
    {
        ResetQuests();
    }

    public void OnVideoFailed()
    {
        Utils.Log("On Quest Video Failed");
    }
}
