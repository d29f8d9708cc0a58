/*
 * Lists the star-count unlock rewards of all player levels and grants the ones the player has
 * reached. Awake hides every row and fills them once with icons and names, and later calls refresh
 * progress only. One shared index fills rows in order across all levels, so items needs a row for
 * every reward in total.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelUnlockPanel : MonoBehaviour {
	public Button closeButton;
	public List<LevelUnlockContainer> items;
	void Awake() {
		closeButton.onClick.AddListener(GUIManagerMenu.instance.CloseLevelUnlockPanel);

		for (int i = 0; i < items.Count; i++) {
			items[i].gameObject.SetActive(false);
		}
		UpdateInfo(UserManager.instance.playerLevels, true);
	}

	public void UpdateInfo(UserManager.PlayerLevelInfo[] playerLevelsInfo, bool loadIcons = false) {
		int index = 0;
		for (int levelIndex = 0; levelIndex < playerLevelsInfo.Length; levelIndex++) {

				// Thresholds build on the previous level: a reward's stars are added to starLevels
				// of the level before, or to 0 for the first level.
				int starsExceded = 0;
				if (levelIndex > 0) {
					starsExceded = UserManager.instance.starLevels[levelIndex-1];
				}
			for (int rewardIndex = 0; rewardIndex < playerLevelsInfo[levelIndex].items.Count; rewardIndex++) {
				if (loadIcons) {
					ItemInfo itemInfo = ElementsStore.instance.GetElement(playerLevelsInfo[levelIndex].items[rewardIndex].type).GetComponent<ItemInfo>();
					items[index].icon.sprite = itemInfo.gameIcon;
					items[index].text.localizedKey = itemInfo.objectName;
					items[index].text.UpdateText();
				}
				// For example, 12 current stars, a reward needing 5 and a previous starLevels of
				// 10 give a threshold of 15, a fill of 0.8 and the text 12/15.
				float fill = (float)UserManager.instance.currentStars / (float)(playerLevelsInfo[levelIndex].items[rewardIndex].stars + starsExceded);
				// When reached, the bar is clamped to 1, and the element gets one card and
				// GameManager refreshes only while IsElementLocked reports it locked.
				if (fill >= 1) {
					items[index].progression.gameObject.SetActive(false);
					items[index].unlockedText.gameObject.SetActive(true);
					fill = 1;
					if (ElementsStore.instance.IsElementLocked(playerLevelsInfo[levelIndex].items[rewardIndex].type)) {
						GameObject unlockedElement = ElementsStore.instance.CanUnlockElement(playerLevelsInfo[levelIndex].items[rewardIndex].type);
						unlockedElement.GetComponent<GachaItem>().AddCards(1);
						GameManager.instance.UpdateGameInfo();
					}
				} else {
					items[index].progression.gameObject.SetActive(true);
					items[index].unlockedText.gameObject.SetActive(false);
					items[index].progression.text = UserManager.instance.currentStars + "/" + (playerLevelsInfo[levelIndex].items[rewardIndex].stars + starsExceded);
				}
				items[index].fill.fillAmount = fill;
				items[index].gameObject.SetActive(true);
				index++;
			}
		}
	}
}
