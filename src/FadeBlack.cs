/*
 * Fades the attached UI image to opaque over half a second, calls every OnFadeBlack subscriber
 * once at full black, then fades it back out and hides it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeBlack : MonoBehaviour {
	private Image image;
	public delegate void OnFadeBlackEvent();
	public static event OnFadeBlackEvent OnFadeBlack;

	private void Awake () {
		image = GetComponent<Image> ();
	}
	public void StartFadeBlack () {
		Utils.Log ("FadeIN");
		image.enabled = true;
		// SetUpdate(true) runs the tween on unscaled time, so it still plays when timeScale is
		// zero.
		image.DOFade (1f, 0.5f).SetUpdate (true).OnComplete (DoAction);
	}
	void DoAction () {
		Utils.Log ("DoAction");
		if (OnFadeBlack != null)
			OnFadeBlack ();
		// Clearing the event makes each subscription fire for one fade only.
		OnFadeBlack = null;
		FinishFadeBlack ();
	}
	public void FinishFadeBlack () {
		Utils.Log ("FadeOUT");
		image.DOFade (0f, 0.5f).SetUpdate (true).OnComplete (DisableImage);
	}
	void DisableImage () {
		image.enabled = false;
	}
}
