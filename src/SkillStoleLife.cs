/*
 * Life-stealing variant of the steal skill. It caches the level's character controller in Start
 * and clears its stolen-life counters at the start of each cast.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillStoleLife : SkillStoleFromEnemy {

	private CharacterController characterIA;

	public float percLifeToSteal = 0.3f;
	public float percToPlayer = 0.3f;

	private int totalStolenLife;
	private int currentLifeEffectsArrived;

	protected override void Awake() {
		base.Awake ();
	}

	void Start() {
		characterIA = LevelSettings.instance.characterController;
	}
	
	protected override void InitStole() {
		base.InitStole ();
		// The counters are cleared here because InitStole runs before the steal event is raised on
		// each cast.
		totalStolenLife = 0;
		currentLifeEffectsArrived = 0;
	}

	protected override void StoleFromEnemy(EnemyController enemy) {

	}


}
