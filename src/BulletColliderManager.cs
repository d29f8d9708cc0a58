/*
 * Resolves a projectile's impact: contact during the stage's action phase, or a direct HitAction
 * call, plays a hit effect on the ground below. If no enemies are recorded yet, it then damages
 * every EnemyController root within effectiveRadius on four named layers, deactivates the object
 * and notifies HitEvent subscribers. The hit list only deduplicates enemies inside one damage pass
 * and is emptied after it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletColliderManager : MonoBehaviour {

	public bool deactivateOnHit = true;

	[System.NonSerialized]
	public Damage damage;

	public FX_TYPE fxType;

	List<EnemyController> hittedEnemies = new List<EnemyController> ();

	public float effectiveRadius = .5f;

	int[] hittableLayers;
	Collider[] objectsInRange;

	ParticleSystemManager particleManager;
	int hittableLayersMask;
	ParticleSystem particleSyst;

	[HideInInspector]
	public ELEMENT_TYPE towerType;

	private enum ELayerType {
		TERRAIN,
		HIT
	}

	event System.Action _HitEvent = delegate { };
	public event System.Action HitEvent { 
		add{_HitEvent += value;}
		remove{_HitEvent -= value;}
	}
	public bool HitSomething {
		get {
			return hittedEnemies.Count > 0;
		}
	}

	public void Reset() {
		hittedEnemies.Clear ();
	}

	void Awake() {
		useGUILayout = false;
	}

	void Start() {
		// Layer indices are looked up by name once here, so ApplyDamage relies on Start having run
		// first. Each index sets one bit of the mask; for example, layer 9 adds 1 << 9 = 512.
		hittableLayers = new int[4];
		hittableLayers[0] = LayerMask.NameToLayer ("PotionTerrain");
		hittableLayers[1] = LayerMask.NameToLayer ("HitNormal");
		hittableLayers[2] = LayerMask.NameToLayer ("HitShield");
		hittableLayers[3] = LayerMask.NameToLayer ("Default");

		foreach(int hittableLayer in hittableLayers) {
			hittableLayersMask |= 1 << hittableLayer;
		}

		particleManager = GetComponent<ParticleSystemManager> ();
	}

	void OnDestroy () {
		hittedEnemies.Clear ();
		hittedEnemies = null;
		particleSyst = null;
		damage = null;
		_HitEvent = null;
		hittableLayers = null;
		objectsInRange = null;
		particleManager = null;
	}

	void OnTriggerEnter(Collider other) {
		Utils.Log ("OnTriggerEnterBulletCollider: " + other.name);
		// Contacts are ignored unless the current stage reports that it is in its action phase.
		if (LevelSettings.instance.stageInfo.IsAction())
			HitAction ();
	}

	public void HitAction() {
		Utils.Log ("Hit Action");
		if (particleManager != null)
			particleManager.Stop ();
		FXHitEffect ();

		// ApplyDamage empties hittedEnemies when it ends, so this only skips damage if enemies
		// were recorded since the last clear. When it does not skip, the object is deactivated
		// whatever deactivateOnHit says.
		if (!HitSomething) {
			Utils.Log ("Not hitted something");
			ApplyDamage ();
			gameObject.SetActive (false);

		}
	}

	public void ApplyDamage () {
		Utils.Log ("ApplyDamage");
		// The test uses the projectile's position at the moment of the call and the layer mask
		// built in Start.
		objectsInRange = Physics.OverlapSphere(transform.position, effectiveRadius, hittableLayersMask);
		EnemyController enemyController = null;
		foreach(Collider objectInRange in objectsInRange) {
			// Each collider is mapped to the EnemyController on its hierarchy root, so several
			// colliders of one enemy give one controller, and the Contains check makes that enemy
			// take damage once per pass.
			enemyController = objectInRange.transform.root.GetComponent<EnemyController>();
			if(enemyController != null) {
				if(!hittedEnemies.Contains(enemyController)) {
					Utils.Log("Enemy Hitted By Bullet " + towerType.ToString());
					hittedEnemies.Add(enemyController);
					enemyController.GetDamageNormal(damage, towerType);
				}
			}
		}
		// Emptying the list here means duplicates are filtered only within a single call.
		hittedEnemies.Clear ();
		if (deactivateOnHit == true) {
			Utils.Log ("Desactive On Hit in ApplyDamage");
			gameObject.SetActive(false);
		}
		// Subscribers run even when nothing was in range. The empty default delegate lets this
		// call run when no one has subscribed.
		_HitEvent ();
	}

	void FXHitEffect() {

		// The downward ray is tested against layer index 12 only. The effect plays where the ray
		// lands, or at the projectile's own position if it hits nothing.
		LayerMask groundLayer = 12; 
		RaycastHit rayCastHit;
		Vector3 endPoint = transform.position;
		if (Physics.Raycast (transform.position, Vector3.down, out rayCastHit, float.PositiveInfinity, 1 << (int)groundLayer)) {
			endPoint = rayCastHit.point;
		}
		LevelSettings.instance.fxManager.PlayOneShot (fxType, endPoint);
	}
}
