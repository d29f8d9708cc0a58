/*
 * Runs the title screen. The logo drops in, an intro clip plays and the "touch to start" text
 * fades between black and white. The first touch that begins after the first white fade fades the
 * screen to black and hands 1_MainMenu to the loading screen. It ticks through
 * GameManager.OnUpdate, so GameManager.instance must exist first. FTUE analytics steps are
 * reported only while neither the FTUE nor the tutorial is done.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class InitDirector : MonoBehaviour {

    public GameObject logo;
    public Text touchToStart;
    private Vector3 logoPos;

    public LoadingScreenInit loadingScreen;
    public FadeBlack fadeBlack;

    public TutorialManager tutorialManager;

    [Header("Sounds")]
    public AudioClip initSound;
    public AudioClip startGameSound;
    private int initSoundChannel;

    private bool touched;
    private bool canTouch;

    /// <summary>
    /// For a player who has finished neither the FTUE nor the tutorial, two FTUE steps are reported
    /// back to back at load.
    /// </summary>
    private void Awake() {
        DOTween.Init();

        if(!GameManager.instance.tutorialDone && !GameManager.instance.ftueDone) { 
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CargaPantallaUnity);
            AnalyticsManager.instance.FtueStepEvent(false, false, false);

            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CargaPantallaSkull);
            AnalyticsManager.instance.FtueStepEvent(false, false, false);
        }
    }

    private void Start() {
        // The logo moves 1000 units up, then after 1 s falls back to its saved position over 2 s
        // with a bounce.
        logoPos = logo.transform.position;
        logo.transform.Translate(new Vector3(0f, 1000f, 0f));
        logo.transform.DOMoveY(logoPos.y, 2f).SetDelay(1f).SetEase(Ease.OutBounce);

        // The channel is kept so StartGame can stop this clip.
        initSoundChannel = SoundManager.instance.PlayClip(initSound, false);

        ChangeTextColorToBlack();

        if(!GameManager.instance.tutorialDone && !GameManager.instance.ftueDone) {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaTocarParaEmpezar);
            AnalyticsManager.instance.FtueStepEvent(false, false, false);
        }
    }

    private void OnEnable() {
        // Touch polling runs on GameManager's per-frame event, so it stops while this object is
        // disabled.
        GameManager.OnUpdate += DoUpdate;
    }

    private void OnDisable() {
        GameManager.OnUpdate -= DoUpdate;
    }

    /// <summary>
    /// Touches count from the first white fade onward, about 1.5 s after Start: a 1 s delay plus
    /// 0.5 s to black. After that, the two tweens keep chaining each other.
    /// </summary>
    private void ChangeTextColorToWhite () {
        canTouch = true;
        touchToStart.DOColor(Color.white, 0.5f).OnComplete(ChangeTextColorToBlack);
    }

    private void ChangeTextColorToBlack() {
        touchToStart.DOColor(Color.black, 0.5f).SetDelay(1f).OnComplete(ChangeTextColorToWhite);
    }

    private void DoUpdate() {
        // The touched flag lets only the first touch that begins start the game.
        if (canTouch && !touched) {
            foreach (Touch touch in Input.touches) {
                if (touch.phase.Equals(TouchPhase.Began)) {
                    touched = true;
                    StartGame();
                    break;
                }
            }
        }
    }

    private void StartGame() {

        if(!GameManager.instance.tutorialDone && !GameManager.instance.ftueDone) {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.EmpiezaCarga_1);
            AnalyticsManager.instance.FtueStepEvent(false, false, false);
        }

        // The loading screen is switched on when FadeBlack raises OnFadeBlack, with 1_MainMenu
        // already set as its scene.
        FadeBlack.OnFadeBlack += ActivateLoadingScreen;
        loadingScreen.sceneToLoad = "1_MainMenu";
        fadeBlack.StartFadeBlack();

        SoundManager.instance.StopChannel(initSoundChannel);
        SoundManager.instance.PlayClip(startGameSound, false);
    }

    private void ActivateLoadingScreen() {
        loadingScreen.gameObject.SetActive(true);
    }
}
