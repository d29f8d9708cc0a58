/*
 * Each public method names an event and passes one or more key arrays to Send, which reads each
 * key's current value from PersistentDataObject and appends it to one log line. The shared arrays
 * below keep related events consistent: mission start, completion and abandonment all lead with
 * Mission, then add Loadout or Result. FtueStepEvent also reads the saved tutorial step back into
 * GameManager and ends the tutorial at its final step.
 */
using System.Collections.Generic;

/// <summary>
/// Sends the game's analytics events. Each event is built from the PersistentDataObject values its
/// callers set just before, and is reported through Utils.Log as "Analytics: Event key=value ...".
/// Reached only through instance, so no scene object carries it.
/// </summary>
public class AnalyticsManager {
	/// <summary>
	/// Created on the class's first use, so instance is never null.
	/// </summary>
	public static AnalyticsManager instance = new AnalyticsManager();

	/// <summary>
	/// Key order here is the order of the key=value pairs in the line. Every entry must be a
	/// STRING_PARAMS, INT_PARAMS or BOOL_PARAMS, because Send casts anything else to BOOL_PARAMS.
	/// </summary>
	static readonly object[] Mission = { STRING_PARAMS.missionID, INT_PARAMS.missionLabel, INT_PARAMS.missionDifficulty,
		BOOL_PARAMS.isTutorial, BOOL_PARAMS.missionClear, BOOL_PARAMS.missionContinue };
	static readonly object[] Loadout = { STRING_PARAMS.missionEquippedBow, STRING_PARAMS.missionEquippedBracer,
		STRING_PARAMS.missionQuiverSlot1Name, STRING_PARAMS.missionQuiverSlot2Name, STRING_PARAMS.missionQuiverSlot3Name,
		STRING_PARAMS.missionQuiverSlot4Name, STRING_PARAMS.missionQuiverSlot5Name,
		INT_PARAMS.missionQuiverSlot1StartAmount, INT_PARAMS.missionQuiverSlot2StartAmount, INT_PARAMS.missionQuiverSlot3StartAmount,
		INT_PARAMS.missionQuiverSlot4StartAmount, INT_PARAMS.missionQuiverSlot5StartAmount,
		BOOL_PARAMS.missionEnemiesWeakFire, BOOL_PARAMS.missionEnemiesWeakElectric, BOOL_PARAMS.missionEnemiesWeakExplosion,
		BOOL_PARAMS.missionEnemiesWeakIce, BOOL_PARAMS.missionEnemiesWeakPoison, BOOL_PARAMS.missionEnemiesWeakStun };
	/// <summary>
	/// Shared by MissionCompleted and MissionAbandoned.
	/// </summary>
	static readonly object[] Result = { INT_PARAMS.missionTotalWaves, INT_PARAMS.missionLastWave, INT_PARAMS.missionShots,
		INT_PARAMS.HITS, INT_PARAMS.SKULLSHOTS, INT_PARAMS.missionBasicArrows, INT_PARAMS.missionBracer,
		INT_PARAMS.missionQuiverSlot1Amount, INT_PARAMS.missionQuiverSlot2Amount, INT_PARAMS.missionQuiverSlot3Amount,
		INT_PARAMS.missionQuiverSlot4Amount, INT_PARAMS.missionQuiverSlot5Amount };
	/// <summary>
	/// Figures sent when a wave starts; WaveResult carries the same wave's outcome.
	/// </summary>
	static readonly object[] Wave = { STRING_PARAMS.missionID, INT_PARAMS.missionWave, INT_PARAMS.missionWaveEnemyArmySize,
		INT_PARAMS.missionWaveBuildingMaterials, INT_PARAMS.missionWaveBuildingMaterialsAvailable, INT_PARAMS.missionWaveBuildingMaterialsSpare,
		INT_PARAMS.missionQuiverSlot1StartWaveAmount, INT_PARAMS.missionQuiverSlot2StartWaveAmount, INT_PARAMS.missionQuiverSlot3StartWaveAmount,
		INT_PARAMS.missionQuiverSlot4StartWaveAmount, INT_PARAMS.missionQuiverSlot5StartWaveAmount };
	static readonly object[] WaveResult = { STRING_PARAMS.missionID, INT_PARAMS.missionWave, INT_PARAMS.missionWaveShots,
		INT_PARAMS.WAVE_HITS, INT_PARAMS.WAVE_SKULLSHOTS, INT_PARAMS.missionWaveBasicArrows, INT_PARAMS.missionWaveBracer };
	/// <summary>
	/// Used by BuyEnergy, ItemUnlocked and ItemUpgraded.
	/// </summary>
	static readonly object[] Item = { STRING_PARAMS.itemType, STRING_PARAMS.itemName };
	/// <summary>
	/// Used by both TowerConstructed and TowerDestroyed.
	/// </summary>
	static readonly object[] Tower = { STRING_PARAMS.towerName, INT_PARAMS.towerPower, INT_PARAMS.towerCost };

