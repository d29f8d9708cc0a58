/// <summary>
/// Keys of the analytics texts kept in PersistentDataObject.
/// </summary>
public enum STRING_PARAMS {
	clientVersion, transactionServer, commonScreen, screenNext, guiInteractor, customADType,
	ftueStepName, nombreRecompensa, itemType, itemName, towerName, questKey,
	missionID, terminationReason, missionEquippedBow, missionEquippedBracer,
	missionQuiverSlot1Name, missionQuiverSlot2Name, missionQuiverSlot3Name, missionQuiverSlot4Name, missionQuiverSlot5Name
}
