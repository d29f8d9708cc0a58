/*
 * Keeps one persistent catalogue of map levels and their chests. At startup it merges saved
 * progress into the catalogue and then drives the map buttons and chests from it. Awake claims the
 * singleton and calls LoadLevels, which copies saved states from GameManager and then hands off to
 * PrepareLevels to set up buttons, chests and the progress counter. StartLevel records the chosen
 * level index and difficulty in levelSelected and levelStateSelected before fading to the battle
 * scene. CompleteLevel later reads those same two fields to upgrade the level, unlock the next one
 * and its chest, and move the map scroll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour {

	public enum LEVEL_NAME {
		LVL01,
		LVL02,
		LVL03,
		LVL04,
		LVL05,
		LVL06,
		LVL07,
		LVL08,
		LVL09,
		LVL10,
		LVL11,
		LVL12,
		LVL13,
		LVL14,
		LVL15,
		LVL16,
		LVL17,
		LVL18,
		LVL19,
		LVL20,
		LVL21,
		LVL22,
		LVL23,
		LVL24
	}

	/// <summary>
	/// Values are ordered so that a larger value means more progress (LOCKED 0, UNCOMPLETED 1, EASY
	/// 2, MEDIUM 3, HARD 4), and CompleteLevel relies on this with a greater-than test. EASY_MEDIUM
	/// and COMPLETED are aliases that share the values of EASY and MEDIUM.
	/// </summary>
	public enum LEVEL_STATE {
		LOCKED,
		UNCOMPLETED,
		EASY,
		MEDIUM,
		HARD,
		TRILOGY_EASY, TRILOGY_MEDIUM, TRILOGY_HARD,
		EASY_MEDIUM = EASY, COMPLETED = MEDIUM
	}

	public static LevelManager instance;

	[System.Serializable]
	public class LevelInfo {
		public MapElementButton lvlButton;
		public GameObject stageInfo;
		public GameObject scenario;
		public CharacterPosition characterPosition;
		public GameObject baseElements;
		public LevelInfoData levelInfoData;
		public CoinsLevels coinsReward;
		public ItemLevels itemsReward;
		public EnergyLevels energyNeeded;
		public List<EnemyInfo> enemies;
		public GachaManager.CHEST_TYPES chestType;
		public CHEST_STATE chestState;
	}
	/// <summary>
	/// A level's position in this list is its index for buttons, chests and saved data. LoadLevels
	/// and PrepareLevels index chests with the same i, so chests must have at least as many entries
	/// as this list.
	/// </summary>
	public List<LevelInfo> levels;

	public enum CHEST_STATE {
		LOCKED,
		UNLOCKED,
		OPENED
	}
	[Header("Chests")]
	public List<MapChestButton> chests;
	public Sprite woodenChestSprite;
	public Sprite epicChestSprite;
	public Sprite evilChestSprite;
	public Sprite magicChestSprite;

	[HideInInspector]
	public ItemReward currentItemReward;
	[HideInInspector]
	public int currentGoldReward;

	[HideInInspector]
	public int levelSelected;
	[HideInInspector]
	public int energySelected;
	[HideInInspector]
	public LEVEL_STATE levelStateSelected;

	[System.Serializable]
	public struct CoinsLevels {
		public int easy;
		public int medium;
		public int hard;
	}

	[System.Serializable]
	public struct ItemLevels {
		public ItemReward easy;
		public ItemReward medium;
		public ItemReward hard;
	}

	[System.Serializable]
	public struct ItemReward {
		public ELEMENT_TYPE item;
		public int amount;
	}

	[System.Serializable]
	public struct EnergyLevels {
		public int easy;
		public int medium;
		public int hard;
	}

	[System.Serializable]
	public struct EnemyInfo {
		public ELEMENT_TYPE enemy;
		public EnemyLevels levels;
	}

	[System.Serializable]
	public struct LevelInfoData {
		public LEVEL_NAME levelName;
		public LEVEL_STATE levelState;
	}

	[System.Serializable]
	public struct EnemyLevels {
		public EnemyController.ENEMY_LEVEL easy;
		public EnemyController.ENEMY_LEVEL medium;
		public EnemyController.ENEMY_LEVEL hard;
	}

	void Awake () {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
			LoadLevels ();
		} else {
			Destroy (gameObject);
		}
	}

	private void LoadLevels(){
		List<GameData.LevelInfo> levelsData = GameManager.instance.GetLevelsInfo ();
		// Saved data is merged only when its count matches the configured list. Otherwise the
		// inspector values are kept, and PrepareLevels still runs on them.
		if (levelsData.Count.Equals (levels.Count)) {
			for (int i = 0; i < levels.Count; i++) {
				levels [i].levelInfoData = levelsData [i].levelInfoData;
				levels [i].chestType = levelsData [i].chestType;
				levels [i].chestState = levelsData [i].chestState;
				chests [i].type = levels [i].chestType;
				chests [i].state = levels [i].chestState;
				// A saved item reward is copied only when it is NO_ITEM, which is how
				// CompleteLevel marks a claimed reward. This keeps claimed rewards empty after a
				// restart while unclaimed slots keep their inspector reward.
				if (levelsData [i].itemsReward.easy.item == ELEMENT_TYPE.NO_ITEM) {
					levels [i].itemsReward.easy = levelsData [i].itemsReward.easy;
				}
				if (levelsData [i].itemsReward.medium.item == ELEMENT_TYPE.NO_ITEM) {
					levels [i].itemsReward.medium = levelsData [i].itemsReward.medium;
				}
				if (levelsData [i].itemsReward.hard.item == ELEMENT_TYPE.NO_ITEM) {
					levels [i].itemsReward.hard = levelsData [i].itemsReward.hard;
				}
			}
		}
		PrepareLevels ();
	}

	/// <summary>
	/// Gives each button its index, shows the peon marker on UNCOMPLETED levels and a flag on any
	/// later state, then initialises the matching chest.
	/// </summary>
	private void PrepareLevels(){
		for (int i = 0; i <  levels.Count; i++) {
			levels [i].lvlButton.levelIndex = i;
			if (levels [i].levelInfoData.levelState.Equals (LEVEL_STATE.UNCOMPLETED)) {
				levels [i].lvlButton.ActivatePeon (levels [i].levelInfoData.levelName);
			} else if (!levels [i].levelInfoData.levelState.Equals (LEVEL_STATE.LOCKED)) {
				levels [i].lvlButton.ActivateFlag (levels [i].levelInfoData);
				// The loop runs in order, so the counter ends at one past the last level beyond
				// UNCOMPLETED. For example, levels 0–2 cleared and level 3 uncompleted gives 3.
				// The value is updated and stored once for each such level.
				GameManager.instance.progressLevelsCompleted = (i+1);
				GameManager.instance.UpdateProgressLevelsInfo ();
				PersistentDataObject.instance.SetInt (INT_PARAMS.progressLevelsCompleted, GameManager.instance.progressLevelsCompleted);
			}
			chests[i].type = levels [i].chestType;
			chests[i].state = levels [i].chestState;
			chests [i].InitChest ();
		}
	}

	/// <summary>
	/// Indices past the last level are ignored. Only a LOCKED level becomes UNCOMPLETED, so
	/// replaying an earlier level never resets later progress.
	/// </summary>
	public void UnlockLevel(int nextLevel){
		if (nextLevel < levels.Count) {
			if (levels [nextLevel].levelInfoData.levelState.Equals (LEVEL_STATE.LOCKED)) {
				levels [nextLevel].lvlButton.levelIndex = nextLevel;
				levels [nextLevel].lvlButton.ActivatePeon (levels [nextLevel].levelInfoData.levelName);
				levels [nextLevel].levelInfoData.levelState = LEVEL_STATE.UNCOMPLETED;
			}
		}
	}

	public void CompleteLevel(){
		
		Utils.Log ("CompleteLevel");
		// Before the tutorial is done, progress and unlocking are skipped, and only the chest,
		// analytics and save steps at the end run.
		if (GameManager.instance.tutorialDone) {
			if (!levels [levelSelected].levelInfoData.levelState.Equals (LEVEL_STATE.HARD)) {
				// A level is upgraded and one star awarded only when the played difficulty is
				// higher than the recorded one, and that difficulty's item reward is then marked
				// NO_ITEM as claimed. For example, recorded EASY (2) and played MEDIUM (3)
				// upgrades; replaying EASY changes nothing.
				if (levelStateSelected > levels [levelSelected].levelInfoData.levelState) {
					levels [levelSelected].levelInfoData.levelState = levelStateSelected;
					levels [levelSelected].lvlButton.ActivateFlag (levels [levelSelected].levelInfoData);
					UserManager.instance.AddStar (1);
					switch (levelStateSelected) {
					case LEVEL_STATE.EASY:
						Utils.Log ("EASY");
						levels [levelSelected].itemsReward.easy.item = ELEMENT_TYPE.NO_ITEM;
						break;
					case LEVEL_STATE.MEDIUM:
						Utils.Log ("NORMAL");
						levels [levelSelected].itemsReward.medium.item = ELEMENT_TYPE.NO_ITEM;
						break;
					case LEVEL_STATE.HARD:
						Utils.Log ("HARD");
						levels [levelSelected].itemsReward.hard.item = ELEMENT_TYPE.NO_ITEM;
						break;
					}
				}
			}
			// The next level and this level's chest unlock only while the recorded state equals
			// EASY.
			if (levels [levelSelected].levelInfoData.levelState.Equals (LEVEL_STATE.EASY)) {
				UnlockLevel (levelSelected + 1);
				if (!levels [levelSelected].chestType.Equals (GachaManager.CHEST_TYPES.NO_CHEST)) {
					chests [levelSelected].UnlockChest ();
				}

				// Certain level indices also switch the chest upgrade world and/or move the map
				// scrollbar after a delay. For example, clearing index 5 sets WORLD2 and scrolls
				// to 0.2.
				if (levelSelected == 5) {
					GUIManagerMenu.instance.chestUpgradeWorld = ChestUpgradePanel.WORLDS.WORLD2;
					StartCoroutine (WaitToChangeScroll (0.2f));
				} else if (levelSelected == 9) {
					StartCoroutine (WaitToChangeScroll (0.4f));
				} else if (levelSelected == 11) {
					GUIManagerMenu.instance.chestUpgradeWorld = ChestUpgradePanel.WORLDS.WORLD3;
				} else if (levelSelected == 13) {
					StartCoroutine (WaitToChangeScroll (0.6f));
				} else if (levelSelected == 16) {
					StartCoroutine (WaitToChangeScroll (0.8f));
				} else if (levelSelected == 17) {
					StartCoroutine (WaitToChangeScroll (1f));
				}
			}
		}

		// These steps run on every completion, whether or not progress changed.
		GUIManagerMenu.instance.ActivateLevelChest ();

		AnalyticsManager.instance.MissionCompleted();

		GameManager.instance.UpdateGameInfo();
	}

	/// <summary>
	/// Stores the chosen level and difficulty for CompleteLevel, writes the battle session values,
	/// then hooks the loading screen to the fade event and starts fading toward "2_Level".
	/// </summary>
	public void StartLevel(MapElementButton button, LEVEL_STATE state){

		PersistentDataObject.instance.SetString (STRING_PARAMS.screenNext, SCREENS.batalla.ToString ());
		AnalyticsManager.instance.ScreenChange ();
		PersistentDataObject.instance.SetString (STRING_PARAMS.commonScreen, SCREENS.batalla.ToString ());

		levelSelected = button.levelIndex;
		levelStateSelected = state;

		PersistentDataObject.instance.SetInt(INT_PARAMS.missionLabel, (levelSelected + 1));
		// The difficulty is stored offset by two, so EASY (2) is saved as 0, MEDIUM as 1 and HARD
		// as 2.
		PersistentDataObject.instance.SetInt(INT_PARAMS.missionDifficulty, ((int)state - 2));
		PersistentDataObject.instance.SetBool (BOOL_PARAMS.isTutorial, false);
		PersistentDataObject.instance.SetBool (BOOL_PARAMS.missionContinue, false);
		// A new GUID gives each attempt its own mission id.
		PersistentDataObject.instance.SetString (STRING_PARAMS.missionID, System.Guid.NewGuid ().ToString ());

		UserManager.instance.UpdateMissionQuiverSlot ();
		FadeBlack.OnFadeBlack += new FadeBlack.OnFadeBlackEvent (GUIManagerMenu.instance.ActivateLoadingScreen);
		GUIManagerMenu.instance.loadingScreen.sceneToLoad = "2_Level";
		GUIManagerMenu.instance.fadeBlack.StartFadeBlack ();
		GUIManagerMenu.instance.ResetPanels ();

		AnalyticsManager.instance.MissionStarted ();

	}

	/// <summary>
	/// Waits half a second, then checks once per frame until the main panel is active, so the
	/// scroll value is applied to a visible panel.
	/// </summary>
	IEnumerator WaitToChangeScroll(float scrollValue){
		yield return new WaitForSeconds (0.5f);
		while (!GUIManagerMenu.instance.mainPanel.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame ();
		}
		GUIManagerMenu.instance.scrollbar.value = scrollValue;
		yield break;
	}
}
