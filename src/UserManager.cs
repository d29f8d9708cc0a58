using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's profile: wallet, energy, player level and stars, the items and the equipment, and
/// in a level the ectoplasm and the quiver. Gold, gems and the chosen bow and bracer live in
/// GameData.userInfo; energy, level and stars in GameManager (PlayerPrefs).
/// </summary>
public class UserManager : MonoBehaviour {

	[Serializable]
	public class ArrowAmount {
		public Arrow arrow;
		public int amount;
	}

	[Serializable]
	public class PlayerLevelItem {
		public ELEMENT_TYPE type;
		public int stars;
	}

	/// <summary>
	/// energy is the energy cap at this level; items unlock with one card at their star count.
	/// </summary>
	[Serializable]
	public class PlayerLevelInfo {
		public int energy;
		public List<PlayerLevelItem> items = new List<PlayerLevelItem>();
	}

	/// <summary>
	/// Every item of each kind, in the order of the equipment and build buttons; the store state
	/// tells which ones the player has.
	/// </summary>
	[Header("Items")]
	public List<Towers> towers = new List<Towers>();
	public List<StrategicObject> strategics = new List<StrategicObject>();
	public List<Bow> bows = new List<Bow>();
	public List<Bracer> bracers = new List<Bracer>();
	public List<ArrowAmount> arrows = new List<ArrowAmount>();
	/// <summary>
	/// The quiver; slot 0 is the default arrow. The inspector value serves the first tutorial battle.
	/// </summary>
	public List<ArrowAmount> selectedArrows = new List<ArrowAmount>();

	[Header("Levels")]
	public PlayerLevelInfo[] playerLevels = new PlayerLevelInfo[0];
	/// <summary>
	/// Total stars at which each player level ends: level n starts at starLevels[n-1].
	/// </summary>
	public int[] starLevels = new int[0];

	[Header("Prices")]
	public int gemsPerEnergy = 2;
	public int goldPerGem = 10;
	public int recoverArrowsCost = 10;
	public float secondsPerEnergy = 600f;

	[HideInInspector] public int level;
	[HideInInspector] public int currentStars;
	[HideInInspector] public GameData.UserInfo userInfo;

	private int ectoplasm;
	private int ectoplasmWave;
	private List<int> arrowsWave = new List<int>();

