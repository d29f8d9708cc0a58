/*
 * Represents a quest made of a list of quest states. StartQuest rolls a random chest reward,
 * GetCompletedQuests counts the claimed entries, and ClaimQuest opens that chest in the menu and
 * marks this quest claimed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using IxmevoShared;
using DG.Tweening;

public class AllQuestsQuest : MonoBehaviour {
	
	public List<QuestManager.QuestState> quests;
	public GachaManager.CHEST_TYPES chestReward;
	public bool claimed;

	#region methods
	void Awake(){
		quests = new List<QuestManager.QuestState> ();
	}

	public void StartQuest(){
		float chestRoll = Random.Range (0f, 1f);
		claimed = false;


		// Random.Range includes both ends for floats. A roll of 0.05 gives epic, 0.2 gives wooden
		// and 0.8 gives free, so the odds are about 10%, 20% and 70%.
		if (chestRoll <= 0.1f) {
			chestReward = GachaManager.CHEST_TYPES.EPIC_CHEST;
		} else if (chestRoll <= 0.3f) {
			chestReward = GachaManager.CHEST_TYPES.WOODEN_CHEST;
		} else {
			chestReward = GachaManager.CHEST_TYPES.FREE_CHEST;
		}
	}

	public void DestroyQuest(){
		Destroy (gameObject);
	}

	public int GetCompletedQuests(){
		int claimedCount = 0;
		for (int i = 0; i < quests.Count; i++) {
			if (quests [i].claimed) {
				claimedCount++;
			}
		}
		return claimedCount;
	}

	public void ClaimQuest(){
		GUIManagerMenu.instance.OpenChestPanel(chestReward, true, false);
		AnalyticsManager.instance.QuestChest();
		claimed = true;
	}
	#endregion
}
