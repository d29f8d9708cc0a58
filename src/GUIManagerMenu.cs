using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent menu canvas: opens and closes every menu panel, starts a level from the equipment
/// panel and shows the level chest over a won level. The map lives in mainPanel; inventory,
/// equipment and chests cover it, the other panels open over it.
/// </summary>
public class GUIManagerMenu : MonoBehaviour {

	public static GUIManagerMenu instance;

	[Header("Panels")]
	public GameObject menuCamera;
	public GameObject mainPanel;
	public GameObject levelSelectedPanel;
	public GameObject settingsPanel;
	public GameObject rateUsPanel;

	[Header("Scripts")]
	public InventoryPanel inventoryPanelScript;
	public EquipmentPanel equipmentPanelScript;
	public QuestPanel questPanelScript;
	public PlayerInfoPanel playerInfoPanelScript;
	public LevelSelectedPanel levelSelectedPanelScript;
	public LevelUnlockPanel levelUnlockPanelScript;
	public ChestPanel chestPanelScript;
	public ShopPanel shopPanelScript;
	public BuyMorePanel buyMorePanelScript;

	[Header("Main Panel")]
	public GameObject canUpgradeIcon;
	public Text amountUpgrades;
	public GameObject canClaimIcon;
	public Scrollbar scrollbar;

	[Header("Loading")]
	public LoadingScreen loadingScreen;
	public FadeBlack fadeBlack;

	[HideInInspector]
	public ChestUpgradePanel.WORLDS chestUpgradeWorld;

	[Header("Sounds")]
	public AudioClip openPanelSound;
	public AudioClip closeSound;
	public AudioClip backSound;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	public void OpenMainPanel(bool activateCamera) {
		if (activateCamera)
			menuCamera.SetActive(true);
		mainPanel.SetActive(true);
	}

	/// <summary>
	/// Called once a level scene is active: the level's own camera and HUD take over.
	/// </summary>
	public void DeactivateCamera() {
		menuCamera.SetActive(false);
		mainPanel.SetActive(false);
	}

	public void ActivateLoadingScreen() {
		loadingScreen.gameObject.SetActive(true);
	}

	public void ResetPanels() {
		levelSelectedPanel.SetActive(false);
		settingsPanel.SetActive(false);
		rateUsPanel.SetActive(false);
		inventoryPanelScript.gameObject.SetActive(false);
		equipmentPanelScript.gameObject.SetActive(false);
		questPanelScript.gameObject.SetActive(false);
		levelUnlockPanelScript.gameObject.SetActive(false);
		chestPanelScript.gameObject.SetActive(false);
		shopPanelScript.gameObject.SetActive(false);
		buyMorePanelScript.gameObject.SetActive(false);
	}

