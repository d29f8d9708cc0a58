/*
 * Runs the in-level HUD. It places the build, upgrade and delete panels over objects in the world,
 * fills the arrow item buttons, shows the bracer skill state and the resource counters, and drives
 * the victory, continue-by-video, game-over and pause screens. Awake caches the panel components
 * and the home positions of the sliding HUD pieces, and wires the fixed buttons; OnEnable and
 * OnDisable hook the construction-phase and pause events. Several handlers move the tutorial
 * forward: they check TutorialManager's current step or the saved FTUE step, then record or start
 * the next one. The continue flow ties a 3-second countdown tween, a 12-second timeout coroutine
 * and the video callbacks together, and each of these stops the others before it changes screens.
 */
using System;
using System.Collections;
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on the canvas root: Awake reads this object's own RectTransform to get the canvas size used
/// for placing panels.
/// </summary>
public class GUIManager : MonoBehaviour
{
    [Header("Panels")]
    public GameObject       UIPanel;
    /// <summary>
    /// The Down and Up variants of the build panels are picked by BaseElement.panelUp in
    /// ActivateBasePanel.
    /// </summary>
    public GameObject       buildTowerDown;
    public GameObject       buildTowerUp;
    public GameObject       buildStrategicDown;
    public GameObject       buildStrategicUp;
    public GameObject       upgradeTower;
    public GameObject		deleteStrategic;
    public GameObject       victory;
    public GameObject       gameOver;
    public GameObject       pause;
    public GameObject       buildYourTowers;
	public GameObject       videoPanel;
	public GameObject       bracerPanel;
	public GameObject		quiverBoxPanel;
	public GameObject		backgroundChest;
	public GameObject		popUpQuest;

    [Header("UI")]
    public  CharacterReticleController  characterReticle;
    public  Text                        extoplasmText;
    public  Text                        wavesText;
    public  Text						gemsText;
	public	GameObject					gemsObject;
    public  Button                      bracerButton;
    public  Image						skillImage;
    public  ParticleSystem              fullIndicator;
    public  ParticleSystem              skillFX;
    public  ParticleSystem              EctoplasmFX;
    public  Button                      startBattleButton;
    public  Button                      pauseButton;
    public	Button						recoverArrowsButton;
    public	Text						recoverArrowsCost;

    /// <summary>
    /// The Image on the victory overlay. ActivateVictoryPanel fades it to half alpha.
    /// </summary>
    private Image                       victoryImage;

    /// <summary>
    /// Fetched from the panel GameObjects in Awake. HasPanelOpened checks exactly these six.
    /// </summary>
    private BaseElementPanel            buildTowerPanelDown;
    private BaseElementPanel            buildTowerPanelUp;
    private BaseElementPanel            buildStrategicPanelDown;
    private BaseElementPanel            buildStrategicPanelUp;
    private UpgradeTowerPanel           upgradeTowerPanel;
    private DeleteStrategicPanel		deleteStrategicPanel;

    /// <summary>
    /// Used to turn a viewport offset into an anchored canvas position when a panel opens.
    /// </summary>
    private RectTransform               buildTowerRectTransformDown;
    private RectTransform               buildTowerRectTransformUp;
    private RectTransform               buildStrategicRectTransformDown;
    private RectTransform               buildStrategicRectTransformUp;
    private RectTransform               upgradeTowerRectTransform;
    private RectTransform				deleteStrategicRectTransform;

    [HideInInspector]
    public  PopUpQuest                  popUpQuestScript;

    /// <summary>
    /// Arrow buttons, filled in order by AddItem. texts is a parallel array that holds each
    /// button's "Amount" child label.
    /// </summary>
    public  Button[]                    items;
    private Text[] texts;
    /// <summary>
    /// Next free slot in items. AddItem raises it by one per call, and once it reaches items.Length
    /// any further items are ignored.
    /// </summary>
    private int index = 0;
	
	/// <summary>
	/// Home positions, captured in Awake before buildYourTowers is shifted down. HideActionUI,
	/// ShowActionUI and ActivateBuildYourTowers tween relative to these.
	/// </summary>
	private Vector3						posBracerPanel;
	private Vector3						posQuiverBoxPanel;
	private Vector3						posRecoverArrowsButton;
	private Vector3						posGemsObject;
	private Vector3						posBuildYourTowersPanel;

    [Header("Countdown")]
    public  Image                       countdownImage;
    public  Button                      continueButton;
    public  Text						noConnection;
    /// <summary>
    /// Fill tween of the continue countdown. The continue button pauses it, and OnVideoSuccess
    /// kills it so its game-over callback cannot fire.
    /// </summary>
    Tweener                             countdownTweener;

    [Header("Game Over")]
    public  Text						gameOverEnergyText;
	public	Button                      gameOverMenuButton;
    public  Button                      gameOverReplayButton;
	public 	ParticleSystem				gameOverParticles;

