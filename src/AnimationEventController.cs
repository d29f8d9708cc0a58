using UnityEngine;

/// <summary>
/// Target of animation events: a clip event calls ExecuteAction by name, which runs whatever action
/// was last set.
/// </summary>
public class AnimationEventController : MonoBehaviour {

	public System.Action action;

	void Awake() {
		useGUILayout = false;
	}

	/// <summary>
	/// Replaces any earlier action, so only one callback is live per controller.
	/// </summary>
	public void SetAction(System.Action a) {
		action = a;
	}
	public void ExecuteAction() {
		if (action != null) {
			action ();
		}
	}
}
