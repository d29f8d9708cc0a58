/*
 * Shows one map level's details for one difficulty at a time and sends the player either to
 * equipment or to buying energy. PreChargeInfo binds the panel to a level from LevelManager and
 * must run before UpdateInfo, which reads that binding to lock or unlock the medium and hard tabs
 * and rewire their clicks. Tab clicks and both entry points end in ChangeInfoUI. It resets the
 * tabs, records missionClear in PersistentDataObject, fills rewards, enemies and weakness flags
 * through one of the FillInfo methods, and rebuilds the equipment button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectedPanel : MonoBehaviour{
	public Text levelNumberText;
	public Sprite disabledButton;
	public Button closeButton;

	[Header("Easy")]
	public Button easyButton;
	/// <summary>
	/// Cached in Awake from the easy button and disabled while easy is the selected tab, so
	/// easyButtonDummy shows in its place.
	/// </summary>
	Image easyButtonImage;
	/// <summary>
	/// Drawn over the tab, with the On sprite when the tab is selected or with disabledButton when
	/// a medium or hard tab is locked.
	/// </summary>
	public Image easyButtonDummy;
	public Sprite easyButtonOn;
	public Transform easyContainer;
	/// <summary>
	/// Anchors for easyContainer: Normal when the tab is unselected, Down when it is selected or,
	/// for medium and hard, locked.
	/// </summary>
	public Transform easyNormal;
	public Transform easyDown;
	[Header("Medium")]
	public Button mediumButton;
	Image mediumButtonImage;
	public Image mediumButtonDummy;
	public Sprite mediumButtonOn;
	public GameObject mediumStars;
	public GameObject mediumStarsDisabled;
	public Transform mediumContainer;
	public Transform mediumNormal;
	public Transform mediumDown;
	[Header("Hard")]
	public Button hardButton;
	Image hardButtonImage;
	public Image hardButtonDummy;
	public Sprite hardButtonOn;
	public GameObject hardStars;
	public GameObject hardStarsDisabled;
	public Transform hardContainer;
	public Transform hardNormal;
	public Transform hardDown;
	[Header("")]
	public Button[] enemiesButtons;
	Text[] enemiesLevels;
	Image[] enemiesWeakness;
	public Sprite fireWeakSprite;
	public Sprite electricWeakSprite;
	public Sprite iceWeakSprite;
	public Text coinsAmount;
	public Image item;
	public Text itemAmount;
	public Button equipmentButton;
	public Text energyNeeded;
	public Button equipmentButtonDummy;

	[HideInInspector]
	public MapElementButton levelButton;
	/// <summary>
	/// Looked up from LevelManager.levels by levelButton.levelIndex in PreChargeInfo and read by
	/// every other method, so it must be set before UpdateInfo or ChangeInfoUI run.
	/// </summary>
	LevelManager.LevelInfo levelInfo;

	[Header("Sounds")]
	public AudioClip goEquipmentSound;
	public AudioClip changeLevelSound;

	/// <summary>
	/// Runs once, so the close listener is added once; enemiesLevels and enemiesWeakness are sized
	/// to enemiesButtons and match it index for index.
	/// </summary>
	void Awake() {
		closeButton.onClick.AddListener(GUIManagerMenu.instance.CloseLevelSelectedPanel);
		enemiesLevels = new Text[enemiesButtons.Length];
		enemiesWeakness = new Image[enemiesButtons.Length];
		for (int i = 0; i < enemiesButtons.Length; i++) {
			enemiesLevels[i] = enemiesButtons[i].transform.Find("Level").GetComponent<Text>();
			enemiesWeakness[i] = enemiesButtons[i].transform.Find("Weak").GetComponent<Image>();
		}
		easyButtonImage = easyButton.GetComponent<Image>();
		mediumButtonImage = mediumButton.GetComponent<Image>();
		hardButtonImage = hardButton.GetComponent<Image>();
	}

	/// <summary>
	/// Listeners are cleared first because this runs on every refresh and AddListener would
	/// otherwise stack duplicate handlers. Easy is always clickable, medium needs a saved state of
	/// at least EASY_MEDIUM, and hard needs at least COMPLETED. A locked tab shows the disabled
	/// dummy and its container moves to the Down anchor.
	/// </summary>
	public void UpdateInfo(){
		easyButton.onClick.RemoveAllListeners();
		easyButton.onClick.AddListener(()=>{
			SoundManager.instance.PlayClip(changeLevelSound);
			ChangeInfoUI(LevelManager.LEVEL_STATE.EASY);
		});
		mediumButton.onClick.RemoveAllListeners();
		hardButton.onClick.RemoveAllListeners();

		if (levelInfo.levelInfoData.levelState >= LevelManager.LEVEL_STATE.EASY_MEDIUM) {
			mediumButtonImage.enabled = true;
			mediumButtonDummy.sprite = mediumButtonOn;
			mediumButtonDummy.gameObject.SetActive(false);
			mediumStars.SetActive(true);
			mediumStarsDisabled.SetActive(false);
			mediumButton.onClick.AddListener(()=>{
				SoundManager.instance.PlayClip(changeLevelSound);
				ChangeInfoUI(LevelManager.LEVEL_STATE.MEDIUM);
			});
			if (levelInfo.levelInfoData.levelState >= LevelManager.LEVEL_STATE.COMPLETED) {
				hardButtonImage.enabled = true;
				hardButtonDummy.sprite = hardButtonOn;
				hardButtonDummy.gameObject.SetActive(false);
				hardStars.SetActive(true);
				hardStarsDisabled.SetActive(false);
				hardButton.onClick.AddListener(()=>{
					SoundManager.instance.PlayClip(changeLevelSound);
					ChangeInfoUI(LevelManager.LEVEL_STATE.HARD);
				});
			}else{
				hardButtonImage.enabled = false;
				hardButtonDummy.sprite = disabledButton;
				hardButtonDummy.gameObject.SetActive(true);
				hardStars.SetActive(false);
				hardStarsDisabled.SetActive(true);
				hardContainer.position = hardDown.position;
			}
		}else{
			// Below EASY_MEDIUM both medium and hard are locked, so hard is locked here without
			// checking COMPLETED.
			mediumButtonImage.enabled = false;
			mediumButtonDummy.sprite = disabledButton;
			mediumButtonDummy.gameObject.SetActive(true);
			mediumStars.SetActive(false);
			mediumStarsDisabled.SetActive(true);
			mediumContainer.position = mediumDown.position;
			hardButtonImage.enabled = false;
			hardButtonDummy.sprite = disabledButton;
			hardButtonDummy.gameObject.SetActive(true);
			hardStars.SetActive(false);
			hardStarsDisabled.SetActive(true);
			hardContainer.position = hardDown.position;
		}

		// Preselects the enum value after the saved state, except at HARD, where it stays on HARD.
		if(!levelInfo.levelInfoData.levelState.Equals(LevelManager.LEVEL_STATE.HARD))
			ChangeInfoUI(levelInfo.levelInfoData.levelState + 1);
		else
			ChangeInfoUI(levelInfo.levelInfoData.levelState);
	}

	/// <summary>
	/// Binds the panel to a level and shows its default difficulty. With precharge true every
	/// Normal/Down container move in ResetButtons and the FillInfo methods is skipped, so
	/// containers keep their current positions. Tab locks and tab listeners are not touched here
	/// because UpdateInfo is not called.
	/// </summary>
	public void PreChargeInfo(MapElementButton lvlButton, bool precharge = false){
		levelButton = lvlButton;
		levelInfo = LevelManager.instance.levels[lvlButton.levelIndex];
		// levelName is cast to int and shown one-based, so a value of 0 displays as 1.
		levelNumberText.text = ((int)levelInfo.levelInfoData.levelName + 1).ToString();
		if(!levelInfo.levelInfoData.levelState.Equals(LevelManager.LEVEL_STATE.HARD))
			ChangeInfoUI(levelInfo.levelInfoData.levelState + 1, precharge);
		else
			ChangeInfoUI(levelInfo.levelInfoData.levelState, precharge);
	}

	/// <summary>
	/// ResetButtons runs first so the previously selected tab returns to normal before the FillInfo
	/// call highlights the new one.
	/// </summary>
	void ChangeInfoUI(LevelManager.LEVEL_STATE state, bool precharge = false){
		ResetButtons(precharge);
		// missionClear is true only when the chosen difficulty is below the saved state of this
		// panel's level.
		if (!state.Equals(LevelManager.LEVEL_STATE.UNCOMPLETED) && state < levelInfo.levelInfoData.levelState)
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionClear, true);
		else
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionClear, false);


		// UNCOMPLETED shows the easy data and passes EASY on, so equipment opens for easy. Any
		// state not listed here leaves the enemy buttons hidden and the reward and equipment
		// widgets as the previous call set them.
		switch(state){
			case LevelManager.LEVEL_STATE.UNCOMPLETED:
				FillInfoEasy(precharge);
				PrepareEquipmentPanel(LevelManager.LEVEL_STATE.EASY, levelInfo.energyNeeded.easy, levelInfo.itemsReward.easy, levelInfo.coinsReward.easy);
				break;
			case LevelManager.LEVEL_STATE.EASY:
				FillInfoEasy(precharge);
				PrepareEquipmentPanel(state, levelInfo.energyNeeded.easy, levelInfo.itemsReward.easy, levelInfo.coinsReward.easy);
				break;
			case LevelManager.LEVEL_STATE.MEDIUM:
				FillInfoMedium(precharge);
				PrepareEquipmentPanel(state, levelInfo.energyNeeded.medium, levelInfo.itemsReward.medium, levelInfo.coinsReward.medium);
				break;
			case LevelManager.LEVEL_STATE.HARD:
				FillInfoHard(precharge);
				PrepareEquipmentPanel(state, levelInfo.energyNeeded.hard, levelInfo.itemsReward.hard, levelInfo.coinsReward.hard);
				break;
		}
	}

	/// <summary>
	/// The click lambda captures the arguments, so proceeding uses the reward and energy cost of
	/// the difficulty shown when this last ran. For example, a cost of 3 with 5 energy enables the
	/// real button, while with 2 energy the dummy shows and opens the buy-more-energy panel.
	/// </summary>
	void PrepareEquipmentPanel(LevelManager.LEVEL_STATE state, int energyNeeded, LevelManager.ItemReward itemReward, int goldReward) {
		if (energyNeeded <= UserManager.instance.GetEnergy()) {
			equipmentButton.interactable = true;
			equipmentButton.image.enabled = true;
			equipmentButtonDummy.interactable = false;
			equipmentButtonDummy.gameObject.SetActive(false);
			// Cleared because this runs on every difficulty switch; without it one click would
			// fire the handlers of all earlier switches too.
			equipmentButton.onClick.RemoveAllListeners();
			equipmentButton.onClick.AddListener(()=>{
				// Written to LevelManager before the equipment panel opens, replacing the values
				// of any earlier selection.
				LevelManager.instance.currentItemReward = itemReward;
				LevelManager.instance.currentGoldReward = goldReward;
				GUIManagerMenu.instance.OpenEquipmentPanel(levelButton, state, energyNeeded);
				SoundManager.instance.PlayClip(goEquipmentSound);
				// *********************************
				// TUTORIAL : *********** MenuSelectLevel
				// ********************************
				if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP27))
				{
					// Only at tutorial STEP27: records the FTUE step, sends the analytics event,
					// then finishes STEP27 and starts STEP28, in that order.
					PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaEn3Energia);
					AnalyticsManager.instance.FtueStepEvent(false, false, false);
					TutorialManager.instance.FinishStep();
					TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP28);
				}
			});
		}else{
			// Not enough energy, so the real button is hidden and made non-interactable and the
			// dummy takes clicks instead.
			equipmentButton.interactable = false;
			equipmentButton.image.enabled = false;
			equipmentButtonDummy.gameObject.SetActive(true);
			equipmentButtonDummy.interactable = true;
			equipmentButtonDummy.onClick.RemoveAllListeners();
			equipmentButtonDummy.onClick.AddListener(()=>{
				GUIManagerMenu.instance.playerInfoPanelScript.OpenBuyMoreEnergy();
			});
		}
	}

	/// <summary>
	/// Hides every enemy button because the FillInfo methods reactivate only as many as the level
	/// has enemies. Only unlocked tabs get their normal image back; locked tabs keep the disabled
	/// dummy set by UpdateInfo.
	/// </summary>
	void ResetButtons(bool precharge) {
		for (int i = 0; i < enemiesButtons.Length; i++) {
			enemiesButtons[i].gameObject.SetActive(false);
		}
		easyButtonImage.enabled = true;
		easyButtonDummy.gameObject.SetActive(false);
		if(!precharge)
			easyContainer.position = easyNormal.position;
		if (levelInfo.levelInfoData.levelState >= LevelManager.LEVEL_STATE.EASY_MEDIUM) {
			mediumButtonImage.enabled = true;
			mediumButtonDummy.gameObject.SetActive(false);
			if(!precharge)
				mediumContainer.position = mediumNormal.position;
		}
		if (levelInfo.levelInfoData.levelState >= LevelManager.LEVEL_STATE.COMPLETED) {
			hardButtonImage.enabled = true;
			hardButtonDummy.gameObject.SetActive(false);
			if(!precharge)
				hardContainer.position = hardNormal.position;
		}
	}

	/// <summary>
	/// FIRE and ELECTRIC have their own sprites, and every other damage type, including EXPLOSIVE,
	/// STUN and POISON, gets iceWeakSprite.
	/// </summary>
	Sprite GetWeaknessSprite(Damage.DAMAGE_TYPE damage) {
		if (damage.Equals(Damage.DAMAGE_TYPE.FIRE)) {
			return fireWeakSprite;
		} else if (damage.Equals(Damage.DAMAGE_TYPE.ELECTRIC)) {
			return electricWeakSprite;
		} else {
			return iceWeakSprite;
		}
	}

	/// <summary>
	/// Clears all six flags so flags from a previously shown difficulty or level do not remain once
	/// SetWeakness sets the current ones.
	/// </summary>
	void ResetWeaknesses(){
		PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakElectric, false);
		PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakFire, false);
		PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakIce, false);
		PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakExplosion, false);
		PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakPoison, false);
		PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakStun, false);
	}
	/// <summary>
	/// Sets only the flag matching the type, and a type not listed sets nothing. Several enemies
	/// can set several flags, and a repeated type sets the same flag again.
	/// </summary>
	void SetWeakness(Damage.DAMAGE_TYPE type){
		switch (type) {
		case Damage.DAMAGE_TYPE.EXPLOSIVE:
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakExplosion, true);
			break;
		case Damage.DAMAGE_TYPE.FIRE:
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakFire, true);
			break;
		case Damage.DAMAGE_TYPE.ICE:
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakIce, true);
			break;
		case Damage.DAMAGE_TYPE.ELECTRIC:
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakElectric, true);
			break;
		case Damage.DAMAGE_TYPE.STUN:
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakStun, true);
			break;
		case Damage.DAMAGE_TYPE.POISON:
			PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakPoison, true);
			break;
		}
	}

	/// <summary>
	/// Highlights the easy tab and fills coins, item reward, energy cost and enemies with the easy
	/// values; FillInfoMedium and FillInfoHard do the same with their own fields.
	/// </summary>
	void FillInfoEasy(bool precharge){
		coinsAmount.text = levelInfo.coinsReward.easy.ToString();
		easyButtonImage.enabled = false;
		easyButtonDummy.sprite = easyButtonOn;
		easyButtonDummy.gameObject.SetActive(true);
		if(!precharge)
			easyContainer.position = easyDown.position;
		// NO_ITEM hides the reward icon. Otherwise the item's bookIcon is shown, an amount of 0
		// hides the count, and an amount of 3 shows x3.
		if (levelInfo.itemsReward.easy.item.Equals(ELEMENT_TYPE.NO_ITEM))
			item.gameObject.SetActive(false);
		else{
			item.gameObject.SetActive(true);
			item.sprite = ElementsStore.instance.GetElement(levelInfo.itemsReward.easy.item).GetComponent<ItemInfo>().bookIcon;
			if(levelInfo.itemsReward.easy.amount.Equals(0))
				itemAmount.gameObject.SetActive(false);
			else{
				itemAmount.gameObject.SetActive(true);
				itemAmount.text = "x" + levelInfo.itemsReward.easy.amount.ToString();
			}

		}
		energyNeeded.text = levelInfo.energyNeeded.easy.ToString();
		ResetWeaknesses();
		// Besides being displayed, each enemy's easy level is written to the EnemyController on
		// the GameObject that ElementsStore returns. Its sensibleToDamage drives both the weakness
		// icon and the weakness flags.
		for (int i = 0; i < levelInfo.enemies.Count; i++) {
			enemiesButtons[i].gameObject.SetActive(true);
			GameObject element = ElementsStore.instance.GetElement(levelInfo.enemies[i].enemy);
			ItemInfo itemInfo = element.GetComponent<ItemInfo>();
			EnemyController enemyController = element.GetComponent<EnemyController>();
			enemyController.level = levelInfo.enemies[i].levels.easy;
			enemiesButtons[i].image.sprite = itemInfo.bookIcon;
			enemiesLevels[i].text = levelInfo.enemies[i].levels.easy.ToString();
			enemiesWeakness[i].sprite = GetWeaknessSprite(enemyController.sensibleToDamage);
			SetWeakness(enemyController.sensibleToDamage);
		}
	}
	void FillInfoMedium(bool precharge){
		coinsAmount.text = levelInfo.coinsReward.medium.ToString();
		mediumButtonImage.enabled = false;
		mediumButtonDummy.sprite = mediumButtonOn;
		mediumButtonDummy.gameObject.SetActive(true);
		if(!precharge)
			mediumContainer.position = mediumDown.position;
		if (levelInfo.itemsReward.medium.item.Equals(ELEMENT_TYPE.NO_ITEM))
			item.gameObject.SetActive(false);
		else{
			item.gameObject.SetActive(true);
			item.sprite = ElementsStore.instance.GetElement(levelInfo.itemsReward.medium.item).GetComponent<ItemInfo>().bookIcon;
			if(levelInfo.itemsReward.medium.amount.Equals(0))
				itemAmount.gameObject.SetActive(false);
			else{
				itemAmount.gameObject.SetActive(true);
				itemAmount.text = "x" + levelInfo.itemsReward.medium.amount.ToString();
			}
		}
		energyNeeded.text = levelInfo.energyNeeded.medium.ToString();
		ResetWeaknesses();
		for (int i = 0; i < levelInfo.enemies.Count; i++) {
			enemiesButtons[i].gameObject.SetActive(true);
			GameObject element = ElementsStore.instance.GetElement(levelInfo.enemies[i].enemy);
			ItemInfo itemInfo = element.GetComponent<ItemInfo>();
			EnemyController enemyController = element.GetComponent<EnemyController>();
			// Same as the easy case but with the medium level.
			enemyController.level = levelInfo.enemies[i].levels.medium;
			enemiesButtons[i].image.sprite = itemInfo.bookIcon;
			enemiesLevels[i].text = levelInfo.enemies[i].levels.medium.ToString();
			enemiesWeakness[i].sprite = GetWeaknessSprite(enemyController.sensibleToDamage);
			SetWeakness(enemyController.sensibleToDamage);
		}
	}
	void FillInfoHard(bool precharge){
		coinsAmount.text = levelInfo.coinsReward.hard.ToString();
		hardButtonImage.enabled = false;
		hardButtonDummy.sprite = hardButtonOn;
		hardButtonDummy.gameObject.SetActive(true);
		if(!precharge)
			hardContainer.position = hardDown.position;
		if (levelInfo.itemsReward.hard.item.Equals(ELEMENT_TYPE.NO_ITEM))
			item.gameObject.SetActive(false);
		else{
			item.gameObject.SetActive(true);
			item.sprite = ElementsStore.instance.GetElement(levelInfo.itemsReward.hard.item).GetComponent<ItemInfo>().bookIcon;
			if(levelInfo.itemsReward.hard.amount.Equals(0))
				itemAmount.gameObject.SetActive(false);
			else{
				itemAmount.gameObject.SetActive(true);
				itemAmount.text = "x" + levelInfo.itemsReward.hard.amount.ToString();
			}
		}
		energyNeeded.text = levelInfo.energyNeeded.hard.ToString();
		ResetWeaknesses();
		for (int i = 0; i < levelInfo.enemies.Count; i++) {
			enemiesButtons[i].gameObject.SetActive(true);
			GameObject element = ElementsStore.instance.GetElement(levelInfo.enemies[i].enemy);
			ItemInfo itemInfo = element.GetComponent<ItemInfo>();
			EnemyController enemyController = element.GetComponent<EnemyController>();
			// Same as the easy case but with the hard level.
			enemyController.level = levelInfo.enemies[i].levels.hard;
			enemiesButtons[i].image.sprite = itemInfo.bookIcon;
			enemiesLevels[i].text = levelInfo.enemies[i].levels.hard.ToString();
			enemiesWeakness[i].sprite = GetWeaknessSprite(enemyController.sensibleToDamage);
			SetWeakness(enemyController.sensibleToDamage);
		}
	}

}
