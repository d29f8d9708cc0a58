/// <summary>
/// Keys of the analytics flags kept in PersistentDataObject.
/// </summary>
public enum BOOL_PARAMS {
	commonFirstSession, commonJustPaid, isTutorial, missionClear, missionContinue,
	missionEnemiesWeakFire, missionEnemiesWeakElectric, missionEnemiesWeakExplosion,
	missionEnemiesWeakIce, missionEnemiesWeakPoison, missionEnemiesWeakStun
}
