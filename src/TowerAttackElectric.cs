/*
 * Electric tower attack that damages the current enemy directly and every other EnemyController
 * root within radius of it, then shows the explosion and ray effects. UpdateAction runs a cooldown
 * cycle. ResetAttack sets hasAttacked, the next update restarts the timer at timeBetweenAttacks,
 * and when the timer runs out the charge effect plays and an attack is tried.
 */
using System.Collections.Generic;
using UnityEngine;

public class TowerAttackElectric : TowerAttack {
	[Header("Electric Attack")]
	public float attackRayDelay = .2f;
	public TowerAnimationElectric towerAnimationElectric;
	public float radius = 2;

	public override void Attack () {
		// Damage lands attackRayDelay seconds later through Invoke, so the target is checked again
		// in AttackRay.
		if(!LevelSettings.instance.characterController.IsDead())
			Invoke ("AttackRay", attackRayDelay);
	}

	void AttackRay () {

		if (attackedEnemy != null) {
			if (enemy != null) {
				// The primary target takes damage once here, and ApplyDamage lists it in advance
				// so the splash pass skips it.
				enemy.GetDamageNormal (damage, tower.type);
				ApplyDamage (enemy.transform.position);
			}

			towerAnimationElectric.attackedEnemy = enemy;
			towerAnimationElectric.ActiveRay (enemy.transform.position);

			SoundManager.instance.PlayClip (throwSound, false);
		} else {
			enemy = null;
		}
	}

	void ApplyDamage (Vector3 endPoint) {
		Collider[] objectsInRange = Physics.OverlapSphere(endPoint, radius);
		List <EnemyController> hitEnemies = new List<EnemyController> ();
		hitEnemies.Add (enemy);

		towerAnimationElectric.ActiveExplosion (endPoint);

		EnemyController enemyController;
		foreach(Collider objectInRange in objectsInRange) {
			enemyController = objectInRange.transform.root.GetComponent<EnemyController>();
			if(enemyController != null) {
				if(!hitEnemies.Contains(enemyController)) {
					hitEnemies.Add(enemyController);
					enemyController.GetDamageNormal(damage, tower.type);
				}
			}
		}
	}

	/// <summary>
	/// For example, with timeBetweenAttacks at 2, the update after an attack sets the timer to 2
	/// and counts it down through IdleProcess. On the first update at or below 0 the tower charges
	/// and then attacks, or, with no target, calls ResetAttack so the cycle starts over.
	/// </summary>
	public override void UpdateAction () {
		if (hasAttacked) {
			currentTime = timeBetweenAttacks;
			hasAttacked = false;
		} else if (currentTime > 0) {
			currentTime -= Time.deltaTime;
			IdleProcess ();
		} else {
			ClearDeadEnemy ();
			towerAnimationElectric.ActiveCharge ();
			if (attackedEnemy != null) {
				AttackProcess ();
			} else {
				ResetAttack ();
			}
		}
		ClearNullEnemies ();
	}

	public override void ResetAttack () {
		hasAttacked = true;
	}
		
	public override void Init() {}
}