	/// <summary>
	/// One line: the event, then key=value for each key; a key never set is left out.
	/// </summary>
	void Send(string name, params object[][] keyLists) {
		PersistentDataObject data = PersistentDataObject.instance;
		string line = "Analytics: " + name;
		foreach (object[] keys in keyLists) {
			foreach (object key in keys) {
				try {
					// The enum type picks the getter. For example, towerPower set to 5 appends "
					// towerPower=5", and a bool appends True or False. The whole piece is built
					// before += runs, so a failed read leaves the line unchanged.
					line += " " + key + "=" + (key is STRING_PARAMS ? data.GetString((STRING_PARAMS)key)
						: key is INT_PARAMS ? data.GetInt((INT_PARAMS)key).ToString() : data.GetBool((BOOL_PARAMS)key).ToString());
				} catch (KeyNotFoundException) { }
			}
		}
		// The whole event goes out as one log call.
		Utils.Log(line);
	}

	/// <summary>
	/// Reports the step just set with SetFtueStep, with the tutorial's tries, the reward taken or
	/// the wave's figures when asked. The step is saved, and the last one, FinFtue, ends the FTUE.
	/// </summary>
	public void FtueStepEvent(bool tries = false, bool reward = false, bool wave = false) {
		// An unrequested group passes an empty array and adds nothing. For example,
		// FtueStepEvent(tries: true) logs step number, step name and intentos only.
		Send("FtueStep", new object[] { INT_PARAMS.ftueStepNumber, STRING_PARAMS.ftueStepName },
			tries ? new object[] { INT_PARAMS.intentos } : new object[0],
			reward ? new object[] { STRING_PARAMS.nombreRecompensa } : new object[0],
			wave ? new object[] { INT_PARAMS.zombiesTotales, INT_PARAMS.zombiesMatadosConFlecha, INT_PARAMS.flechasFallidas } : new object[0]);
		// The step is read after Send, so it reflects the value the caller stored.
		FTUE_STEP_NAME step = PersistentDataObject.instance.GetFtueStep();
		GameManager.instance.ftueStep = (int)step;
		GameManager.instance.UpdateGameStepInfo();
		if (step.Equals(FTUE_STEP_NAME.FinFtue)) {
			// Only the final step ends the tutorial; earlier steps only update GameManager's step
			// info.
			GameManager.instance.FtueDone();
		}
	}

	public void ScreenChange() { Send("ScreenChange", new object[] { STRING_PARAMS.commonScreen, STRING_PARAMS.screenNext }); }
	public void UseGUI() { Send("UseGUI", new object[] { STRING_PARAMS.commonScreen, STRING_PARAMS.guiInteractor }); }
	public void BuyEnergy() { Send("BuyEnergy", Item, new object[] { INT_PARAMS.productAmount, INT_PARAMS.productCost }); }
	public void ItemUnlocked() { Send("ItemUnlocked", Item); }
	public void ItemUpgraded() { Send("ItemUpgraded", Item); }
	/// <summary>
	/// These chest events carry only their name, with no keys.
	/// </summary>
	public void FreeChest() { Send("FreeChest"); }
	public void SkullChest() { Send("SkullChest"); }
	public void MapChest() { Send("MapChest"); }
	public void QuestChest() { Send("QuestChest"); }
	public void QuestChange() { Send("QuestChange", new object[] { STRING_PARAMS.questKey }); }
	public void QuestCompleted() { Send("QuestCompleted", new object[] { STRING_PARAMS.questKey }); }
	/// <summary>
	/// The reward kind is part of the event name, giving "QuestClaimed reward=GEMS questKey=…".
	/// </summary>
	public void QuestClaimed(bool gems) { Send("QuestClaimed reward=" + (gems ? "GEMS" : "GOLD"), new object[] { STRING_PARAMS.questKey, INT_PARAMS.productAmount }); }
	public void TowerConstructed() { Send("TowerConstructed", Tower); }
	public void TowerDestroyed() { Send("TowerDestroyed", Tower); }
	public void MissionStarted() { Send("MissionStarted", Mission, Loadout); }
	public void MissionCompleted() { Send("MissionCompleted", Mission, Result); }
	public void MissionAbandoned() { Send("MissionAbandoned", Mission, Result); }
	public void WaveStarted() { Send("WaveStarted", Wave); }
	public void WaveSuccess() { Send("WaveSuccess", WaveResult); }
	/// <summary>
	/// terminationReason follows the wave results, at the end of the line.
	/// </summary>
	public void WaveFailed() { Send("WaveFailed", WaveResult, new object[] { STRING_PARAMS.terminationReason }); }
}
