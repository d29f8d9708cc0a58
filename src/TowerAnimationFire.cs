/*
 * Drives the fire tower's catapult model through the legacy Animation component: turning clips
 * while it aims, and an attack clip whose animation event calls TowerAttackFire.ThrowBall partway
 * through. currentAnimation records the clip last started so repeated requests are ignored, and it
 * is cleared when the attack clip ends. Start has to run before any Play call, because it finds
 * the Model child and its components.
 */
using UnityEngine;
using System.Collections;

public class TowerAnimationFire : TowerAnimation {

	Animation animationController;
	AnimationEventController animationEventController;

	TowerAttackFire towerAttack;

	string currentAnimation = string.Empty;
	string attackAnim = "Attack_Tower_Fire";
	string rotateLeftAnim = "Right_Tower_Fire";
	string rotateRightAnim = "Left_Tower_Fire";

	Transform modelTransform;

	void Awake() {
		useGUILayout = false;
	}

	void Start () {
		modelTransform = transform.Find ("Model");
		animationController = modelTransform.GetComponent<Animation> ();
		animationEventController = modelTransform.GetComponent<AnimationEventController> ();
		towerAttack = GetComponent<TowerAttackFire> ();

		InitEventAnimation ();
	}

	public void InitEventAnimation () {
		if (animationEventController != null) {
			// The event fires 0.22 seconds into the attack clip and calls ExecuteAction on the
			// Model's components, where AnimationEventController runs the action set by
			// PlayThrowAnimation.
			AddAnimationEvent (attackAnim, .22f);
		}
	}

	public bool PlayThrowAnimation () {
		Utils.Log("PlayThrowAnimation");
		// Returns false while the attack clip is current or the player character is dead, so a
		// caller starts a throw at most once per clip.
		if(!currentAnimation.Equals(attackAnim) && !LevelSettings.instance.characterController.IsDead()) {
			towerAttack.StopRotate ();
			animationEventController.SetAction (() => towerAttack.ThrowBall ());
			// When the clip finishes, the model stops, turning is re-enabled and the fireball is
			// re-armed, which also sets the tower's canAttack back to true.
			StartCoroutine (LaunchAnimation(attackAnim, () => {	Stop(); towerAttack.StartRotate();  towerAttack.ResetFireBall(); currentAnimation = string.Empty;}));
			return true;
		}
		return false;
	}

	public void PlayRotateLeft() {
		if(!currentAnimation.Equals(rotateLeftAnim)) {
			currentAnimation = rotateLeftAnim;
			animationController.CrossFade (currentAnimation, .2f);
		}
	}

	public void PlayRotateRight() {
		if(!currentAnimation.Equals(rotateRightAnim)) {
			currentAnimation = rotateRightAnim;
			animationController.CrossFade (currentAnimation, .2f);
		}
	}

	public void Stop() {
		currentAnimation = string.Empty;
		animationController.Stop ();
	}

	protected IEnumerator LaunchAnimation(string anim, System.Action actionEvent) {
		animationController.CrossFade(anim, 0.2f);
		currentAnimation = anim;
		// Waits one frame before polling isPlaying so the cross-fade has begun; the callback then
		// runs on the first frame with no clip playing.
		yield return null;
		while(animationController.isPlaying) {
			yield return null;
		}
		actionEvent ();
	}

	protected void AddAnimationEvent(string name, float time) {
		Utils.Log ("AddAnimationEvent");
		AnimationEvent eventAnim = new AnimationEvent ();
		eventAnim.time = time;
		eventAnim.functionName = "ExecuteAction";
		animationController [name].clip.AddEvent (eventAnim);
	}
}
