/*
 * Aims and fires the fire tower's catapult. Each update turns the catapult toward the attacked
 * enemy, and once the aim is within angleToShoot degrees and the ball is armed, it asks
 * TowerAnimationFire to play the throw. The animation event then calls ThrowBall, which launches
 * the fireball at the tracked enemy or, if that enemy has gone, at its last recorded position. The
 * throw clears canAttack and canRotate, and the clip's end callback restores them through
 * ResetFireBall and StartRotate.
 */
using UnityEngine;

[RequireComponent(typeof(TowerAnimationFire))]
public class TowerAttackFire : TowerAttack {

	public EnemyController enemyToShot;
	public Transform catapult;
	public GameObject fireBall;
	public Transform fireBallParent;
	public GameObject fireballInstantiated;

	public float speedRotation = 1.0f;
	public float angleToShoot = 5.0f;
	public bool canRotate = true;

	TowerAnimationFire towerFireAnimation;
	ParabolicMove fireBallMover;
	BulletColliderManager bulletColliderManager;

	/// <summary>
	/// Set in RemoveEnemy from the attacked enemy's position, so ThrowBall still has a target after
	/// that enemy leaves.
	/// </summary>
	Vector3 lastPositionOfEnemyOutOfRange;

	/// <summary>
	/// Blocks a new throw from the moment one starts until ResetFireBall re-arms the ball.
	/// </summary>
	bool canAttack = true;

	void Awake() {
		useGUILayout = false;
	}

	public override void Init () {
		CreateFireBall ();
		towerFireAnimation = GetComponent<TowerAnimationFire>();
	}

	public void CreateFireBall () {
		// The ball stays a child of fireBallParent so it moves with the catapult until ThrowBall
		// detaches it.
		fireballInstantiated = Instantiate (fireBall, fireBallParent.position, fireBallParent.rotation);
		fireballInstantiated.transform.parent = fireBallParent;
		fireBallMover = fireballInstantiated.GetComponent<ParabolicMove> ();
		bulletColliderManager = fireballInstantiated.GetComponent<BulletColliderManager> ();
		bulletColliderManager.damage = damage;
		bulletColliderManager.towerType = tower.type;
	}

	/// <summary>
	/// Runs when the throw clip ends and restores parent, pose and hit list before the ball is
	/// shown again.
	/// </summary>
	public void ResetFireBall () {
		fireballInstantiated.transform.parent = fireBallParent;
		fireballInstantiated.transform.position = fireBallParent.position;
		fireballInstantiated.transform.rotation = fireBallParent.rotation;
		bulletColliderManager.Reset ();
		fireballInstantiated.SetActive (true);
		canAttack = true;
		bulletColliderManager.towerType = tower.type;
	}

	protected override void RemoveEnemy (EnemyController deadEnemy) {
		// Losing the attacked enemy clears enemyToShot, and stops the turning clip if the catapult
		// is free to rotate.
		if (deadEnemy == attackedEnemy) {
			enemyToShot = null;
			if(canRotate)
				towerFireAnimation.Stop();
		}
		if (attackedEnemy != null) {
			// The position is read before base.RemoveEnemy runs, while attackedEnemy still refers
			// to the leaving target.
			lastPositionOfEnemyOutOfRange = attackedEnemy.transform.position;
			base.RemoveEnemy (deadEnemy);
		}
	}

