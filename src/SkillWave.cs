/*
 * Poison-wave skill that centres a wave effect on the character's ground position. The effect
 * object is created on the first cast and then reused. Each cast restarts it with the configured
 * damage and duration.
 */
using UnityEngine;

public class SkillWave : Skill {

	public Damage damage;
	public float timeWave = 10;
	public GameObject poisonWaveEffect;
    private GameObject poisonWaveObject;
	private PoisonWave poisonWave;
	private Vector3 pCharacter;
	private bool initFlag;

	// Use this for initialization
	void Start () {
		Transform characterTransform = LevelSettings.instance.characterController.transform;
		// The position is taken once, flattened to y = 0, and not updated for later casts. Start
		// must run before the first cast.
		pCharacter = new Vector3 (characterTransform.position.x, 0, characterTransform.position.z);
	}

	public override void Init() {
        base.Init ();

        poisonWaveObject = Instantiate(poisonWaveEffect, pCharacter, Quaternion.identity);
        poisonWave = poisonWaveObject.GetComponent<PoisonWave>();
        initFlag = true;
	}

	public override void ExecuteSkill () {
		base.ExecuteSkill ();

		// initFlag makes Init, and so the Instantiate call, run only on the first cast; later
		// casts reuse the same PoisonWave.
		if (!initFlag) {
			Init ();
		}

		LevelSettings.instance.characterController.ActivateParticles ();
		// Each cast passes the stored centre, the damage and timeWave (10 s by default) to the
		// wave.
		poisonWave.Init (pCharacter, damage, timeWave);
	}
}