    [Header("Victory")]
    public  GameObject                  victoryPanel;
    public  Button                      victoryRewardsButton;
    public  Image						easyStar;
    public  Image						mediumStar;
    public  Image						hardStar;
    public  Transform                   victoryPos;
    public  Transform                   victoryPosOut;
    public  Transform                   rewardPos;
    public  Transform                   rewardPosOut;

    [Header("Sounds")]
    public  AudioClip                   victorySound;
    public  AudioClip                   loseSound;
    public  AudioClip                   buttonSound;

    [Header("Pause")]
    public  Button                      menuButton;
    public  Transform                   pauseBackground;
    public  Transform                   pausePos;
    public  Transform                   pauseUpPos;

    [Header("SureStartBattle")]
    public  GameObject                  sureStartBattlePanel;

    /// <summary>
    /// Canvas size read once in Awake. It scales viewport offsets into canvas units.
    /// </summary>
    [HideInInspector]
    public  Rect                        canvasRect;
    [HideInInspector]
    public  Vector2                     referenceResolution;

    /// <summary>
    /// Channel returned by PlayClip for the victory clip, kept so the reward button can stop that
    /// clip later.
    /// </summary>
    private int                         victoryChannel;

    void Awake()
    {
        // GetComponent returns null when the component is missing, so each panel object must carry
        // the expected script or RectTransform before later calls use these fields.
        buildTowerPanelDown                 = buildTowerDown.GetComponent<BaseElementPanel>();
        buildTowerPanelUp                   = buildTowerUp.GetComponent<BaseElementPanel>();
        buildStrategicPanelDown             = buildStrategicDown.GetComponent<BaseElementPanel>();
        buildStrategicPanelUp               = buildStrategicUp.GetComponent<BaseElementPanel>();
        upgradeTowerPanel                   = upgradeTower.GetComponent<UpgradeTowerPanel>();
        deleteStrategicPanel                = deleteStrategic.GetComponent<DeleteStrategicPanel>();

        buildTowerRectTransformDown         = buildTowerDown.GetComponent<RectTransform>();
        buildTowerRectTransformUp           = buildTowerUp.GetComponent<RectTransform>();
        buildStrategicRectTransformDown     = buildStrategicDown.GetComponent<RectTransform>();
        buildStrategicRectTransformUp       = buildStrategicUp.GetComponent<RectTransform>();
        upgradeTowerRectTransform           = upgradeTower.GetComponent<RectTransform>();
        deleteStrategicRectTransform        = deleteStrategic.GetComponent<RectTransform>();

        popUpQuestScript                    = popUpQuest.GetComponent<PopUpQuest>();

        // Read only here, so panel placement keeps using the canvas size from Awake.
        canvasRect                          = GetComponent<RectTransform>().rect;
        victoryImage                        = victory.GetComponent<Image>();

        // RemoveAllListeners clears listeners added at runtime (not ones set in the Inspector), so
        // the menu action is registered only once. The action calls DoPause through
        // PauseUnpauseGame before it loads the main menu.
        menuButton.onClick.RemoveAllListeners();
        menuButton.onClick.AddListener(() =>
        {
            PauseUnpauseGame();
            GameManager.instance.LoadScene("1_MainMenu");
        });

        // The recover-arrows button exists only after the tutorial. It starts disabled, and
        // HideActionUI enables it at each construction phase if CanRecoverArrows allows.
        if (GameManager.instance.tutorialDone)
        {
            recoverArrowsButton.gameObject.SetActive(true);

            recoverArrowsButton.onClick.RemoveAllListeners();
            recoverArrowsButton.onClick.AddListener(RecoverArrows);

            recoverArrowsButton.interactable    = false;
        }
        else
        {
            recoverArrowsButton.gameObject.SetActive(false);
        }

        UpdateGems(UserManager.instance.GetGems());

        // Captured before the 18-unit shift below, so posBuildYourTowersPanel holds the on-screen
        // spot while the panel itself starts hidden 18 units lower.
        posBracerPanel                      = bracerPanel.transform.position;
		posQuiverBoxPanel					= quiverBoxPanel.transform.position;
		posRecoverArrowsButton				= recoverArrowsButton.transform.position;
		posGemsObject						= gemsObject.transform.position;
		posBuildYourTowersPanel				= buildYourTowers.transform.position;
		recoverArrowsCost.text              = UserManager.instance.recoverArrowsCost.ToString();
		
        // Stays hidden until DeActivateBuildYourTowers has run, at the end of the construction
        // banner.
        startBattleButton.gameObject.SetActive(false);

        buildYourTowers.transform.position -= Vector3.up * 18;

        referenceResolution = new Vector2(Screen.width, Screen.height);

        // Added without clearing first. Awake runs once per component, so only one listener is
        // registered.
        startBattleButton.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayClip(buttonSound);

            OnStartBattle();
        });

        // AddItem also builds texts lazily, so whichever of the two runs first creates the array
        // and the other leaves it as it is.
        if (texts == null)
        {
            ResetItems();
        }
    }

    void OnEnable()
    {
        // Every subscription here is undone in OnDisable, so a disabled or destroyed HUD gets no
        // phase or pause callbacks.
        StageInfo.OnConstructionPhaseStarted        += OnStartConstruction;

        GameManager.OnPause                         += ActivatePause;
        GameManager.OnUnPause                       += DeActivatePause;

        // Cleared on every enable, so disabling and re-enabling the HUD does not stack pause
        // handlers.
        pauseButton.onClick.RemoveAllListeners();
        pauseButton.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayClip(buttonSound);

            GameManager.instance.DoPause();
        });

        // These are hidden again on each enable while the tutorial is unfinished. Awake shows or
        // hides the recover button by the same flag.
        if (!GameManager.instance.tutorialDone)
        {
            pauseButton.gameObject.SetActive(false);
            bracerPanel.SetActive(false);
        }
    }

    void OnDisable()
    {
        StageInfo.OnConstructionPhaseStarted        -= OnStartConstruction;

        GameManager.OnPause                         -= ActivatePause;
        GameManager.OnUnPause                       -= DeActivatePause;
    }

    /// <summary>
    /// Returns true if any of the six contextual panels is active. ResetPanels closes exactly this
    /// same set.
    /// </summary>
    public bool HasPanelOpened() {
        return buildTowerPanelDown.gameObject.activeSelf || buildTowerPanelUp.gameObject.activeSelf || upgradeTowerPanel.gameObject.activeSelf ||
               buildStrategicPanelDown.gameObject.activeSelf || buildStrategicPanelUp.gameObject.activeSelf || deleteStrategicPanel.gameObject.activeSelf;
    }

    /// <summary>
    /// Rebuilds texts from each button's child named "Amount", clears its count, restores a white
    /// tint and hides the button. AddItem then shows the slots it fills.
    /// </summary>
    void ResetItems()
    {
        texts   = new Text[items.Length];

        for (int i = 0; i < items.Length; i++)
        {
            texts[i]            = items[i].gameObject.transform.Find("Amount").GetComponent<Text>();
            texts[i].text       = string.Empty;
            items[i].image.color = Color.white;

            items[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the next free slot with the item's sprites and a click handler that selects that arrow
    /// slot. For example, three calls fill slots 0, 1 and 2, and a second call with amount 5 labels
    /// slot 1 "x5".
    /// </summary>
    public void AddItem(ItemInfo itemInfo, int amount)
    {
        if (texts == null)
        {
            ResetItems();
        }

        if (index < items.Length)
        {
            SpriteState spriteState     = new SpriteState();
            spriteState.disabledSprite  = itemInfo.gameIconDisabled;
            spriteState.pressedSprite   = itemInfo.gameIconPushed;

            items[index].image.sprite   = itemInfo.gameIcon;
            items[index].spriteState    = spriteState;

            // Slot 0 never gets a count here. Only UpdateArrowAmount can write its label.
            if (index != 0)
            {
                texts[index].text       = "x" + amount;
            }

            // This copy makes each handler capture its own slot number instead of the index field,
            // which keeps growing.
            var auxIndex                = index;
            items[index].onClick.AddListener(() => 
            {
                LevelSettings.instance.characterController.ChangeArrow(auxIndex);
            });
            
            items[index].gameObject.SetActive(true);

            index++;
        }
    }

    /// <summary>
    /// Shows the old slot with its disabled sprite and the new slot with its pressed sprite, both
    /// taken from the SpriteState set in AddItem. If oldIndex equals newIndex, the second
    /// assignment wins and the slot ends up pressed.
    /// </summary>
    public void SelectItem(int oldIndex, int newIndex)
    {
        Utils.Log("Index: " + oldIndex + " New Index: " + newIndex);

        items[oldIndex].image.sprite    = items[oldIndex].spriteState.disabledSprite;
        items[newIndex].image.sprite    = items[newIndex].spriteState.pressedSprite;

        // In tutorial step 8 the step moves on only when the player picks an arrow other than slot
        // 0.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP8))
        {
            if (newIndex != 0)
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaX5);
                AnalyticsManager.instance.FtueStepEvent();

                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP9);
            }
        }
    }

    /// <summary>
    /// The soft-leather bracer has no active skill, so its panel is hidden. Any other bracer gets
    /// its ability icon and a skill click handler, and starts ready.
    /// </summary>
    public void SetBracer(Bracer bracer) {
        if (!bracer.type.Equals(ELEMENT_TYPE.BRACER_SOFT_LEATHER))
        {
            skillImage.sprite = bracer.GetComponent<ItemInfo>().abilityIcon;
            bracerButton.onClick.AddListener(() =>
            {
                LevelSettings.instance.characterController.UseBracerSkill();
            });

            SkillPrepared();
        }
        else
        {
            bracerPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Disables the skill button and lets the ready effect stop emitting without clearing the
    /// particles already shown.
    /// </summary>
    public void SkillActivated() {
        bracerButton.interactable = false;
        skillFX.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    /// <summary>
    /// Float division: 3 of 12 seconds gives a fill of 0.25. A totalTime of zero gives infinity or
    /// NaN instead of an exception.
    /// </summary>
    public void UpdateBracerSkill(float time, float totalTime) {
        skillImage.fillAmount = time / totalTime;
    }

    public void SkillPrepared() {
        bracerButton.interactable = true;

        skillFX.Play();
        fullIndicator.Play();
    }

    /// <summary>
    /// ResetPanels runs first, so only one contextual panel is open at a time. The anchor point
    /// sits 0.75 or 1.5 world units above the element, depending on panelUp.
    /// </summary>
    public void ActivateBasePanel(BaseElementPanel.BASE_TYPE type, BaseElement baseElement) {
        ResetPanels();

        Vector3 pos;
        if (!baseElement.panelUp)
        {
            pos = LevelSettings.instance.gameCamera.WorldToViewportPoint(baseElement.transform.position + new Vector3(0, 0.75f, 0));
        }
        else
        {
            pos = LevelSettings.instance.gameCamera.WorldToViewportPoint(baseElement.transform.position + new Vector3(0, 1.50f, 0));
        }
        
        // Shifts the 0..1 viewport range to a centre origin. For example, viewport (0.75, 0.6) on
        // a 1920×1080 canvas gives (0.25×1920, 0.1×1080) = (480, 108) as the anchored position.
        pos.x -= 0.5f;
        pos.y -= 0.5f;

        // The sound plays before the type check, so a type that is neither TOWER nor STRATEGIC
        // still plays it but opens no panel.
        SoundManager.instance.PlayClip(buttonSound);

        if (type.Equals(BaseElementPanel.BASE_TYPE.TOWER)) {
            if (!baseElement.panelUp) {
                buildTowerDown.SetActive(true);
                buildTowerRectTransformDown.anchoredPosition3D = new Vector3(pos.x * canvasRect.width, pos.y * canvasRect.height, 0);
            
                buildTowerPanelDown.baseElement = baseElement;
            }
            else {
                buildTowerUp.SetActive(true);
                buildTowerRectTransformUp.anchoredPosition3D = new Vector3(pos.x * canvasRect.width, pos.y * canvasRect.height, 0);

                buildTowerPanelUp.baseElement = baseElement;
            }
        }
        else if (type.Equals(BaseElementPanel.BASE_TYPE.STRATEGIC)) {
            if (!baseElement.panelUp) {
                buildStrategicDown.SetActive(true);
                buildStrategicRectTransformDown.anchoredPosition3D = new Vector3(pos.x * canvasRect.width, pos.y * canvasRect.height, 0);

                buildStrategicPanelDown.baseElement = baseElement;
            }
            else {
                buildStrategicUp.SetActive(true);
                buildStrategicRectTransformUp.anchoredPosition3D = new Vector3(pos.x * canvasRect.width, pos.y * canvasRect.height, 0);

                buildStrategicPanelUp.baseElement = baseElement;
            }
        }
    }

    /// <summary>
    /// Places the panel from the tower's position, not the base element's. It adds no offset for a
    /// down panel and 0.75 units for an up panel, then uses the same viewport-to-canvas conversion
    /// as ActivateBasePanel.
    /// </summary>
    public void ActivateUpgradePanel(Towers tower, BaseElement baseElement) {
        Utils.Log("ActivateUpgradePanel");

        ResetPanels();

        Vector3 pos;
        if (!baseElement.panelUp)
        {
            pos = LevelSettings.instance.gameCamera.WorldToViewportPoint(tower.transform.position);
        }
        else
        {
            pos = LevelSettings.instance.gameCamera.WorldToViewportPoint(tower.transform.position + new Vector3(0, 0.75f, 0));
        }

        pos.x -= 0.5f;
        pos.y -= 0.5f;

        // Tells the upgrade panel which tower to act on before the panel is shown.
        upgradeTowerPanel.towerUpgrade = tower;

        upgradeTower.SetActive(true);
        upgradeTowerRectTransform.anchoredPosition3D = new Vector3(pos.x * canvasRect.width, pos.y * canvasRect.height, 0);
    }

    /// <summary>
    /// Same placement as ActivateUpgradePanel, but anchored on the strategic object, which is
    /// handed to the delete panel.
    /// </summary>
    public void ActivateDeleteStrategicPanel(StrategicObject strategic, BaseElement baseElement) {
        ResetPanels();

        Vector3 pos;
        if (!baseElement.panelUp)
        {
            pos = LevelSettings.instance.gameCamera.WorldToViewportPoint(strategic.transform.position);
        }
        else
        {
            pos = LevelSettings.instance.gameCamera.WorldToViewportPoint(strategic.transform.position + new Vector3(0, 0.75f, 0));
        }

        pos.x -= 0.5f;
        pos.y -= 0.5f;

        deleteStrategicPanel.strategicDelete = strategic;

        deleteStrategic.SetActive(true);
        deleteStrategicRectTransform.anchoredPosition3D = new Vector3(pos.x * canvasRect.width, pos.y * canvasRect.height, 0);
    }

    /// <summary>
    /// Both pieces start at their off-screen positions and tween in. The reward button arrives
    /// after 1 s of delay plus 0.5 s of travel, and only then does VictoryAction wire its click.
    /// </summary>
    public void ActivateVictoryPanel() {
        ResetPanels();

        victoryPanel.transform.position = victoryPosOut.position;
        victoryRewardsButton.transform.position = rewardPosOut.position;

        victory.SetActive(true);
        // The victory clip starts before StopMusic, on its own channel, which the reward click
        // later stops.
        victoryChannel = SoundManager.instance.PlayClip(victorySound);
        SoundManager.instance.StopMusic();

        victoryImage.DOFade(0.5f, 0.25f);

        victoryPanel.transform.DOMove(victoryPos.position, 0.75f).SetEase(Ease.OutBack).SetDelay(0.25f);

        victoryRewardsButton.transform.DOMove(rewardPos.position, 0.5f).SetEase(Ease.OutBack).SetDelay(1).OnComplete(VictoryAction);

        AdsManager.loadAd(AD_POINTS.LOAD);
    }
    
    /// <summary>
    /// First records any FTUE step that is pending on victory, then replaces the reward button's
    /// listeners with one that swaps the victory overlay for the chest background, records the
    /// matching reward step, stops the victory clip and completes the level.
    /// </summary>
    void VictoryAction(){
        ActivateStars();
         
        if(!GameManager.instance.tutorialDone && !GameManager.instance.ftueDone) { 
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReward_1);
                AnalyticsManager.instance.FtueStepEvent();

            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP15);
        } 
        else if(PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.TerminaOleada_1_3)){
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReward_2);
            AnalyticsManager.instance.FtueStepEvent();
        }
            
      
        victoryRewardsButton.onClick.RemoveAllListeners();
        victoryRewardsButton.onClick.AddListener(() =>
        {
            victory.SetActive(false);
            backgroundChest.SetActive(true);

            // Tested when the button is clicked, not when it is wired, so the tutorial step
            // current at that moment decides which FTUE step is saved.
            if(TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP15)){ 
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaReward_1);
            AnalyticsManager.instance.FtueStepEvent();
            }
            else if(PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReward_2))
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaReward_2);
                AnalyticsManager.instance.FtueStepEvent();
            }
                
            SoundManager.instance.StopChannel(victoryChannel);

             LevelManager.instance.CompleteLevel();
        });
    }

    /// <summary>
    /// Each star shows if the level's saved state compares at or above that difficulty (by
    /// underlying enum value), or if the difficulty just played equals it. Stars pop in from zero
    /// scale with delays of 0, 0.5 and 1 s.
    /// </summary>
    void ActivateStars(){
         if(LevelManager.instance.levels[LevelManager.instance.levelSelected].levelInfoData.levelState >= LevelManager.LEVEL_STATE.EASY ||  LevelManager.instance.levelStateSelected.Equals(LevelManager.LEVEL_STATE.EASY))
         {
            easyStar.transform.localScale = Vector3.zero;
            easyStar.gameObject.SetActive(true);

            easyStar.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
         }

         if(LevelManager.instance.levels[LevelManager.instance.levelSelected].levelInfoData.levelState >= LevelManager.LEVEL_STATE.MEDIUM ||  LevelManager.instance.levelStateSelected.Equals(LevelManager.LEVEL_STATE.MEDIUM))
         {
            mediumStar.transform.localScale = Vector3.zero;
            mediumStar.gameObject.SetActive(true);

            mediumStar.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(0.5f);
         }

         if(LevelManager.instance.levels[LevelManager.instance.levelSelected].levelInfoData.levelState >= LevelManager.LEVEL_STATE.HARD ||  LevelManager.instance.levelStateSelected.Equals(LevelManager.LEVEL_STATE.HARD))
         {
            hardStar.transform.localScale = Vector3.zero;
            hardStar.gameObject.SetActive(true);

            hardStar.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(1);
         }
    }

    /// <summary>
    /// The countdown fills from 0 to 1 over 3 s and ends in game over. Pressing continue pauses it,
    /// asks for the reward video and starts the 12 s timeout. OnVideoFailed calls this again, which
    /// resets the fill and starts a new countdown.
    /// </summary>
    public void ActivateVideoPanel()
    {
        ResetPanels();

        videoPanel.SetActive(true);

		countdownImage.fillAmount = 0;

        AdsManager.instance.PrepareRewardRequest(AD_TYPES.CONTINUE_LEVEL);

        continueButton.onClick.RemoveAllListeners();
        continueButton.onClick.AddListener(() =>
        {
			countdownTweener.Pause();

            AdsManager.instance.RequestReward(AD_TYPES.CONTINUE_LEVEL);

            // A second press restarts the timeout; the first one must not be left running.
            if (timeoutRoutine != null)
            {
                StopCoroutine(timeoutRoutine);
            }
            timeoutRoutine = StartCoroutine(WaitForTimeout());
        });

        // Created after the button is wired. The click handler reads the field when it runs, so it
        // pauses whichever countdown is current.
        countdownTweener = countdownImage.DOFillAmount(1, 3).OnComplete(ActivateGameOverPanel);
    }

    private Coroutine timeoutRoutine;

    /// <summary>
    /// WaitForSeconds uses scaled time and would never finish while timeScale is 0, so a real-time
    /// wait is used instead. The choice is made once, when the wait starts.
    /// </summary>
    IEnumerator WaitForTimeout()
    {
        if (Time.timeScale == 0)
        {
            yield return WaitForRealSeconds(12);
        }
        else
        {
            yield return new WaitForSeconds(12);
        }

        // The no-connection text fades in over 0.3 s, then fades out over 1 s after a 1 s delay,
        // and is hidden at the end.
        noConnection.gameObject.SetActive(true);
        noConnection.DOFade(1, 0.3f);
        noConnection.DOFade(0, 1).SetDelay(1).OnComplete(() => {
            noConnection.gameObject.SetActive(false);
        });

        // Set before game over so the ad manager can tell that this video request was abandoned.
        AdsManager.instance.cancelVideo = true;

        ActivateGameOverPanel();
    }

    /// <summary>
    /// Each frame counts at most 0.2 s of unscaled time, so a long hitch such as a 2 s frame
    /// advances the wait by only 0.2 s. A zero or negative duration ends at once.
    /// </summary>
    public IEnumerator _WaitForRealSeconds(float seconds) {

        while (seconds > 0f) {
            seconds -= Mathf.Clamp(Time.unscaledDeltaTime, 0f, 0.2f);
            yield return null;
        }
    }

    /// <summary>
    /// Runs on this component, so the wait stops if the HUD object is disabled.
    /// </summary>
    public Coroutine WaitForRealSeconds(float seconds) {
        return StartCoroutine(_WaitForRealSeconds(seconds));
    }

    /// <summary>
    /// Stops the timeout and kills the countdown so that neither of them can open game over. It
    /// then revives the character, saves the continue flag, reports a mission start and hands
    /// control back to stageInfo.WaveFailed.
    /// </summary>
    public void OnVideoSuccess() {
        Utils.Log("On Continue Level Video Success");
        
        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
        }

        countdownTweener.Kill();

        ResetPanels();
        videoPanel.SetActive(false);

        LevelSettings.instance.characterController.dead = false;
        PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionContinue, true);

        AnalyticsManager.instance.MissionStarted();

        LevelSettings.instance.stageInfo.WaveFailed();
    }

    /// <summary>
    /// Stops the timeout and reopens the video panel, which restarts the countdown from zero.
    /// </summary>
    public void OnVideoFailed()
    {
        Utils.Log("On Continue Level Video Failed");

        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
        }

        ActivateVideoPanel();
    }

    /// <summary>
    /// Reached when the countdown completes or when the timeout expires. The timeout is stopped
    /// first so that a countdown ending cannot be followed by a second game over.
    /// </summary>
    public void	ActivateGameOverPanel()
    {
        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
        }

        ResetPanels();

        // Shows the energy cost of the selected level, which the replay button spends.
        gameOverEnergyText.text = LevelManager.instance.energySelected.ToString();

        videoPanel.SetActive(false);
        
        gameOver.SetActive(true);
        // Both button handlers capture this channel so they can stop the lose clip before they
        // change scene.
        var loseSoundChannel    = SoundManager.instance.PlayClip(loseSound);
        SoundManager.instance.StopMusic();

        gameOverParticles.gameObject.SetActive(true);

        gameOverMenuButton.onClick.RemoveAllListeners();
        gameOverMenuButton.onClick.AddListener(() =>
        {
            gameOverParticles.gameObject.SetActive(false);

            SoundManager.instance.StopChannel(loseSoundChannel);
            GameManager.instance.LoadScene("1_MainMenu");
        });

        // Reset to true on each call, because a previous call may have disabled it.
        gameOverReplayButton.interactable   = true;

        gameOverReplayButton.onClick.RemoveAllListeners();
        // Replay is allowed only if the player has enough energy. For example, a cost of 5 with 4
        // energy leaves the button disabled. Replay deducts the cost, saves a fresh GUID as the
        // mission ID and reloads the level scene.
        if(LevelManager.instance.energySelected <= UserManager.instance.GetEnergy())
        {
            gameOverReplayButton.onClick.AddListener(() =>
            {
                gameOverParticles.gameObject.SetActive(false);

                SoundManager.instance.StopChannel(loseSoundChannel);
                UserManager.instance.ModifyEnergy(-LevelManager.instance.energySelected);
                PersistentDataObject.instance.SetString(STRING_PARAMS.missionID, System.Guid.NewGuid().ToString());
                GameManager.instance.LoadScene("2_Level");
            });
        }
        else
        {
            gameOverReplayButton.interactable   = false;
        }
    }

    /// <summary>
    /// Closes only the six contextual panels. The video, victory, game-over and pause screens are
    /// left unchanged.
    /// </summary>
    public void ResetPanels() {
        buildTowerDown.SetActive(false);
        buildTowerUp.SetActive(false);

        buildStrategicDown.SetActive(false);
        buildStrategicUp.SetActive(false);

        upgradeTower.SetActive(false);
        deleteStrategic.SetActive(false);
    }


    public void UpdateEctoplasm(int ectoplasm) {
        extoplasmText.text = ectoplasm.ToString();
    }

    public void UpdateGems(int gems) {
        gemsText.text = gems.ToString();
    }

    /// <summary>
    /// For example, wave 3 of 10 shows "3/10".
    /// </summary>
    public void UpdateWaves(int wave, int totalWaves) {
        wavesText.text = wave.ToString() + "/" + totalWaves.ToString();
    }

    /// <summary>
    /// The index must be a valid slot, and texts must already exist from ResetItems. A count of
    /// zero or less greys the button and disables it, and a positive count restores it.
    /// </summary>
    public void UpdateArrowAmount(int index, int amount) {
        texts[index].text = "x" + amount;

        if(amount <= 0) {
            items[index].interactable    = false;
            items[index].image.color     = Color.grey;
        }
        else {
            items[index].interactable    = true;
            items[index].image.color     = Color.white;
        }

    }
    
