/*
 * Shows a loading screen with a random tip and enemy icon while the next scene loads, and keeps
 * itself alive across the scene change. OnEnable fills the UI and starts the BeginLoading
 * coroutine. That coroutine waits half a second, loads the target scene with activation held back
 * until loading reaches 0.9, and waits again. On the tutorial path it writes the first battle's
 * mission settings before activating the scene. After a last wait it restarts the menu music and
 * destroys its own root object. Each wait uses WaitForRealSeconds when the time scale is zero, so
 * the sequence still advances while the game is paused.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class LoadingScreenInit : MonoBehaviour {

    public LocalizedAsset tipsText;

    public Image enemyIcon;
    public Sprite[] enemies;

    public string sceneToLoad;

    private void OnEnable()
    {
        // Keeping the whole root alive lets BeginLoading keep running after the new scene
        // activates; the root is destroyed by hand at the end of that coroutine.
        DontDestroyOnLoad(transform.root.gameObject);
        Utils.Log("LoadingScreenInit Enabled");


        // The integer overload of Random.Range excludes its upper bound, so keys run from TIP1 to
        // TIP26.
        tipsText.localizedKey = "TIP" + Random.Range(1, 27).ToString();
        tipsText.UpdateText();
        // Picks any sprite in the array; an empty array would make this index out of range.
        enemyIcon.sprite = enemies[Random.Range(0, enemies.Length)];

        StartCoroutine(BeginLoading());
    }

    IEnumerator BeginLoading()
    {
        // One cached WaitForSeconds is reused for every scaled-time wait below. It uses scaled
        // time, so it would never finish at a time scale of zero, which is why each wait checks
        // timeScale first.
        WaitForSeconds halfSecondWait = new WaitForSeconds(0.5f);
        if (Time.timeScale == 0)
        {            
            yield return WaitForRealSeconds(0.5f);
        }
        else
        {
            yield return halfSecondWait;
        }

        // Before the tutorial is done, the first tutorial battle is what is loaded.
        AsyncOperation async = SceneManager.LoadSceneAsync(GameManager.instance.tutorialDone ? sceneToLoad : "2_Level");
        // With activation held, Unity stops loading progress at 0.9 and does not switch scenes
        // until the flag is set true further down.
        async.allowSceneActivation = false;

        // Yields one frame at a time until loading reaches the 0.9 point where held activation
        // stops it.
        while (!async.isDone && async.progress < 0.9f)
        {
            yield return null;            
        }

        if (Time.timeScale == 0)
        {
            yield return WaitForRealSeconds(0.5f);
        }
        else
        {
            yield return halfSecondWait;
        }
        // Only the tutorial branch writes the first battle's mission settings; both branches end
        // by releasing the held activation.
        if (GameManager.instance.tutorialDone)
        {
            async.allowSceneActivation = true;
        }
        else
        {
            // Tutorial path: mission settings for the first battle are written, then the held
            // load of level "2_Level" is activated.
            PersistentDataObject.instance.SetString(STRING_PARAMS.screenNext, SCREENS.batalla.ToString());
            AnalyticsManager.instance.ScreenChange();
            PersistentDataObject.instance.SetString(STRING_PARAMS.commonScreen, SCREENS.batalla.ToString());
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionLabel, 0);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.isTutorial, true);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionLabel, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionDifficulty, 0);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionClear, false);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1StartWaveAmount, 5);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot2StartWaveAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot3StartWaveAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot4StartWaveAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot5StartWaveAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1StartAmount, 5);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot2StartAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot3StartAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot4StartAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot5StartAmount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1Amount, 5);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot2Amount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot3Amount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot4Amount, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot5Amount, 0);
            // Builds slot 1's name by joining three enum names with dashes, giving
            // "LVL1-ELEMENTAL-ELECTRIC". Slot 1 also gets 5 in each amount setting above, and
            // slots 2 to 5 get zero and empty names.
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionQuiverSlot1Name, GachaManager.LEVELS.LVL1 + "-" + Arrow.ARROW_TYPES.ELEMENTAL + "-" + Damage.DAMAGE_TYPE.ELECTRIC);
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionQuiverSlot2Name, string.Empty);
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionQuiverSlot3Name, string.Empty);
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionQuiverSlot4Name, string.Empty);
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionQuiverSlot5Name, string.Empty);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakFire, true);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakElectric, true);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakExplosion, false);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakIce, false);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakPoison, false);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionEnemiesWeakStun, false);
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionEquippedBow, ELEMENT_TYPE.BOW_BONE.ToString());
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionEquippedBracer, ELEMENT_TYPE.BRACER_SOFT_LEATHER.ToString());
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionBracer, 0);

            // A fresh GUID becomes the mission ID, and it is written before MissionStarted is
            // called.
            PersistentDataObject.instance.SetString(STRING_PARAMS.missionID, System.Guid.NewGuid().ToString());
            AnalyticsManager.instance.MissionStarted();
            async.allowSceneActivation = true;
            // Records the TerminaCarga_1 step and sends its event only while the first-time flow
            // is not yet marked done.
            if (!GameManager.instance.tutorialDone && !GameManager.instance.ftueDone) { PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.TerminaCarga_1); AnalyticsManager.instance.FtueStepEvent(); }
        }

        if (Time.timeScale == 0)
        {
            yield return WaitForRealSeconds(0.5f);
        }
        else
        {
            yield return halfSecondWait;
        }
        // Music is stopped first only when a LevelSettings instance exists; menu music is started
        // in either case.
        if (LevelSettings.instance != null)
        {
            SoundManager.instance.StopMusic();
            
        }
        SoundManager.instance.PlayMusic(GameManager.instance.menuMusic, true);
        // Destroying the root ends this coroutine along with the loading screen.
        Destroy(transform.root.gameObject);
    }

    /// <summary>
    /// Counts time down with unscaledDeltaTime, so the wait ignores the time scale. Each frame
    /// subtracts at most 0.2 seconds, so one long frame cannot skip the wait. For example, a 0.5
    /// second wait with three 1 second frames still takes three frames: 0.5 to 0.3, then 0.1, then
    /// -0.1.
    /// </summary>
    public IEnumerator _WaitForRealSeconds(float seconds)
    {
        while (seconds > 0)
        {
            seconds -= Mathf.Clamp(Time.unscaledDeltaTime, 0, 0.2f);
            yield return null;
        }
    }
    /// <summary>
    /// Wraps the countdown in a Coroutine, so callers can yield on it and BeginLoading resumes only
    /// after the countdown ends.
    /// </summary>
    public Coroutine  WaitForRealSeconds(float seconds)
    {
        return StartCoroutine(_WaitForRealSeconds(seconds));
    }
}
