/*
 * Fires one reusable projectile per tower. Init creates it hidden and gives it the tower's damage
 * and type, Attack places it at the shooter and starts its parabolic flight toward the current
 * target, and the end of the flight calls HitAction to resolve the impact. ResetAttack re-arms
 * this same instance after the impact has deactivated it.
 */
using UnityEngine;

public class TowerAttackBullet : TowerAttack {

	public float timeEffect;

	public Transform shooter;
	public GameObject bulletPrefab;
	GameObject bulletInstantiated;

	Animation towerAnim;

	BulletColliderManager bulletColliderManager;
	ParabolicMove bulletMover;

	void Awake() {
		useGUILayout = false;
	}

	public override void Init () {
		towerAnim = transform.Find ("Model").GetComponent<Animation> ();

		// Only this one instance exists per tower and every Attack reuses it. It holds the same
		// Damage reference as the tower.
		bulletInstantiated = Instantiate (bulletPrefab);
		bulletInstantiated.SetActive (false);
		bulletColliderManager = bulletInstantiated.GetComponent<BulletColliderManager> ();
		bulletColliderManager.damage = damage;
		bulletMover = bulletInstantiated.GetComponent<ParabolicMove> ();
		bulletMover.EndMoveAction += EndMoveAction;
		bulletColliderManager.towerType = tower.type;
	}

	void EndMoveAction () {
		bulletColliderManager.HitAction ();
	}

	public override void ResetAttack () {
		bulletColliderManager.Reset ();
		bulletInstantiated.transform.position = shooter.position;
		bulletInstantiated.SetActive (true);
	}

	public override void Attack () {
		if (!LevelSettings.instance.characterController.IsDead()) {
			Utils.Log ("ACTIVO BULLET");
			if (attackedEnemy != null) {	
				SoundManager.instance.PlayClip (throwSound, false);
				// Attack does not activate the projectile; ResetAttack is the path that makes it
				// active.
				bulletInstantiated.transform.position = shooter.position;
				bulletInstantiated.transform.rotation = shooter.rotation;
				bulletMover.Init (attackedEnemy.transform);
				// The firing clip plays at double speed.
				towerAnim["Ataque_Canon_Bomber"].speed = 2;
				towerAnim.Play ("Ataque_Canon_Bomber");
			}
		}
	}

	void OnDestroy() {
		shooter = null;
		bulletPrefab = null;
		
		// The projectile was created without a parent, so it is destroyed explicitly along with
		// the tower.
		Destroy(bulletInstantiated);
		bulletInstantiated = null;

		towerAnim = null;
		bulletColliderManager = null;
		bulletMover = null;
	}
}
