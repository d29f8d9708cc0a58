/// <summary>
/// Used as an index (TutorialManager blockers, PopUpQuest positions): lists hold one entry per
/// value in this order.
/// </summary>
public enum DEVICE_TYPE { PHONE, LARGE_PHONE, TABLET }