	public static UserManager instance;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			userInfo = GameManager.instance.GetUserInfo();
			level = GameManager.instance.level;
			currentStars = GameManager.instance.stars;
			// No check saved yet (fresh install): the refill clock starts now.
			if (GameManager.instance.lastEnergyCheck.Equals(default(DateTime))) {
				GameManager.instance.lastEnergyCheck = DateTime.Now;
			}
			// After the tutorial the equipment panel fills the quiver, starting with the default arrow.
			if (GameManager.instance.tutorialDone) {
				selectedArrows.Clear();
			}
		} else {
			Destroy(gameObject);
		}
	}

	void Start() {
		// Arrows unlocked by a card in an earlier session (the store keeps their state) are owned again.
		foreach (StoreElement element in ElementsStore.instance.arrows) {
			if (element.state.Equals(ELEMENT_STATE.UNLOCKED)) AddArrow(element.element.GetComponent<Arrow>());
		}
		RefreshStats();
	}

	/// <summary>
	/// Refills one energy every secondsPerEnergy since GameManager.lastEnergyCheck, up to the cap,
	/// and shows the time to the next one on the top bar.
	/// </summary>
	void Update() {
		PlayerInfoPanel panel = GUIManagerMenu.instance != null ? GUIManagerMenu.instance.playerInfoPanelScript : null;
		if (GetEnergy() >= MaxEnergy()) {
			if (panel != null) panel.DeactivateEnergyTimer();
			return;
		}
		double left = secondsPerEnergy - (DateTime.Now - GameManager.instance.lastEnergyCheck).TotalSeconds;
		if (left <= 0) {
			int gained = 1 + (int)(-left / secondsPerEnergy);
			GameManager.instance.lastEnergyCheck = GameManager.instance.lastEnergyCheck.AddSeconds(gained * secondsPerEnergy);
			GameManager.instance.UpdateEnergyInfo();
			SetEnergy(GetEnergy() + gained, true, false);
		} else if (panel != null) {
			panel.ActivateEnergyTimer();
			panel.timerText.text = TimeSpan.FromSeconds(Math.Ceiling(left)).ToString(@"mm\:ss");
		}
	}

	int MaxEnergy() {
		return playerLevels[level].energy;
	}

	/// <summary>
	/// Top bar and the analytics balances.
	/// </summary>
	void RefreshStats() {
		PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceGold, GetGold());
		PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceGems, GetGems());
		PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceEnergy, GetEnergy());
		PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceEnergyCap, MaxEnergy());
		PersistentDataObject.instance.SetInt(INT_PARAMS.userLevel, level);
		EventsManager.CastChangePlayerStats();
		if (GUIManagerMenu.instance != null) {
			PlayerInfoPanel panel = GUIManagerMenu.instance.playerInfoPanelScript;
			panel.UpdateGoldAmount(GetGold());
			panel.UpdateGemsAmount(GetGems());
			panel.UpdateEnergyAmount(GetEnergy(), MaxEnergy());
		}
	}

	// ---------------------------------------------- Wallet ----------------------------------------------
	public int GetGold() {
		return userInfo.gold;
	}

	public void SetGold(int gold) {
		userInfo.gold = gold;
		RefreshStats();
		GameManager.instance.UpdateGameInfo();
	}

	public void ModifyGold(int amount) {
		SetGold(userInfo.gold + amount);
	}

	public int GetGems() {
		return userInfo.gems;
	}

	public void ModifyGems(int amount) {
		userInfo.gems += amount;
		RefreshStats();
		GameManager.instance.UpdateGameInfo();
	}

	/// <summary>
	/// Gems that buy the given gold, rounded up: 25 gold at 10 gold a gem costs 3 gems.
	/// </summary>
	public int GetGemsPerGold(int gold) {
		return (gold + goldPerGem - 1) / goldPerGem;
	}

	// ---------------------------------------------- Energy ----------------------------------------------
	public int GetEnergy() {
		return GameManager.instance.energy;
	}

	public void ModifyEnergy(int amount) {
		SetEnergy(GetEnergy() + amount, false, true);
	}

	/// <summary>
	/// fromTimer: the refill clock gave this energy and has moved lastEnergyCheck itself; otherwise
	/// a drop from a full bar starts the clock now. overMax: the value may pass the level's cap,
	/// otherwise it is cut to the cap.
	/// </summary>
	public void SetEnergy(int energy, bool fromTimer, bool overMax) {
		if (!overMax && energy > MaxEnergy()) {
			energy = MaxEnergy();
		}
		if (!fromTimer && GetEnergy() >= MaxEnergy() && energy < MaxEnergy()) {
			GameManager.instance.lastEnergyCheck = DateTime.Now;
			GameManager.instance.UpdateEnergyInfo();
		}
		GameManager.instance.UpdateEnergy(energy);
		RefreshStats();
	}

	// ---------------------------------------------- Stars and level ----------------------------------------------
	public void AddStar(int stars) {
		currentStars += stars;
		GameManager.instance.UpdateStars(currentStars);
		while (level + 1 < playerLevels.Length && currentStars >= starLevels[level]) {
			level++;
			GameManager.instance.UpdateLevel(level);
		}
		RefreshStats();
	}

	// ---------------------------------------------- Items ----------------------------------------------
	public void AddArrow(Arrow arrow) {
		if (arrows.Find(a => a.arrow.type.Equals(arrow.type)) == null) {
			ArrowAmount arrowAmount = new ArrowAmount();
			arrowAmount.arrow = arrow;
			arrowAmount.amount = GachaManager.instance.GetArrowUpgrade(arrow.GetComponent<GachaItem>().level, arrow.arrowType).amount;
			arrows.Add(arrowAmount);
		}
	}

	public void AddBow(Bow bow) {
		if (!bows.Contains(bow)) {
			bows.Add(bow);
		}
	}

	public void AddBracer(Bracer bracer) {
		if (!bracers.Contains(bracer)) {
			bracers.Add(bracer);
		}
	}

	/// <summary>
	/// Sets the quiver amount an arrow gets at its card level.
	/// </summary>
	public void UpgradeArrowAmount(Arrow arrow, int amount) {
		foreach (ArrowAmount arrowAmount in arrows) {
			if (arrowAmount.arrow.type.Equals(arrow.type)) {
				arrowAmount.amount = amount;
			}
		}
	}

	public int GetArrowAmount(ELEMENT_TYPE type) {
		ArrowAmount arrowAmount = arrows.Find(a => a.arrow.type.Equals(type));
		return arrowAmount != null ? arrowAmount.amount : 0;
	}

	/// <summary>
	/// A random item of the kind that the player has unlocked (quests), NO_ITEM when there is none.
	/// </summary>
	public ELEMENT_TYPE GetUnlockedArrow() {
		return RandomUnlocked(arrows.ConvertAll(a => a.arrow.type), ElementsStore.instance.GetArrow);
	}

	public ELEMENT_TYPE GetUnlockedBow() {
		return RandomUnlocked(bows.ConvertAll(b => b.type), ElementsStore.instance.GetBow);
	}

	public ELEMENT_TYPE GetUnlockedBracer() {
		// Not the soft leather bracer: it has no skill to use (GUIManager.SetBracer), so its quest could never progress.
		return RandomUnlocked(bracers.ConvertAll(b => b.type).FindAll(t => !t.Equals(ELEMENT_TYPE.BRACER_SOFT_LEATHER)), ElementsStore.instance.GetBracer);
	}

	public ELEMENT_TYPE GetUnlockedTower() {
		return RandomUnlocked(towers.ConvertAll(t => t.type), ElementsStore.instance.GetTower);
	}

	ELEMENT_TYPE RandomUnlocked(List<ELEMENT_TYPE> types, Func<ELEMENT_TYPE, StoreElement> storeElement) {
		List<ELEMENT_TYPE> unlocked = types.FindAll(t => storeElement(t).state.Equals(ELEMENT_STATE.UNLOCKED));
		return unlocked.Count > 0 ? unlocked[UnityEngine.Random.Range(0, unlocked.Count)] : ELEMENT_TYPE.NO_ITEM;
	}

	public int GetSelectedBow() {
		return userInfo.selectedBow;
	}

	public void SetSelectedBow(int index) {
		userInfo.selectedBow = index;
	}

	public int GetSelectedBracer() {
		return userInfo.selectedBracer;
	}

	public void SetSelectedBracer(int index) {
		userInfo.selectedBracer = index;
	}

	// ---------------------------------------------- In a level ----------------------------------------------
	public int GetEctoplasm() {
		return ectoplasm;
	}

	public void SetEctoplasm(int value) {
		ectoplasm = value;
		LevelSettings.instance.guiManager.UpdateEctoplasm(ectoplasm);
	}

	public void ModifyEctoplasm(int amount) {
		SetEctoplasm(ectoplasm + amount);
	}

	/// <summary>
	/// Ectoplasm lost during the wave (strategics used up), given back if the wave fails.
	/// </summary>
	public void UpdateEctoplasmWave(int amount) {
		ectoplasmWave += amount;
	}

	public void RecoverEctoplasmWave() {
		ModifyEctoplasm(ectoplasmWave);
		ectoplasmWave = 0;
	}

	/// <summary>
	/// Called at each construction start: a new wave begins, its quiver amounts are kept for a
	/// failed wave and nothing is lost yet.
	/// </summary>
	public void UpdateSelectedArrowsWave() {
		arrowsWave = selectedArrows.ConvertAll(a => a.amount);
		ectoplasmWave = 0;
	}

	public void RecoverSelectedArrowsWave() {
		for (int i = 0; i < selectedArrows.Count; i++) {
			selectedArrows[i].amount = arrowsWave[i];
		}
		UpdateArrowsHUD();
	}

	/// <summary>
	/// One arrow shot from a quiver slot (slot 0, the default arrow, is never counted).
	/// </summary>
	public void DecreaseArrowAmount(int index) {
		selectedArrows[index].amount--;
		LevelSettings.instance.guiManager.UpdateArrowAmount(index, selectedArrows[index].amount);
		if (index <= 5) {
			PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1Amount + (index - 1), selectedArrows[index].amount);
		}
	}

	/// <summary>
	/// Recovery for gems is offered when it can be paid and some slot is not full.
	/// </summary>
	public bool CanRecoverArrows() {
		if (GetGems() < recoverArrowsCost) {
			return false;
		}
		for (int i = 1; i < selectedArrows.Count; i++) {
			if (selectedArrows[i].amount < GetArrowAmount(selectedArrows[i].arrow.type)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fills every quiver slot again; a later failed wave keeps the filled quiver.
	/// </summary>
	public void RecoverArrows() {
		ModifyGems(-recoverArrowsCost);
		for (int i = 1; i < selectedArrows.Count; i++) {
			selectedArrows[i].amount = GetArrowAmount(selectedArrows[i].arrow.type);
		}
		UpdateArrowsHUD();
		arrowsWave = selectedArrows.ConvertAll(a => a.amount);
	}

	void UpdateArrowsHUD() {
		for (int i = 1; i < selectedArrows.Count; i++) {
			LevelSettings.instance.guiManager.UpdateArrowAmount(i, selectedArrows[i].amount);
		}
	}

	/// <summary>
	/// Towers or strategics: whether the ectoplasm pays for any unlocked one.
	/// </summary>
	public bool CheckPrizes(BaseElementPanel.BASE_TYPE baseType) {
		if (baseType.Equals(BaseElementPanel.BASE_TYPE.TOWER)) {
			return towers.Exists(t => t.prize <= ectoplasm && ElementsStore.instance.GetTower(t.type).state.Equals(ELEMENT_STATE.UNLOCKED));
		}
		return strategics.Exists(s => s.prize <= ectoplasm && ElementsStore.instance.GetStrategic(s.type).state.Equals(ELEMENT_STATE.UNLOCKED));
	}

	/// <summary>
	/// Mission analytics for the quiver (slots 1 to 5) and the equipment, when a level starts.
	/// </summary>
	public void UpdateMissionQuiverSlot() {
		for (int slot = 1; slot <= 5; slot++) {
			int amount = 0;
			string name = string.Empty;
			if (slot < selectedArrows.Count) {
				Arrow arrow = selectedArrows[slot].arrow;
				amount = selectedArrows[slot].amount;
				name = arrow.GetComponent<GachaItem>().level + "-" + arrow.arrowType + "-" + arrow.damage.damageType;
			}
			PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1Amount + (slot - 1), amount);
			PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1StartAmount + (slot - 1), amount);
			PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1StartWaveAmount + (slot - 1), amount);
			PersistentDataObject.instance.SetString(STRING_PARAMS.missionQuiverSlot1Name + (slot - 1), name);
		}
		PersistentDataObject.instance.SetString(STRING_PARAMS.missionEquippedBow, bows[GetSelectedBow()].type.ToString());
		PersistentDataObject.instance.SetString(STRING_PARAMS.missionEquippedBracer, bracers[GetSelectedBracer()].type.ToString());
	}

	/// <summary>
	/// The character died: the continue offer opens.
	/// </summary>
	public void KillPlayer() {
		LevelSettings.instance.guiManager.ActivateVideoPanel();
	}
}
