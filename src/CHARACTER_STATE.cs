/// <summary>
/// WAIT is 0, the state the archer starts in: IsPlayerPrepared is false until READY.
/// </summary>
public enum CHARACTER_STATE {
	WAIT, READY, TENSE, IDLE_TENSE, DISTENSE, TENSING, SHOT_PREPARED, SHOT, PUT_DOWN_ARROW, DEAD, WIN
}