	public override void UpdateAction () {
		ClearNullEnemies ();

		// With no active target, only an inactive or dead enemyToShot is dropped, and the catapult
		// keeps its current rotation.
		if (attackedEnemy == null || !attackedEnemy.gameObject.activeSelf) {
			if (enemyToShot != null) {
				if (!enemyToShot.gameObject.activeSelf || enemyToShot.IsDead ()) {
					enemyToShot = null;
				}
			}

		} else {
			// A dead enemy causes retargeting in place of aiming on this update.
			if (enemy.IsDead ()) {
				ClearNullEnemies ();
				UpdateAttackedEnemy();
			} else {
				if (canRotate) {
					// Aiming happens on the horizontal plane. The look rotation is turned 90
					// degrees around Y, matching the -90 degree turn applied to catapult.forward
					// to get the firing direction below.
					Vector3 vectorPivot2Target = attackedEnemy.transform.position - catapult.position;
					vectorPivot2Target.y = 0f;

					Quaternion rot = Quaternion.LookRotation (vectorPivot2Target, Vector3.forward);
					rot.eulerAngles = new Vector3 (0, rot.eulerAngles.y + 90f, 0); 

					Vector3 vectorWhereCatapultIsShooting = Quaternion.AngleAxis (-90f, Vector3.up) * catapult.forward;
					// For example, with angleToShoot at 5, a target 3 degrees off the firing
					// direction allows a throw, while one 10 degrees off keeps the catapult
					// turning.
					float angleCatapult2Target = Vector3.Angle (vectorPivot2Target.normalized, vectorWhereCatapultIsShooting);

					Debug.DrawRay (catapult.position, vectorPivot2Target.normalized * radiusAttack, Color.red);
					Debug.DrawRay (catapult.position, vectorWhereCatapultIsShooting * radiusAttack, Color.cyan);

					if ((Mathf.Abs (angleCatapult2Target) < angleToShoot) && canAttack) {
						if (attackedEnemy == null &&
							enemyToShot != null && !enemyToShot.gameObject.activeSelf) {
							enemyToShot = null;
						} else {
							// enemyToShot and canAttack change only if the throw clip actually
							// starts.
							if(towerFireAnimation.PlayThrowAnimation()) {
								SoundManager.instance.PlayClip (throwSound, false);
								enemyToShot = attackedEnemy;
								canAttack = false;
							}
						}
					} else {
						// catapult.forward is at right angles to the firing direction, so the sign
						// of this dot product picks the turning clip; exactly zero plays neither.
						float dotProduct = Vector3.Dot (vectorPivot2Target.normalized, catapult.forward.normalized);
						if (dotProduct > 0) {
							towerFireAnimation.PlayRotateRight ();
						} else if (dotProduct < 0) {
							towerFireAnimation.PlayRotateLeft ();
						}
					}
					// The catapult eases toward the target by at most speedRotation degrees per
					// second, including on the update where a throw starts.
					catapult.rotation = Quaternion.RotateTowards (catapult.rotation, rot, Time.deltaTime * speedRotation);
				} else {
					if(attackedEnemy == null) {
						enemyToShot = null;
						ClearNullEnemies ();
						StopRotate();
						towerFireAnimation.Stop();
					}
				}
			}
		}
	}

	public void ThrowBall () {

		Utils.Log ("ThrowBall");

		// Only an active ball is launched, but it is detached from its parent either way.
		if (fireballInstantiated.gameObject.activeSelf) {
			Vector3 target;
			// If the tracked enemy went inactive while there is no current target, its position is
			// used once and cleared. If it is still the attacked enemy, its current position is
			// used. Otherwise the position saved by RemoveEnemy is used.
			if(attackedEnemy == null && enemyToShot != null && !enemyToShot.gameObject.activeSelf) {
				Utils.Log ("Disparo a enemigo nuevo");
				target = enemyToShot.transform.position;
				enemyToShot = null;
			} else if(enemyToShot == attackedEnemy && enemyToShot != null) {
				Utils.Log ("Disparo a enemigo que estaba siguiendo");
				target = enemyToShot.transform.position;
			} else {
				Utils.Log ("Disparo a enemigo que se largo!");
				target = lastPositionOfEnemyOutOfRange;
			}
			fireBallMover.Init (target);
		}

		// Detaching lets the ball fly in world space; ResetFireBall parents it again.
		fireballInstantiated.transform.parent = null;
	}

	public void StopRotate() {
		canRotate = false;
	}

	public void StartRotate() {
		canRotate = true;
	}
}
