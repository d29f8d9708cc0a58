/*
 * Shows an electric tower's attack: a charge particle effect, a ground explosion effect at a
 * point, and a lightning ray drawn by two LineRenderers that both run from the shooter to the
 * target. RayEffect flickers between the two renderers in 0.05-second steps, then re-enables both
 * and hides shooterGO. ActiveRay treats an active shooterGO as a ray still in progress.
 */
using UnityEngine;
using System.Collections;

public class TowerAnimationElectric : TowerAnimation {

	public ParticleSystem chargeEffect;
	public LineRenderer[] lineRendererList;
	public GameObject shooterGO;

	protected GameObject thunderRoot;
	protected int selectedRayRenderer;
	protected Transform shooterTrans;

	protected readonly int rayVertexSteps = 5;

	void Awake() {
		useGUILayout = false;
	}

	void Start () {
		shooterTrans = shooterGO.transform;
		lineRendererList [0].positionCount = rayVertexSteps;
		lineRendererList [1].positionCount = rayVertexSteps;
		selectedRayRenderer = 0;
	}

	public void ActiveCharge () {
		chargeEffect.Play ();
	}

	public void ActiveExplosion (Vector3 v) {
		LevelSettings.instance.fxManager.PlayOneShot (FX_TYPE.GROUND_ELECTRIC, v);
	}

	/// <summary>
	/// While a ray is showing, shooterGO is active and a new ray is refused. The ray is aimed at
	/// attackedEnemy's transform.
	/// </summary>
	public void ActiveRay (Vector3 v) {
		if (!shooterGO.activeSelf) {
			shooterGO.SetActive (true);
			CreateRayToTarget (attackedEnemy.transform);
		}
	}

	public void CreateRayToTarget (Transform attackedEnemyTrans) {

		Vector3 position;
		Vector3 step;
		for (int j = 0; j < 2; j++) {
			// Vertices are spaced evenly. With 5 vertices the line is split into 4 steps, so
			// vertex 0 sits on the shooter and vertex 4 on the target, and both renderers get the
			// same points.
			step = (attackedEnemyTrans.position - shooterTrans.position) / (rayVertexSteps - 1);
			for (int i = 0; i < rayVertexSteps; i++) {
				position = shooterTrans.position + step * i;
				lineRendererList [j].SetPosition (i, position);
			}
		}

		// Only renderer 0 shows at first. Five 0.05-second waits make the flicker last about 0.25
		// seconds before shooterGO is hidden.
		lineRendererList [1].enabled = false;
		StartCoroutine (RayEffect ());
	}

	protected IEnumerator RayEffect () {

		yield return new WaitForSeconds (.05f);
		lineRendererList [0].enabled = false;
		lineRendererList [1].enabled = true;
		yield return new WaitForSeconds (.05f);
		lineRendererList [0].enabled = true;
		lineRendererList [1].enabled = false;

		yield return new WaitForSeconds (.05f);
		lineRendererList [0].enabled = false;
		lineRendererList [1].enabled = true;
		yield return new WaitForSeconds (.05f);
		lineRendererList [0].enabled = true;
		lineRendererList [1].enabled = false;


		yield return new WaitForSeconds (.05f);
		lineRendererList [0].enabled = true;
		lineRendererList [1].enabled = true;
		shooterGO.SetActive (false);
	}
}
