/*
 * A quest component. StartQuest picks a reward (gems with about 20% odds, otherwise gold) and a
 * target from the questProgression row indexed by the user's level. AddProgression then adds to
 * progress, clamps it at that target, reports completion to QuestManager and refreshes the quest
 * info.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using IxmevoShared;
using DG.Tweening;
using System;

public class Quest : MonoBehaviour {

	public QuestManager.QUEST_TYPES questType;
    public ELEMENT_TYPE itemType;
	public List<QuestProgression> questProgression;
	[HideInInspector]public int target;
	[HideInInspector]public QuestManager.REWARD_TYPES rewardType;
	[HideInInspector]public int rewardAmount;
	[HideInInspector]public int progress;
	[HideInInspector]public bool completed;

    float gemsPerc = 0.2f;

	#region methods
	public virtual void StartQuest(){
        // The range includes 1, so a roll of exactly 0.2 still gives gems.
        if (UnityEngine.Random.Range(0f, 1f) <= gemsPerc)
        {
            rewardType = QuestManager.REWARD_TYPES.GEMS;
            // questProgression needs a row for every level the user can reach, because the list
            // indexer throws when the level is at or past Count.
            rewardAmount = questProgression [UserManager.instance.level].gems;
        }
        else
        {
            rewardType = QuestManager.REWARD_TYPES.GOLD;
            rewardAmount = questProgression[UserManager.instance.level].gold;
        }
        target = questProgression [UserManager.instance.level].target;
        Utils.Log("ITEM TYPE: " + itemType);
    }

	public void AddProgression(int amount){
		

		Utils.Log ("ADD_PROGRESSION");
		progress += amount;
		// Clamps progress to the target stored at start and marks completion. CompleteQuest runs
		// again on every later call once the target is reached.
		if (target <= progress) {
			progress = target;
			completed = true;
			QuestManager.instance.CompleteQuest (this);
		}

		QuestManager.instance.UpdateQuestsInfo ();
	}

	/// <summary>
	/// This version ignores type and tower; subclasses override it to filter which events count.
	/// </summary>
	public virtual void AddProgression(int amount, ELEMENT_TYPE type, bool tower = false)
	{	
		AddProgression (amount);
	}

	public void DestroyQuest(){
		Destroy (gameObject);
	}
		
	[Serializable]
	public class QuestProgression{
		public int target;
		public int gold;
		public int gems;
	}
	#endregion

}
