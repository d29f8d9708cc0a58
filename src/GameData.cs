using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The saved game, written by GameManager as JSON. UpdateData gathers it from the managers;
/// LevelManager, ElementsStore, QuestManager and UserManager read their parts back in their Awake,
/// and ApplyData hands the card levels back to the items (GameManager.Start).
/// </summary>
[Serializable]
public class GameData {

	[Serializable]
	public class LevelInfo {
		public LevelManager.LevelInfoData levelInfoData;
		public GachaManager.CHEST_TYPES chestType;
		public LevelManager.CHEST_STATE chestState;
		public LevelManager.ItemLevels itemsReward;
	}

	/// <summary>
	/// One state per ElementsStore entry, in the store's order.
	/// </summary>
	[Serializable]
	public class ElementsStack {
		public List<ELEMENT_STATE> towers = new List<ELEMENT_STATE>();
		public List<ELEMENT_STATE> strategics = new List<ELEMENT_STATE>();
		public List<ELEMENT_STATE> enemies = new List<ELEMENT_STATE>();
		public List<ELEMENT_STATE> bows = new List<ELEMENT_STATE>();
		public List<ELEMENT_STATE> bracers = new List<ELEMENT_STATE>();
		public List<ELEMENT_STATE> arrows = new List<ELEMENT_STATE>();
	}

	/// <summary>
	/// The wallet and the equipment choice. Energy, player level and stars are kept by GameManager
	/// in PlayerPrefs (ENERGY, LEVEL, STARS).
	/// </summary>
	[Serializable]
	public class UserInfo {
		public int gold;
		public int gems;
		public int selectedBow;
		public int selectedBracer;
	}

	[Serializable]
	public class QuestInfo {
		public QuestManager.QUEST_TYPES questType;
		public QuestManager.REWARD_TYPES rewardType;
		public ELEMENT_TYPE itemType;
		public int target;
		public int progress;
		public int rewardAmount;
		public bool completed;
		public bool claimed;
	}

	[Serializable]
	public class QuestsInfo {
		public List<QuestInfo> activeQuests = new List<QuestInfo>();
		public GachaManager.CHEST_TYPES chestReward;
		public bool claimed;
	}

	[Serializable]
	public class ItemGacha {
		public GachaManager.LEVELS level;
		public GachaManager.CardAmountInfo amountInfo;
	}

	public List<LevelInfo> levelsData = new List<LevelInfo>();
	public ElementsStack elementsStore = new ElementsStack();
	public UserInfo userInfo = new UserInfo();
	public QuestsInfo questsData = new QuestsInfo();
	/// <summary>
	/// Card level and count of every store item that carries a GachaItem, in GachaItems() order.
	/// </summary>
	public List<ItemGacha> gachaItems = new List<ItemGacha>();

	public void ClearData() {
		levelsData.Clear();
		elementsStore = new ElementsStack();
		userInfo = new UserInfo();
		questsData = new QuestsInfo();
		gachaItems.Clear();
	}

	public void UpdateData() {
		LevelManager levelManager = LevelManager.instance;
		for (int i = 0; i < levelManager.levels.Count; i++) {
			LevelInfo info = new LevelInfo();
			info.levelInfoData = levelManager.levels[i].levelInfoData;
			info.chestType = levelManager.levels[i].chestType;
			// The map chest keeps its own state once it is unlocked or opened.
			info.chestState = levelManager.chests[i].state;
			info.itemsReward = levelManager.levels[i].itemsReward;
			levelsData.Add(info);
		}

		ElementsStore store = ElementsStore.instance;
		elementsStore.towers = States(store.towers);
		elementsStore.strategics = States(store.strategics);
		elementsStore.enemies = States(store.enemies);
		elementsStore.bows = States(store.bows);
		elementsStore.bracers = States(store.bracers);
		elementsStore.arrows = States(store.arrows);

		userInfo = UserManager.instance.userInfo;

		foreach (QuestManager.QuestState state in QuestManager.instance.activeQuests) {
			QuestInfo quest = new QuestInfo();
			quest.questType = state.quest.questType;
			quest.rewardType = state.quest.rewardType;
			quest.itemType = state.quest.itemType;
			quest.target = state.quest.target;
			quest.progress = state.quest.progress;
			quest.rewardAmount = state.quest.rewardAmount;
			quest.completed = state.completed;
			quest.claimed = state.claimed;
			questsData.activeQuests.Add(quest);
		}
		questsData.chestReward = QuestManager.instance.allQuests.chestReward;
		questsData.claimed = QuestManager.instance.allQuests.claimed;

		foreach (GachaItem item in GachaItems()) {
			ItemGacha itemGacha = new ItemGacha();
			itemGacha.level = item.level;
			itemGacha.amountInfo = item.amountInfo;
			gachaItems.Add(itemGacha);
		}
	}

	/// <summary>
	/// Gives the saved card levels back to the items, which also restores arrow amounts and the
	/// upgradeable-card counters. Skipped when the store holds another number of items.
	/// </summary>
	public void ApplyData() {
		List<GachaItem> items = GachaItems();
		if (items.Count.Equals(gachaItems.Count)) {
			for (int i = 0; i < items.Count; i++) {
				items[i].SetValues(gachaItems[i]);
			}
		}
	}

	static List<ELEMENT_STATE> States(StoreElement[] elements) {
		List<ELEMENT_STATE> states = new List<ELEMENT_STATE>();
		foreach (StoreElement element in elements) {
			states.Add(element.state);
		}
		return states;
	}

	/// <summary>
	/// Store items with cards: towers, strategics, bows, bracers, arrows. The default bow, bracer
	/// and arrow have no GachaItem and are left out.
	/// </summary>
	static List<GachaItem> GachaItems() {
		List<GachaItem> items = new List<GachaItem>();
		ElementsStore store = ElementsStore.instance;
		foreach (StoreElement[] group in new StoreElement[][] { store.towers, store.strategics, store.bows, store.bracers, store.arrows }) {
			foreach (StoreElement element in group) {
				GachaItem item = element.element.GetComponent<GachaItem>();
				if (item != null) {
					items.Add(item);
				}
			}
		}
		return items;
	}
}