	public void OpenLevelSelectedPanel(MapElementButton button) {
		SoundManager.instance.PlayClip(openPanelSound);
		levelSelectedPanel.SetActive(true);
		levelSelectedPanelScript.PreChargeInfo(button);
		levelSelectedPanelScript.UpdateInfo();
		// TUTORIAL: the level tapped on STEP26 leads to its details (STEP27).
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP26)) {
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP27);
		}
	}

	public void CloseLevelSelectedPanel() {
		SoundManager.instance.PlayClip(closeSound);
		levelSelectedPanel.SetActive(false);
	}

	/// <summary>
	/// The go-to-battle button starts the level shown in the level panel, at the chosen
	/// difficulty and energy cost.
	/// </summary>
	public void OpenEquipmentPanel(MapElementButton button, LevelManager.LEVEL_STATE state, int energy) {
		levelSelectedPanel.SetActive(false);
		mainPanel.SetActive(false);
		equipmentPanelScript.gameObject.SetActive(true);
		equipmentPanelScript.ShowUI();
		equipmentPanelScript.backButton.onClick.RemoveAllListeners();
		equipmentPanelScript.backButton.onClick.AddListener(CloseEquipmentPanel);
		equipmentPanelScript.goToBattleButton.onClick.RemoveAllListeners();
		equipmentPanelScript.goToBattleButton.onClick.AddListener(() => GoToBattle(button, state, energy));
	}

	public void CloseEquipmentPanel() {
		SoundManager.instance.PlayClip(backSound);
		equipmentPanelScript.HideUI();
		equipmentPanelScript.gameObject.SetActive(false);
		OpenMainPanel(true);
	}

	void GoToBattle(MapElementButton button, LevelManager.LEVEL_STATE state, int energy) {
		// TUTORIAL: going to battle on STEP34 ends the tutorial, so the level loads a real stage.
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP34)) {
			TutorialManager.instance.FinishStep();
		}
		LevelManager.instance.energySelected = energy;
		UserManager.instance.ModifyEnergy(-energy);
		LevelManager.instance.StartLevel(button, state);
	}

	public void OpenInventoryPanel() {
		SoundManager.instance.PlayClip(openPanelSound);
		mainPanel.SetActive(false);
		inventoryPanelScript.gameObject.SetActive(true);
		// TUTORIAL: the inventory opened on STEP21 starts its guided upgrade (STEP22).
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP21)) {
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP22);
		}
	}

	public void HideInventoryPanel() {
		inventoryPanelScript.gameObject.SetActive(false);
	}

	public void OpenQuestsPanel() {
		SoundManager.instance.PlayClip(openPanelSound);
		questPanelScript.gameObject.SetActive(true);
	}

	public void HideQuestsPanel() {
		questPanelScript.gameObject.SetActive(false);
	}

	public void OpenSettingsPanel() {
		SoundManager.instance.PlayClip(openPanelSound);
		settingsPanel.SetActive(true);
	}

	public void CloseSettingsPanel() {
		SoundManager.instance.PlayClip(closeSound);
		settingsPanel.SetActive(false);
	}

	public void OpenLevelUnlockPanel() {
		SoundManager.instance.PlayClip(openPanelSound);
		levelUnlockPanelScript.gameObject.SetActive(true);
		levelUnlockPanelScript.UpdateInfo(UserManager.instance.playerLevels);
	}

	public void CloseLevelUnlockPanel() {
		SoundManager.instance.PlayClip(closeSound);
		levelUnlockPanelScript.gameObject.SetActive(false);
	}

	public void OpenShopPanel(ShopPanel.ZONE zone) {
		SoundManager.instance.PlayClip(openPanelSound);
		shopPanelScript.gameObject.SetActive(true);
		shopPanelScript.ShowZone(zone);
	}

	public void CloseShopPanel() {
		SoundManager.instance.PlayClip(closeSound);
		shopPanelScript.gameObject.SetActive(false);
	}

	public void CloseBuyMore() {
		SoundManager.instance.PlayClip(closeSound);
		buyMorePanelScript.gameObject.SetActive(false);
	}

	public void OpenRateUs() {
		SoundManager.instance.PlayClip(openPanelSound);
		rateUsPanel.SetActive(true);
	}

	public void CloseRateUs() {
		SoundManager.instance.PlayClip(closeSound);
		rateUsPanel.SetActive(false);
	}

	/// <summary>
	/// shopChest: no extra item is offered. hideMainPanel false keeps the panel beneath (the quests
	/// panel for a quest chest), so closing the chest returns there.
	/// </summary>
	public void OpenChestPanel(GachaManager.CHEST_TYPES type, bool shopChest = false, bool hideMainPanel = true) {
		if (hideMainPanel)
			mainPanel.SetActive(false);
		chestPanelScript.gameObject.SetActive(true);
		chestPanelScript.UpdateChestType(type, shopChest);
	}

	/// <summary>
	/// The level chest closes into the menu scene; a menu chest back into the menu.
	/// </summary>
	public void CloseChestPanel() {
		chestPanelScript.gameObject.SetActive(false);
		if (LevelSettings.instance != null)
			GameManager.instance.LoadScene("1_MainMenu");
		else if (!mainPanel.activeSelf)
			OpenMainPanel(true);
	}

	/// <summary>
	/// Claiming a level's reward shows its chest over the level, so the menu camera comes back.
	/// </summary>
	public void ActivateLevelChest() {
		menuCamera.SetActive(true);
		OpenChestPanel(GachaManager.CHEST_TYPES.LEVEL_CHEST);
	}
}
