/*
 * Lightning-rain skill that keeps a pool of numElements line renderers, one per bolt. Init clears
 * their points and starts two looping copies of the skill sound, the second after a random delay.
 * Each shot draws a vertical bolt from height above the target down to it. The bolt flickers by
 * alternately hiding it and redrawing it with fresh jitter. Its first update plays an explosion
 * effect and damages enemies within radius. End stops both sound channels and cancels a second
 * sound that is still pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillRainThunderbolts : SkillRain {

	public bool launch = false;
	public GameObject thunderPrefab;

	public int rayPoints = 15;

	private int thunderIndex = 0;

	public float height = 20;

	public float maxDistanceToRayCenter = 0.7f;

	public int rayUpdatesInThrow = 10;
	public float timeBetweenRayUpdate = 0.005f;

	public float timeToDissapear = 0.2f;

	public float radius = 2;

	private LineRenderer[] instantiatedBolts;

	private LineRenderer rendererTest;

	private bool shakingCamera;

	public AudioClip skillSound;
	private int skillSoundChannel;
	private int skillSoundChannelSecond;

	private bool firstSound;

	void Awake() {
		useGUILayout = false;
	}

	protected override void Start() {
		base.Start();
		shakingCamera = false;
		CreateThunderBolts ();
	}

	public override void Init() {
		base.Init ();
		foreach (LineRenderer line in instantiatedBolts) {
			line.positionCount = 0;
		}
		// Starts at -1 because LaunchThunder increments before use, so the first bolt gets index
		// 0.
		thunderIndex = -1;


		skillSoundChannel = SoundManager.instance.PlayClip (skillSound, true);

		// The second loop starts 0.5 to 1 s after the first, so the two copies do not play in
		// unison.
		float delay = Random.Range (0.5f, 1f);
		Invoke ("PlayThunderLoopSound", delay);

	}

	private void PlayThunderLoopSound() {
		skillSoundChannelSecond = SoundManager.instance.PlayClip (skillSound, true);
	}

	private void OnDisable() {
		End ();
	}

	public override void End() {
		base.End ();
		LevelSettings.instance.characterController.DeactivateParticles ();
		launch = false;
		// A pending second sound is cancelled so it cannot start after the skill has ended.
		CancelInvoke ("PlayThunderLoopSound");
		SoundManager.instance.StopChannel (skillSoundChannel);
		SoundManager.instance.StopChannel (skillSoundChannelSecond);
	}

	protected override void DropShot(Vector3 randomPoint) {

		Vector3 initPoint = GetInitPoint (randomPoint);

		// The bolt starts directly above the target, height units up, and ends at the target.
		StartCoroutine (LaunchThunder (randomPoint + Vector3.up * height, randomPoint)); 
	}

	private Vector3 GetInitPoint(Vector3 endPoint) {
		RaycastHit hit;
		Vector3 initPoint = endPoint;
		bool found = Physics.Raycast ((endPoint + height * Vector3.up), Vector3.down, out hit);

		if (found) {
			initPoint.y = hit.point.y+height;
		}else {
			initPoint.y = endPoint.y - 1;
		}

		initPoint.x += endPoint.x; 
		initPoint.z += endPoint.y;

		return initPoint;
	}

	private void CreateThunderBolts() {
		instantiatedBolts = new LineRenderer[numElements];

		for (int i = 0; i < instantiatedBolts.Length; i++) {
			instantiatedBolts [i] = Instantiate (thunderPrefab).GetComponent<LineRenderer>();
			instantiatedBolts [i].gameObject.SetActive (false);
		}
	}

	private IEnumerator LaunchThunder(Vector3 initPoint, Vector3 endPoint) {
		thunderIndex++;
		// The index is copied so this coroutine keeps its own bolt while later shots advance
		// thunderIndex.
		int currentIndex = thunderIndex;
		instantiatedBolts [currentIndex].positionCount = rayPoints;

		// At the defaults the shake time is 10 × 0.005 = 0.05 s, so the loop below it runs once.
		StartCoroutine (ShakeScreen (rayUpdatesInThrow * timeBetweenRayUpdate));
		// The loop runs twice as many updates as rayUpdatesInThrow. With the default of 10 that
		// gives 20 updates: even ones hide the bolt and odd ones redraw it, which makes it
		// flicker.
		for (int i = 0; i < rayUpdatesInThrow * 2; i++) {
			yield return new WaitForSeconds (timeBetweenRayUpdate);

			// Damage and the effect happen only on the first update, once per bolt.
			if(i==0) {
				LevelSettings.instance.fxManager.PlayOneShot (FX_TYPE.ELECTRIC_EXPLODE, endPoint);
				ApplyDamage(endPoint, currentIndex);
			}

			if (i % 2 == 0) {
				instantiatedBolts [currentIndex].gameObject.SetActive (false);
			} else {
				instantiatedBolts [currentIndex].SetPosition (0, initPoint);
				instantiatedBolts [currentIndex].SetPosition (rayPoints - 1, endPoint);
				for (int j = 1; j < rayPoints - 1; j++) {
					// Interior points are spaced evenly in height, at j/rayPoints of the drop, and
					// jittered only in x. With 15 points, point 1 sits 1/15 of the way down and
					// point 13 sits 13/15 of the way down; the last point is the target.
					instantiatedBolts [currentIndex].SetPosition (j, new Vector3 (initPoint.x + Random.Range (-maxDistanceToRayCenter, maxDistanceToRayCenter), initPoint.y +
						(endPoint.y - initPoint.y) * ((float)j / (float)rayPoints), initPoint.z));
				}
				instantiatedBolts [currentIndex].gameObject.SetActive (true);
			}
		}

		// After the flicker the bolt stays hidden through timeToDissapear and is hidden again at
		// the end.
		yield return new WaitForSeconds (timeToDissapear);
		instantiatedBolts [currentIndex].gameObject.SetActive (false);
	}

	private void ApplyDamage(Vector3 endPoint, int thunderIndex) {
		Collider[] result = Physics.OverlapSphere (endPoint, radius);

		List<EnemyController> affected = new List<EnemyController> ();

		EnemyController enemyController;


		foreach (Collider c in result) {
			// The enemy is looked up on the collider's root object. The affected list makes sure
			// an enemy with several colliders in the sphere is damaged only once per bolt.
			enemyController = c.transform.root.GetComponent<EnemyController> ();

			if (enemyController != null && !affected.Contains(enemyController)) {

				affected.Add (enemyController);

				enemyController.GetDamageNormal (damagePerElement, ELEMENT_TYPE.NO_ITEM);
			}
		}
	}

	private IEnumerator ShakeScreen(float totalTime) {
		if (!shakingCamera) {
			shakingCamera = true;
			for (float time = 0; time < totalTime && shakingCamera; time += 0.1f) {
				Utils.ShakeCamera (0.5f, 100, 90, 0.1f);
				yield return new WaitForSeconds (0.1f);
			}
			shakingCamera = false;
		}
	}
}
