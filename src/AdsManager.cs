using Fyber;
using UnityEngine;

/// <summary>
/// Shows the ad network's interstitials and reward videos, and hands each video's result to the
/// screen that asked for it.
/// </summary>
public class AdsManager : MonoBehaviour {
	public static AdsManager instance;

	/// <summary>
	/// Set by GUIManager when the continue video timed out: its late result is then ignored.
	/// </summary>
	[HideInInspector]
	public bool cancelVideo;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	public static bool isAdAvai() {
		return Ads.IsVideoAvailable;
	}

	public static void showInterAd1() {
		Ads.ShowInterstitial();
	}

	public static void showInterAd2() {
		Ads.ShowInterstitial();
	}

	/// <summary>
	/// Shows the interstitial placed at that point (victory, pause).
	/// </summary>
	public static void loadAd(AD_POINTS point) {
		Ads.ShowInterstitial();
	}

	/// <summary>
	/// Sets active, or hides, the index-th object named name under root (0: the first).
	/// </summary>
	public static void SetGameObjectActive(GameObject root, string name, int index, bool active) {
		Transform[] found = System.Array.FindAll(root.GetComponentsInChildren<Transform>(true), t => t.gameObject.name == name);
		if (index < found.Length) {
			found[index].gameObject.SetActive(active);
		}
	}

	public void PrepareRewardRequest(AD_TYPES type) {
		Ads.RequestVideo();
	}

	public void RequestReward(AD_TYPES type) {
		cancelVideo = false;
		if (Ads.IsVideoAvailable) {
			Ads.ShowVideo(watched => OnVideoFinished(type, watched));
		} else {
			OnVideoFinished(type, false);
		}
	}

	void OnVideoFinished(AD_TYPES type, bool watched) {
		Utils.Log("Video " + type + (watched ? " watched" : " failed"));
		if (type.Equals(AD_TYPES.CONTINUE_LEVEL) && cancelVideo) {
			return;
		}
		if (watched) {
			GameManager.instance.totalVideos++;
			GameManager.instance.UpdateVideosInfo();
			PersistentDataObject.instance.SetInt(INT_PARAMS.commonTotalVideos, GameManager.instance.totalVideos);
		}
		switch (type) {
		case AD_TYPES.MULTIPLY_GOLD:
		case AD_TYPES.ITEM_EXTRA:
			if (watched) GUIManagerMenu.instance.chestPanelScript.OnVideoSuccess(); else GUIManagerMenu.instance.chestPanelScript.OnVideoFailed();
			break;
		case AD_TYPES.CONTINUE_LEVEL:
			if (watched) LevelSettings.instance.guiManager.OnVideoSuccess(); else LevelSettings.instance.guiManager.OnVideoFailed();
			break;
		case AD_TYPES.REFILL_ENERGY:
			if (watched) GUIManagerMenu.instance.playerInfoPanelScript.RechargeEnergy();
			break;
		case AD_TYPES.CHANGE_QUEST:
			if (watched) QuestManager.instance.ChangeQuest(); else QuestManager.instance.OnVideoFailed();
			break;
		}
	}
}
