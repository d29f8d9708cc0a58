/// <summary>
/// Keys of the analytics numbers kept in PersistentDataObject.
/// </summary>
public enum INT_PARAMS {
	/// <summary>
	/// Members take implicit values from 0 in declaration order, so commonABTesting is 0 and
	/// inserting a member shifts the number of every member after it.
	/// </summary>
	commonABTesting, commonTotalVideos, ftueStepNumber, userLevel, userXP, progressLevelsCompleted,
	resourceBalanceGold, resourceBalanceGems, resourceBalanceEnergy, resourceBalanceEnergyCap,
	productAmount, productCost, towerCost, towerPower, intentos, flechasFallidas, zombiesTotales, zombiesMatadosConFlecha,
	HITS, SKULLSHOTS, WAVE_HITS, WAVE_SKULLSHOTS,
	missionLabel, missionDifficulty, missionTotalWaves, missionLastWave, missionBracer, missionBasicArrows,
	missionShots, missionHits,
	/// <summary>
	/// Each quiver group holds five keys, slots 1 to 5 in order, matching the five slot name keys
	/// in STRING_PARAMS.
	/// </summary>
	missionQuiverSlot1Amount, missionQuiverSlot2Amount, missionQuiverSlot3Amount, missionQuiverSlot4Amount, missionQuiverSlot5Amount,
	missionQuiverSlot1StartAmount, missionQuiverSlot2StartAmount, missionQuiverSlot3StartAmount,
	missionQuiverSlot4StartAmount, missionQuiverSlot5StartAmount,
	missionQuiverSlot1StartWaveAmount, missionQuiverSlot2StartWaveAmount, missionQuiverSlot3StartWaveAmount,
	missionQuiverSlot4StartWaveAmount, missionQuiverSlot5StartWaveAmount,
	/// <summary>
	/// The wave keys are separate members from the mission-level keys with similar names (shots,
	/// hits, basic arrows, bracer).
	/// </summary>
	missionWave, missionWaveStart, missionWaveEnemyArmySize, missionWaveShots, missionWaveHits, missionWaveSkullshots,
	missionWaveBasicArrows, missionWaveBracer,
	missionWaveBuildingMaterials, missionWaveBuildingMaterialsAvailable, missionWaveBuildingMaterialsSpare
}