// FTUE
    private void CheckTutorialConditions(){

        // Branches are tested in order and only the first match runs. Tutorial steps 3 and 13
        // finish and start the next step, step 14 only records the press, and after the tutorial
        // the saved FTUE step picks which start-battle press to record.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP3)){ 
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaStartBattle_1);
            AnalyticsManager.instance.FtueStepEvent();
            
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP4);
        } 
        
        else if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP13))
        { 
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaStartBattle_2);
            AnalyticsManager.instance.FtueStepEvent();

            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP14);
        }

        else if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP14))
        { 
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaStartBattle_3);
            AnalyticsManager.instance.FtueStepEvent();
        }

        else if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone &&
                PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceConstruyeTorres_2))
        {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaStartBattle_4);
            AnalyticsManager.instance.FtueStepEvent();
        }

        else if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone && 
                PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.TerminaOleada_1_1))
        {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaStartBattle_5);
            AnalyticsManager.instance.FtueStepEvent();
        }

        else if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone)
        {
            if(PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.TerminaOleada_1_2))
           {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaStartBattle_6);
                AnalyticsManager.instance.FtueStepEvent();
           }
        }
    }
    
    /// <summary>
    /// Acts only during the construction phase, so a second press, or a press during the action
    /// phase, does nothing. The tutorial check runs before the phase changes.
    /// </summary>
    public void OnStartBattle() {
        Utils.Log("CURRENTFTUESTEP3: " + PersistentDataObject.instance.GetFtueStep());

        if (LevelSettings.instance.stageInfo.IsConstruction())
        {
            CheckTutorialConditions();

            LevelSettings.instance.stageInfo.StartPhase(PHASE.ACTION);
            ResetPanels();

            startBattleButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called through the construction-phase event subscribed in OnEnable. It shows the banner and
    /// moves the action UI pieces.
    /// </summary>
    public void OnStartConstruction() {
        LevelSettings.instance.guiManager.ActivateBuildYourTowers();
        LevelSettings.instance.guiManager.HideActionUI();
    }

    /// <summary>
    /// Plays the button sound and calls DoPause, the same call the pause button makes.
    /// GameManager's pause events then drive ActivatePause and DeActivatePause.
    /// </summary>
    public void PauseUnpauseGame()
    {
        SoundManager.instance.PlayClip(buttonSound);

        GameManager.instance.DoPause();
    }

    /// <summary>
    /// SetUpdate(true) makes the slide-in run on unscaled time, so it still animates while the game
    /// is paused. The string "pausa" is saved as the GUI interactor for the analytics call.
    /// </summary>
    public void ActivatePause()
    {
        PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "pausa");
        AnalyticsManager.instance.UseGUI();

        pauseBackground.transform.position = pauseUpPos.position;
        pause.SetActive(true);
        pauseBackground.transform.DOMove(pausePos.position, 0.5f).SetEase(Ease.OutBounce).SetUpdate(true);

        AdsManager.loadAd(AD_POINTS.LOAD);
    }

    public void DeActivatePause()
    {
        // The pause screen is deactivated only after its 0.25 s slide-out finishes, also on
        // unscaled time.
        pauseBackground.transform.DOMove(pauseUpPos.position, 0.25f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() => {
            pause.SetActive(false);
         });
    }

    public void HideActionUI() {
        // Moves the bracer panel 4 units above its home and returns the recover button and gems to
        // their homes. ShowActionUI moves them the opposite way: the bracer home, the recover
        // button 6 units below and the gems 4 units above.
        bracerPanel.transform.DOMoveY(posBracerPanel.y + 4, 0.5f);
		recoverArrowsButton.transform.DOMoveY(posRecoverArrowsButton.y, 0.5f);
        // Checked again at every construction phase, which enables the button once more after
        // RecoverArrows disabled it.
        if (UserManager.instance.CanRecoverArrows())
        {
            recoverArrowsButton.interactable	= true;
        }
        else
        {
            recoverArrowsButton.interactable = false;
        }
		gemsObject.transform.DOMoveY(posGemsObject.y, 0.5f);
    }

    public void ShowActionUI() {
        bracerPanel.transform.DOMoveY(posBracerPanel.y, 0.5f);
		recoverArrowsButton.transform.DOMoveY(posRecoverArrowsButton.y - 6, 0.5f);
		gemsObject.transform.DOMoveY(posGemsObject.y + 4, 0.5f);
    }

    public void ActivateVignette(bool state) {
    }

    public void ActivateBuildYourTowers() {
        buildYourTowers.SetActive(true);

        // Two tweens run on the same transform. The first rises over 0.5 s after a 0.5 s delay,
        // ending at 1 s. The second starts at 2.5 s and drops 18 units over 0.3 s, matching the
        // offset from Awake, then calls DeActivateBuildYourTowers at 2.8 s.
        buildYourTowers.transform.DOMoveY(posBuildYourTowersPanel.y, 0.5f).SetDelay(0.5f);
        buildYourTowers.transform.DOMoveY(posBuildYourTowersPanel.y - 18, 0.3f).SetDelay(2.5f).OnComplete(DeActivateBuildYourTowers);

        // When the tutorial is done but the FTUE is not, the saved FTUE step moves from the
        // screen-load step to the build-towers step.
        if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone){ 
          if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.CargaPantalla)){
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceConstruyeTorres_2);
            AnalyticsManager.instance.FtueStepEvent();
        }
        }
    }

    /// <summary>
    /// Hides the banner and shows the start button. It then moves the main tutorial on from step 0
    /// or step 10, or moves the barricade tutorial on from its first step.
    /// </summary>
    private void DeActivateBuildYourTowers() {
        buildYourTowers.SetActive(false);
        startBattleButton.gameObject.SetActive(true);

        if (!GameManager.instance.tutorialDone)
        {
            Utils.Log("1");
            if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP0))
            {
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP1);
            }
            else if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP10))
            {
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP11);
            }
        }
        else if (!GameManager.instance.tutorialBarricadeDone)
        {
            Utils.Log("2");
            if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP0))
            {
                TutorialManager.instance.FinishStepBarricade();
                TutorialManager.instance.StartStepBarricade(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP1);
            }
        }
    }

    /// <summary>
    /// Reports the abandon to analytics before leaving the scene.
    /// </summary>
    public void AbandonGame() {
        AnalyticsManager.instance.MissionAbandoned();

        // Like the menu button, it unpauses (with the button sound) before leaving the level.
        PauseUnpauseGame();
        GameManager.instance.LoadScene("1_MainMenu");
    }

    public void OpenSureStartBattle() {
        sureStartBattlePanel.SetActive(true);

        // Scales up from whatever scale is current. After a cancel or confirm that scale is 0, so
        // the panel pops in.
        sureStartBattlePanel.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);
    }

    public void CancelStartBattle() {
        SoundManager.instance.PlayClip(buttonSound);

        // The panel is deactivated only after it has shrunk to zero.
        sureStartBattlePanel.transform.DOScale(0, 0.25f).SetEase(Ease.InBack).OnComplete(()=> {
            sureStartBattlePanel.SetActive(false);
        });
    }

    public void ConfirmStartBattle() {
        SoundManager.instance.PlayClip(buttonSound);

        sureStartBattlePanel.transform.DOScale(0, 0.25f).SetEase(Ease.InBack).OnComplete(() => {
            sureStartBattlePanel.SetActive(false);
        });

        // Called right away, not after the closing tween, so the battle starts while the dialog is
        // still shrinking.
        OnStartBattle();
    }

    /// <summary>
    /// Spends gems through UserManager and disables the button until HideActionUI checks it again,
    /// then refreshes the gem counter from UserManager.
    /// </summary>
    void RecoverArrows()
    {
        UserManager.instance.RecoverArrows();
        recoverArrowsButton.interactable = false;
        UpdateGems(UserManager.instance.GetGems());
    }

    /// <summary>
    /// Hands straight to stageInfo.ForceVictory. This class adds no panel or sound handling of its
    /// own.
    /// </summary>
    public void ForceVictory()
    {
        LevelSettings.instance.stageInfo.ForceVictory();
    }
}
