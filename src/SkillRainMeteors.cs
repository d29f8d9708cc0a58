/*
 * Meteor-rain skill that keeps a pool of numElements meteors under a root object parked 50 units
 * up. The root stays inactive between casts. Each shot takes the next unused meteor and places it
 * above and beside the target. It then pushes the meteor toward the target with a random force and
 * spin, and starts a camera shake. Ending waits until every meteor object has gone inactive. It
 * then returns all meteors to the root with zeroed motion and hides the root again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillRainMeteors : SkillRain {

	public bool launch = false;
	public GameObject meteorPrefab;

	private GameObject meteorRoot;
	private Rigidbody[] meteorRigidBodysArray;
	private BulletColliderManager[] meteorColliderManagerArray;
	/// <summary>
	/// Index of the next pool meteor to launch; it is reset to 0 by Init on each cast.
	/// </summary>
	private int meteorIndex = 0;

	public float minForce = 800;
	public float maxForce = 900;

	public float minTorque = 1;
	public float maxTorque = 2;

	public float height = 10;
	public float xOffset = 2;
	public float zOffset = 2;

	private bool shakingCamera;

	void Awake() {
		useGUILayout = false;
	}

	public override void Init() {
		// Showing the root is what makes the pooled meteors visible for this cast.
		base.Init ();
		SetMeteorsActive(true);
		meteorIndex = 0;
	}

	public override void End() {
		base.End ();
		launch = false;

		// A coroutine can only start while the object is active. When inactive, the meteors are
		// reset at once, provided Start has already created the root.
		if (gameObject.activeInHierarchy)
			StartCoroutine (WaitTillAllInactive ());
		else if (meteorRoot)
			ResetPositionAndSetActive ();
	}

	private IEnumerator WaitTillAllInactive() {
		while (true) {
			bool allInactive = true;
			// Every child is checked in each pass, so allInactive is true only when no meteor is
			// still active.
			foreach(Transform transform in meteorRoot.transform) {
				allInactive &= !transform.gameObject.activeInHierarchy;
			}
			// The loop yields before breaking, so the check runs once per frame. An empty root
			// still finishes after a single frame.
			yield return null;
			if (allInactive) { break; }
		}
		ResetPositionAndSetActive ();
	}

	private void ResetPositionAndSetActive() {
		int index = 0;
		// Child order matches the order in which CreateMeteors filled meteorRigidBodysArray, so
		// index pairs each transform with its own rigidbody.
		foreach(Transform transform in meteorRoot.transform) {
			transform.gameObject.transform.localPosition = Vector3.zero;
			ParticleSystem particleSystem = transform.GetComponentInChildren<ParticleSystem> ();
			if (particleSystem != null) {
				particleSystem.time = 0;
				particleSystem.Stop ();
			}
			// Children are re-enabled here while the root is then hidden. Showing the root on the
			// next Init therefore brings back the whole pool.
			transform.gameObject.SetActive(true);
			Rigidbody rigidBody = meteorRigidBodysArray [index++];
			rigidBody.isKinematic = false;
			rigidBody.velocity = Vector3.zero;
			rigidBody.angularVelocity = Vector3.zero;
		}
		SetMeteorsActive (false);
	}

	protected override void Start() {
		base.Start();
		meteorRoot = new GameObject("meteorRoot");
		meteorRoot.transform.position = Vector3.up*50;
		shakingCamera = false;

		meteorIndex = 0;
		// Arrays must be sized before CreateMeteors fills them; both use numElements as the pool
		// size.
		meteorRigidBodysArray = new Rigidbody[numElements];
		meteorColliderManagerArray = new BulletColliderManager[numElements];

		CreateMeteors ();
		SetMeteorsActive (false);
	}

	/// <summary>
	/// Disabling the component also ends the skill; no coroutine can start then, so End returns
	/// the meteors at once.
	/// </summary>
	private void OnDisable() {
		End ();
	}

	protected override void DropShot(Vector3 randomPoint) {

		Vector3 initPoint = GetInitPoint (randomPoint);

		// A new coroutine is started per shot; the force is drawn between minForce and maxForce,
		// e.g. 800 to 900 with the defaults.
		StartCoroutine (LaunchMeteor (initPoint, randomPoint, Random.Range(minForce, maxForce))); 
	}

	private Vector3 GetInitPoint(Vector3 endPoint) {

		Vector3 initPoint = endPoint;
		initPoint.x += xOffset;
		initPoint.y += height;
		initPoint.z += zOffset;
		return initPoint;
	}

	private void SetMeteorsActive(bool active) {
		meteorRoot.SetActive (active);
	}

	private void CreateMeteors() {

		GameObject meteor = null;
		BulletColliderManager bulletColliderManager = null;

		for (int i = 0; i < numElements; i++) {
			meteor = Instantiate (meteorPrefab);
			meteor.transform.parent = meteorRoot.transform;
			meteor.transform.localPosition = Vector3.zero;
			bulletColliderManager = meteor.GetComponent<BulletColliderManager> ();
			bulletColliderManager.damage = damagePerElement;
			meteorColliderManagerArray [i] = bulletColliderManager;
			meteorRigidBodysArray [i] = meteor.GetComponent<Rigidbody> ();
		}
	}

	private IEnumerator LaunchMeteor(Vector3 initPoint, Vector3 endPoint, float force) {

		// Shots beyond the pool size do nothing, so each meteor is launched at most once per cast.
		if (meteorIndex < numElements) {
			// The shake lasts the whole rain, numElements × timeBetweenElements, which is 10 s at
			// the defaults. The shakingCamera flag drops repeated requests while a shake is
			// running.
			StartCoroutine (ShakeScreen (numElements * timeBetweenElements));
			Vector3 direction = (endPoint - initPoint);
			// Normalizing makes the push independent of the launch distance; only force sets its
			// strength.
			direction.Normalize ();

			// The meteor's collider manager is reset before reuse.
			meteorColliderManagerArray [meteorIndex].Reset ();
			meteorRigidBodysArray [meteorIndex].transform.position = initPoint;
			Rigidbody rigidBody = meteorRigidBodysArray [meteorIndex];
			rigidBody.isKinematic = false;
			// Motion left from a previous launch is cleared so AddForce starts from rest.
			rigidBody.velocity = Vector3.zero;
			rigidBody.angularVelocity = Vector3.zero;

			rigidBody.transform.position = initPoint;
			rigidBody.AddForce (direction * force);
			rigidBody.AddTorque (Vector3.up * Random.Range(minTorque, maxTorque));

			meteorIndex++;

		}
		yield return null;
	}

	private IEnumerator ShakeScreen(float totalTime) {
		if (!shakingCamera) {
			shakingCamera = true;
			// The loop steps in 0.1 s increments and stops early if shakingCamera is cleared
			// elsewhere.
			for (float time = 0; time < totalTime && shakingCamera; time += 0.1f) {
				Utils.ShakeCamera (0.5f, 100, 90, 0.1f);
				yield return new WaitForSeconds (0.1f);
			}
			shakingCamera = false;
		}
	}
}
