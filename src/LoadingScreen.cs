/*
 * Shows a random tip and enemy picture while sceneToLoad loads, then hands control back to the
 * menu or to the level. Enabling the object starts BeginLoading, which waits, loads with
 * activation held back, activates, waits, runs scene-specific steps and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour{
	public LocalizedAsset tipsText;
	public Image enemyIcon;
	public Sprite[] enemies;
	public string sceneToLoad;

	void OnEnable() {
		Utils.Log ("LoadingScreen Enabled");
		// Random.Range with ints excludes its upper bound, so keys run from TIP1 to TIP26.
		tipsText.localizedKey = "TIP" + Random.Range (1, 27).ToString ();
		tipsText.UpdateText ();
		enemyIcon.sprite = enemies [Random.Range(0, enemies.Length)];
		StartCoroutine(BeginLoading());
	}

	IEnumerator BeginLoading(){
		WaitForSeconds halfSecondWait = new WaitForSeconds (0.5f);

		// WaitForSeconds never finishes while timeScale is 0, so unscaled time is counted instead.
		if (Time.timeScale == 0)
			yield return WaitForRealSeconds(0.5f);
		else
			yield return halfSecondWait;

		AsyncOperation async = SceneManager.LoadSceneAsync(sceneToLoad);
		async.allowSceneActivation = false;
		// With activation disallowed, Unity stops progress at 0.9, so the loop waits for that
		// point rather than for isDone.
		while (!async.isDone && async.progress < 0.9f) {
			yield return null;
		}
		if (Time.timeScale == 0)
			yield return WaitForRealSeconds(0.5f);
		else
			yield return halfSecondWait;
		async.allowSceneActivation = true;
		if (Time.timeScale == 0)
			yield return WaitForRealSeconds(0.5f);
		else
			yield return halfSecondWait;
		if (sceneToLoad.Equals("2_Level")) {
			GUIManagerMenu.instance.DeactivateCamera();
		} else {
			if(LevelSettings.instance != null)
				SoundManager.instance.StopMusic();
			GUIManagerMenu.instance.OpenMainPanel(true);
			SoundManager.instance.PlayMusic(
				GameManager.instance.menuMusic,true,1
			);
		}
		gameObject.SetActive (false);
	}

	public Coroutine WaitForRealSeconds(float seconds)
	{
		return StartCoroutine(_WaitForRealSeconds (seconds));
	}

	public IEnumerator _WaitForRealSeconds(float seconds)
	{
		while (seconds > 0f)
		{
			// Each frame counts at most 0.2 seconds, so one long frame cannot end the wait at
			// once.
			seconds -= Mathf.Clamp(Time.unscaledDeltaTime, 0f, 0.2f);
			yield return null;
		}
	}
}
