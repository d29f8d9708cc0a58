/*
 * Skill that steals from enemies in one synchronous step. It shows the character's particles, runs
 * the InitStole hook, raises the static OnStoleFromEnemy event for subscribers, and then runs
 * EndStole.
 */
using UnityEngine;

using UnityEngine.UI;

public class SkillStoleFromEnemy : Skill {

	public delegate void StoleFromEnemyEvent();
	/// <summary>
	/// The event is static, so its subscribers are shared by every instance of this skill and its
	/// subclasses.
	/// </summary>
	public static event StoleFromEnemyEvent OnStoleFromEnemy;  

	protected int numEnemiesAffected;

	protected virtual void Awake() {
		useGUILayout = false;
	}

	public override void ExecuteSkill() {
		base.ExecuteSkill ();
		LevelSettings.instance.characterController.ActivateParticles ();

		InitStole();

		// Whatever subscribers do happens between InitStole and EndStole in the same call.
		OnStoleFromEnemy();

		EndStole();
	}

	protected virtual void InitStole() {}

	protected virtual void StoleFromEnemy(EnemyController enemyIA) { }

	/// <summary>
	/// Overrides should call this base so the particles are switched off.
	/// </summary>
	protected virtual void EndStole() {

		LevelSettings.instance.characterController.DeactivateParticles (); 	
	}

}
