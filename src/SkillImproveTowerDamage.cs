/*
 * Skill that turns on the character's particle effect when cast. It ends itself after a fixed 10
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillImproveTowerDamage : Skill {

	public float percentage = 0;

	public override void Init() {
		base.Init ();
	}

	public override void ExecuteSkill() {
		base.ExecuteSkill ();
		LevelSettings.instance.characterController.ActivateParticles ();
		StartCoroutine (WaitForEndSkill ());
	}

	public override void End() {
		base.End();
		LevelSettings.instance.characterController.DeactivateParticles ();
	}

	private IEnumerator WaitForEndSkill() {
		// The skill's length is fixed here rather than read from a field.
		yield return new WaitForSeconds (10);
		End ();
	}
}
