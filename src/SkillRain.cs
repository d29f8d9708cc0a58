/*
 * Base for area skills that drop a series of shots near random waypoints of the current stage.
 * ExecuteSkill resets the skill through Init and then starts a coroutine. The coroutine fires
 * numElements shots, timeBetweenElements apart, through the overridable DropShot, and then ends
 * the skill. The defaults give 20 shots over 10 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillRain : Skill {

	public int numElements = 20;
	public float timeBetweenElements = 0.5f;

	public float maxRandomRadius = 2;

	public Damage damagePerElement;

	private WayPointLogic[] wayPointsArray;

	void Awake() {
		useGUILayout = false;
	}

	protected virtual void Start() {
		// Waypoints are gathered once, so at least one must exist before a cast, or
		// GetRandomWayPoint has no valid index.
		wayPointsArray = LevelSettings.instance.stageInfo.GetComponentsInChildren<WayPointLogic> ();
	}

	public override void ExecuteSkill() {
		base.ExecuteSkill ();
		LevelSettings.instance.characterController.ActivateParticles ();
		Init ();
		StartCoroutine (ExecuteSkillCoroutine());
	}

	protected virtual void DropShot(Vector3 randomPoint) {}

	private Vector3 GetRandomPointToShot(Vector3 wayPoint) {
		// The disc offset moves only x and z, keeping the waypoint's height. For example, a unit
		// offset of (0.5, -0.3) with radius 2 shifts the point by (1, 0, -0.6).
		Vector2 offset = Random.insideUnitCircle * maxRandomRadius;
		wayPoint.x += offset.x;
		wayPoint.z += offset.y;
		return wayPoint;
	}

	private Vector3 GetRandomWayPoint() {
		int randIndex = UnityEngine.Random.Range (0, wayPointsArray.Length);
		return wayPointsArray [randIndex].transform.position;
	}

	private IEnumerator ExecuteSkillCoroutine() {

		// One WaitForSeconds instance is reused for every shot.
		WaitForSeconds waitTime = new WaitForSeconds (timeBetweenElements);

		for (int i = 0; i < numElements; i++) {

			Vector3 randomPoint = GetRandomPointToShot (GetRandomWayPoint ());

			DropShot (randomPoint);
			yield return waitTime;
		}

		End ();
		LevelSettings.instance.characterController.DeactivateParticles ();
		yield return null;
	}
}
