/*
 * Holds the player's saved state in one object that survives scene loads. Awake keeps the first
 * instance, destroys later copies and fills the public fields from PlayerPrefsX keys, using
 * defaults where a key is absent. Many Update... methods only write a field's current value back
 * to its key, so callers change the field first and then call the matching method. Level, store,
 * user and quest data live in a GameData object: LoadData parses it from JSON, Start applies it
 * and SaveGameData writes it back. Static events pass pause, unpause, language and per-frame
 * updates to other scripts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Enums;
using SmartLocalization;
using UnityEngine.SceneManagement;
using DG.Tweening;

using Fyber;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Chosen once in Awake from the screen's aspect ratio by GetDeviceType.
    /// </summary>
    public DEVICE_TYPE deviceType;
    public string currentLanguage;

    public AudioClip menuMusic;

    public float soundVolume;
    public float musicVolume;
    public bool isNotificationsOn;
    public bool isCenterConnected;

    public bool isPaused;

    public bool oldVersion;

    public bool gameRuning;
    public bool rateUsShown;

    [Header("Tutorial")]
    public bool ftueDone = false;
    public bool tutorialDone;
    public bool tutorialBarricadeDone;
    public bool tutorialBracerDone;

    /// <summary>
    /// Loaded from QUESTS_STATE, 0 on a fresh install, and persisted by UpdateQuestsState.
    /// </summary>
    public int questsState;                
    /// <summary>
    /// Stays default(DateTime) until a LAST_QUESTS_RELOAD string exists. UpdateQuestsInfo stores it
    /// with ToString and Awake reads it back with TryParse, both in the current culture.
    /// </summary>
    public DateTime lastQuestsReload;      
    public DateTime lastFreeChestOpened;

    [Header("Skull Chest")]
    public bool firstSkullChestOpened;
    public bool skullChestUnlocked;
    /// <summary>
    /// With no saved value, Awake sets this to 15:00 local time on the current day.
    /// </summary>
    public DateTime nextSkullChestUnlock;

    public int skullsGained;

    public DateTime lastEnergyCheck;

    /// <summary>
    /// Starts at 12 on a fresh install, the ENERGY default, and is persisted by UpdateEnergy.
    /// </summary>
    public int energy;

    public int level;
    public int stars;

    /// <summary>
    /// Set false and persisted by StarterPackDone. While it is true, timeStarterPack holds the
    /// expiry.
    /// </summary>
    public bool isStarterPackActive = true;

    /// <summary>
    /// Set on the first run to two days after that launch. For example, a first launch at 10:00 on
    /// day one gives 10:00 on day three.
    /// </summary>
    public DateTime timeStarterPack;

    // ANALYTICS INFO
    [Header("Analytics")]
    public bool firstSession = false;
    public int totalVideos = 0;
    public int ftueStep = 0;
    public int progressLevelsCompleted = 0;

    /// <summary>
    /// Created or parsed by LoadData during Awake. The Get...Info accessors hand out its parts.
    /// </summary>
    private GameData gameData;

    /// <summary>
    /// True only when saved GameData JSON was found, which tells Start to apply it.
    /// </summary>
    public bool canLoadData = false;

    [Header("Load Default Data")]
    public bool defaultData;

    /// <summary>
    /// Set by the first GameManager to run Awake.
    /// </summary>
    public static GameManager instance;

    public delegate void OnPauseEvent();
    public static event OnPauseEvent OnPause;

    public delegate void OnUnPauseEvent();
    public static event OnUnPauseEvent OnUnPause;

    public delegate void OnLanguageChangedEvent();
    public static event OnLanguageChangedEvent OnLanguageChanged;

    public delegate void ActionEvent();
    /// <summary>
    /// Raised from this object's Update every frame, so scripts such as InitDirector can tick
    /// without an Update of their own.
    /// </summary>
    public static event ActionEvent OnUpdate;

    /// <summary>
    /// Id of the scheduled "miss you" notification. -1 means none has been stored.
    /// </summary>
    private int missYouNotificationID = -1;

    /// <summary>
    /// Records that DoPause hid the tutorial hand, so the unpause shows it again.
    /// </summary>
    private bool recoverHand;

	/// <summary>
	/// The language is set before the singleton check, so a duplicate GameManager still switches
	/// the language and raises OnLanguageChanged before it is destroyed. Any system language other
	/// than Spanish falls back to English.
	/// </summary>
	private void Awake () {
        if(Application.systemLanguage.Equals(SystemLanguage.Spanish))
        {
            ChangeLanguage("es");
        }
        else
        {
            ChangeLanguage("en");
        }

        Utils.Log("Current idioma GAMEMANAGER " + SmartLocalization.LanguageManager.Instance.defaultLanguage);

        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);

            // Applies the inspector's isPaused value, so the first scene starts paused or running
            // to match it.
            if (isPaused) {
                Time.timeScale = 0f;
            } else {
                Time.timeScale = 1f;
            }

            // Old Version Info
            int configurationInitialized = PlayerPrefs.GetInt("ConfigurationInitialized", -1);
            // A ConfigurationInitialized value of 1 marks the install as OLD_VERSION. Otherwise
            // the key is written false only when it is not already true.
            if (configurationInitialized == 1) {
                PlayerPrefsX.SetBool("OLD_VERSION", true);
            }
            else {
                bool oldVersion = PlayerPrefsX.GetBool("OLD_VERSION", false);
                if(!oldVersion) {
                    PlayerPrefsX.SetBool("OLD_VERSION", false);
                }
            }

            // Rate Us Shown Info
            rateUsShown = PlayerPrefsX.GetBool("RATE_US_SHOWN", false);

            // Get Device Info
            deviceType = GetDeviceType();

            // Set Frame Rate
            Application.targetFrameRate = 60;

            // Load Sound Info
            EventsManager.OnChangeSound += ChangeSound;
            // Both volumes default to 1.0 on a fresh install. SoundManager.instance must already
            // exist when this runs.
            soundVolume = PlayerPrefsX.GetFloat("SOUND_ACTIVE", 1.0f);
            musicVolume = PlayerPrefsX.GetFloat("MUSIC_ACTIVE", 1.0f);
            SoundManager.instance.SetVolumeMusic(musicVolume);
            SoundManager.instance.SetVolumeAll(soundVolume);

            // Is StarterPack active and the time before its desactivation
            isStarterPackActive = PlayerPrefsX.GetBool("STARTER_PACK", true);
            if(isStarterPackActive) {
                // Starter Pack Info
                DateTime timeSP;
                // An empty string means a first run, so the expiry is created and saved. If
                // TryParse fails, timeSP stays at DateTime.MinValue.
                string timeStarterPackString = PlayerPrefsX.GetString("TIME_STARTER_PACK", string.Empty);
                if(timeStarterPackString.Length > 0) {
                    DateTime.TryParse(timeStarterPackString, out timeSP);
                    timeStarterPack = timeSP;
                }
                else {
                    timeStarterPack = System.DateTime.Now + TimeSpan.FromDays(2);
                    PlayerPrefsX.SetString("TIME_STARTER_PACK", timeStarterPack.ToString());
                }
            }

            // Skulls Info
            skullsGained = PlayerPrefsX.GetInt("SKULLS_GAINED", 0);

            // Free chest Info
            string lastFreeChestOpenedString = PlayerPrefsX.GetString("LAST_FREE_CHEST_OPENED", string.Empty);

            // Each saved date below follows this pattern. An absent key leaves the field at
            // default(DateTime), which is earlier than any real timestamp.
            if(lastFreeChestOpenedString.Length > 0) {
                DateTime lastFreeChestOpenedDate;
                DateTime.TryParse(lastFreeChestOpenedString, out lastFreeChestOpenedDate);
                lastFreeChestOpened = lastFreeChestOpenedDate;

                Utils.Log("DateLoaded2: " + lastFreeChestOpened.ToString());
            }

            // Quests Info
            questsState = PlayerPrefsX.GetInt("QUESTS_STATE", 0);

            string lastQuestsReloadString = PlayerPrefsX.GetString("LAST_QUESTS_RELOAD", string.Empty);

            if(lastQuestsReloadString.Length > 0) {
                DateTime lastQuestsReloadDate;
                DateTime.TryParse(lastQuestsReloadString, out lastQuestsReloadDate);
                lastQuestsReload = lastQuestsReloadDate;

                Utils.Log("DateLoaded3: " + lastQuestsReload.ToString());
            }

            // Skull Chest Info
            skullChestUnlocked = PlayerPrefsX.GetBool("SKULL_CHEST_UNLOCKED", false);

            string nextSkullChestUnlockString = PlayerPrefsX.GetString("NEXT_SKULL_CHEST_UNLOCK", string.Empty);

            if (nextSkullChestUnlockString.Length > 0) {
                DateTime nextSkullChestUnlockDate;
                DateTime.TryParse(nextSkullChestUnlockString, out nextSkullChestUnlockDate);
                nextSkullChestUnlock = nextSkullChestUnlockDate;

                Utils.Log("DateLoaded4: " + nextSkullChestUnlock.ToString());
            }
            else {
                nextSkullChestUnlock = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 15, 0, 0);
            }

            firstSkullChestOpened = PlayerPrefsX.GetBool("FIRST_SKULL_CHEST_OPENED", false);

            // Energy Info
            string lastEnergyCheckString = PlayerPrefsX.GetString("LAST_ENERGY_CHECK", string.Empty);
            if (lastEnergyCheckString.Length > 0) {
                DateTime lastEnergyCheckDate;
                DateTime.TryParse(lastEnergyCheckString, out lastEnergyCheckDate);
                lastEnergyCheck = lastEnergyCheckDate;

                Utils.Log("DateLoaded6: " + lastEnergyCheck.ToString());
            }

            energy = PlayerPrefsX.GetInt("ENERGY", 12);

            // Level Info
            level = PlayerPrefsX.GetInt("LEVEL", 0);

            // Total Stars Earned Info
            stars = PlayerPrefsX.GetInt("STARS", 0);

            // This writes the loaded volumes back and pauses the AudioListener only when both are zero.
            ChangeSound();

            // FTUE Done
            ftueDone = PlayerPrefsX.GetBool("FTUE_DONE", ftueDone);

            // Tutorial Done
            tutorialDone = PlayerPrefsX.GetBool("TUTORIAL", tutorialDone);

            tutorialBarricadeDone = PlayerPrefsX.GetBool("TUTORIAL_BARRICADE", tutorialBarricadeDone);

            tutorialBracerDone = PlayerPrefsX.GetBool("TUTORIAL_BRACER", tutorialBracerDone);

            // Analytics Info
            firstSession = PlayerPrefsX.GetBool("FIRST_SESSION", true);
            totalVideos = PlayerPrefsX.GetInt("TOTAL_VIDEOS", 0);
            ftueStep = PlayerPrefsX.GetInt("FTUE_STEP", 0);
            progressLevelsCompleted = PlayerPrefsX.GetInt("PROGRESS_LEVELS_COMPLETED", 0);

            // Seeds the analytics parameters shared through PersistentDataObject. Balances, user
            // level and XP start at 0 here rather than coming from saved values.
            PersistentDataObject.instance.SetString(STRING_PARAMS.commonScreen, SCREENS.inicio.ToString());
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.commonFirstSession, firstSession);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.commonJustPaid, false);
            PersistentDataObject.instance.SetInt(INT_PARAMS.commonABTesting, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.commonTotalVideos, totalVideos);
            PersistentDataObject.instance.SetBool(BOOL_PARAMS.missionContinue, false);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionTotalWaves, 3);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionHits, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveStart, 1);
            PersistentDataObject.instance.SetInt(INT_PARAMS.progressLevelsCompleted, progressLevelsCompleted);
            PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceGems, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceEnergy, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceEnergyCap, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.resourceBalanceGold, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.userLevel, 0);
            PersistentDataObject.instance.SetInt(INT_PARAMS.userXP, 0);
            PersistentDataObject.instance.SetString(STRING_PARAMS.customADType, "VIDEO_REWARD");
            PersistentDataObject.instance.SetString(STRING_PARAMS.clientVersion, Application.version);
            PersistentDataObject.instance.SetString(STRING_PARAMS.transactionServer, "GOOGLE");

            // LoadData only parses the JSON; applying it waits for Start.
            LoadData();

            DOTween.Init();
        }
        else {
            Destroy(gameObject);
        }
	}

    void Start() {
        if (canLoadData) gameData.ApplyData(); // card levels back to the items, once every manager is awake
        Utils.Log("NOTIFICATION-MISS-1");
        // Cancels the notification stored on the previous launch and schedules a new one 72 hours
        // ahead, so each launch pushes the reminder back. The new id replaces the old one under
        // MISS_YOU_NOTIFICATION_ID.
        missYouNotificationID = PlayerPrefsX.GetInt("MISS_YOU_NOTIFICATION_ID", -1);
        if(missYouNotificationID != -1) {
            NotificationManager.Cancel(missYouNotificationID);
        }

        // The localized text holds line breaks as a backslash followed by n, and Replace turns
        // them into real newlines.
        string title = LanguageManager.Instance.GetTextValue("NOTIFICATION_SKULLS_MISS_YOU").Replace("\\n", "\n");
        TimeSpan when = new TimeSpan(72, 0, 0);

        missYouNotificationID = NotificationManager.SendWithAppIcon(when, "Skull Towers", title, Color.white, NotificationIcon.IconBlack, true);
        PlayerPrefsX.SetInt("MISS_YOU_NOTIFICATION_ID", missYouNotificationID);
        Utils.Log("NOTIFICATION-MISS-2");
    }

    void Update() {
        if (OnUpdate != null) {
            OnUpdate();
        }
    }

    /// <summary>
    /// Clearing FIRST_SESSION on quit makes the next Awake load firstSession as false.
    /// </summary>
    void OnApplicationQuit()
    {
        Utils.Log("QUITGAME1");
        PlayerPrefsX.SetBool("FIRST_SESSION", false);
        Utils.Log("QUITGAME2");
    }

    /// <summary>
    /// An empty GameData string leads to a fresh GameData and canLoadData false, so Start skips
    /// ApplyData.
    /// </summary>
    void LoadData() {
        string gameDataString = PlayerPrefsX.GetString("GameData", string.Empty);
        Utils.Log("Load: " + gameDataString);
        if(gameDataString.Length > 0) {
            Utils.Log("Data Exist");
            canLoadData = true;
            gameData = JsonUtility.FromJson<GameData>(gameDataString);
        }
        else {
            Utils.Log("Create Data");
            canLoadData = false;
            gameData = new GameData();
        }
    }

    /// <summary>
    /// ClearData and then UpdateData rebuild gameData from the current game state. The JSON is
    /// written only when levelsData holds exactly 18 entries, so any other count keeps the
    /// previously saved GameData.
    /// </summary>
    void SaveGameData() {
        Utils.Log("SAVEDATA");
        gameData.ClearData();
        gameData.UpdateData();

        if(gameData.levelsData.Count == 18) {
            string gameDataString = JsonUtility.ToJson(gameData, true);
            Utils.Log("Save: " + gameDataString);
            if(gameDataString.Length > 0) {
                PlayerPrefsX.SetString("GameData", gameDataString);
            }
        }
        
    }

    /// <summary>
    /// Nothing is saved until the tutorial is done, so progress made during the tutorial never
    /// reaches GameData.
    /// </summary>
    public void UpdateGameInfo() {
        if (tutorialDone) {
            SaveGameData();
        }
    }

    /// <summary>
    /// This and the next two methods set the field and persist it in one call, unlike the
    /// parameterless Update... methods, which only persist.
    /// </summary>
    public void UpdateLevel(int newLevel) {
        level = newLevel;
        PlayerPrefsX.SetInt("LEVEL", level);
    }

    public void UpdateStars(int newStars) {
        stars = newStars;
        PlayerPrefsX.SetInt("STARS", stars);
    }

    public void UpdateEnergy(int newEnergy) {
        energy = newEnergy;
        PlayerPrefsX.SetInt("ENERGY", energy);
    }

    public void UpdateFirstSkullChest() {
        PlayerPrefsX.SetBool("FIRST_SKULL_CHEST_OPENED", firstSkullChestOpened);
    }

    public void UpdateSkullsGainedInfo() {
        PlayerPrefsX.SetInt("SKULLS_GAINED", skullsGained);
    }

    public void UpdateProgressLevelsInfo()
    {
        PlayerPrefsX.SetInt("PROGRESS_LEVELS_COMPLETED", progressLevelsCompleted);
    }

    public void UpdateVideosInfo()
    {
        PlayerPrefsX.SetInt("TOTAL_VIDEOS", totalVideos);
    }

    public void UpdateSoundInfo() {
        PlayerPrefsX.SetFloat("SOUND_ACTIVE", soundVolume);
        PlayerPrefsX.SetFloat("MUSIC_ACTIVE", musicVolume);
    }

    /// <summary>
    /// The date is stored as culture-formatted text, which Awake parses back with TryParse.
    /// </summary>
    public void UpdateEnergyInfo() {
        Utils.Log("DateSavedLastEnergyCheck: " + lastEnergyCheck.ToString());
        PlayerPrefsX.SetString("LAST_ENERGY_CHECK", lastEnergyCheck.ToString());
    }

    public void UpdateFreeChestInfo() {
        Utils.Log("DateSavedFreeChest: " + lastFreeChestOpened.ToString());
        PlayerPrefsX.SetString("LAST_FREE_CHEST_OPENED", lastFreeChestOpened.ToString());
    }

    public void UpdateQuestsInfo() {
        Utils.Log("DateSavedQuests: " + lastQuestsReload.ToString());
        PlayerPrefsX.SetString("LAST_QUESTS_RELOAD", lastQuestsReload.ToString());
    }

    public void UpdateQuestsState() {
        Utils.Log("UpdateQuestsState: " + questsState);
        PlayerPrefsX.SetInt("QUESTS_STATE", questsState);
    }

    public void UpdateSkullChestInfo() {
        PlayerPrefsX.SetBool("SKULL_CHEST_UNLOCKED", skullChestUnlocked);
        Utils.Log("DateSavedSkullChest: " + nextSkullChestUnlock.ToString());
        PlayerPrefsX.SetString("NEXT_SKULL_CHEST_UNLOCK", nextSkullChestUnlock.ToString());
    }

    public void UpdateGameStepInfo() {
        PlayerPrefsX.SetInt("FTUE_STEP", ftueStep);
    }

    /// <summary>
    /// Returns the list object held by gameData, so edits through it change gameData directly.
    /// </summary>
    public List<GameData.LevelInfo> GetLevelsInfo() {
        return gameData.levelsData;
    }

    public GameData.ElementsStack GetElementsStoreInfo() {
        return gameData.elementsStore;
    }

    public GameData.UserInfo GetUserInfo()
    {
        return gameData.userInfo;
    }

    public GameData.QuestsInfo GetQuestsInfo()
    {
        return gameData.questsData;
    }

    public void StarterPackDone() {
        isStarterPackActive = false;
        PlayerPrefsX.SetBool("STARTER_PACK", isStarterPackActive);
    }

    /// <summary>
    /// Uses width divided by height. For example, 2340x1080 gives 2.17 (LARGE_PHONE), 1920x1080
    /// gives 1.78 (PHONE) and 2048x1536 gives 1.33 (TABLET). A ratio of exactly 1.85 counts as
    /// PHONE.
    /// </summary>
    DEVICE_TYPE GetDeviceType() {
        float ratio = (float)Screen.width / (float)Screen.height;
        Utils.Log("Ratio: " + ratio);

        if(ratio > 1.85f) {
            Utils.Log("Platform: Large Phone");
            return DEVICE_TYPE.LARGE_PHONE;
        }
        else if(ratio > 1.55f) {
            Utils.Log("Platform: Phone");
            return DEVICE_TYPE.PHONE;
        }
        else {
            Utils.Log("Platform: Tablet");
            return DEVICE_TYPE.TABLET;
        }

    }

    /// <summary>
    /// Subscribed to EventsManager.OnChangeSound in Awake, and writes both volumes even when only
    /// one changed. Audio stops only when both are exactly 0, so 0.01 on either keeps it running.
    /// </summary>
    public void ChangeSound() {
        PlayerPrefsX.SetFloat("SOUND_ACTIVE", soundVolume);
        PlayerPrefsX.SetFloat("MUSIC_ACTIVE", musicVolume);

        AudioListener.pause = soundVolume.Equals(0) && musicVolume.Equals(0);
    }

    public void FtueDone()
    {
        ftueDone = true;
        PlayerPrefsX.SetBool("FTUE_DONE", true);
    }

    /// <summary>
    /// The flag is set before UpdateGameInfo, which lets that call do the first SaveGameData.
    /// </summary>
    public void TutorialDone() {
        tutorialDone = true;
        PlayerPrefsX.SetBool("TUTORIAL", true);
        UpdateGameInfo();
    }

    public void TutorialBarricadeDone() {
        tutorialBarricadeDone = true;
        PlayerPrefsX.SetBool("TUTORIAL_BARRICADE", true);
    }

    public void TutorialBracerDone() {
        tutorialBracerDone = true;
        PlayerPrefsX.SetBool("TUTORIAL_BRACER", true);
    }

    /// <summary>
    /// Does nothing while the player character is dead. Otherwise it toggles timeScale between 0
    /// and 1 and raises OnPause or OnUnPause. Pausing hides an active tutorial hand, and the
    /// matching unpause brings it back with ActivateHand(0f).
    /// </summary>
    public void DoPause() {
        if (!LevelSettings.instance.characterController.IsDead()) {
            if (isPaused) {
                Time.timeScale = 1f;
            } else {
                Time.timeScale = 0f;
            }

            isPaused = !isPaused;

            if (isPaused) {
                OnPause();

                if(TutorialManager.instance.hand.activeSelf) {
                    recoverHand = true;
                    TutorialManager.instance.DeactivateHand();
                }
            }
            else {
                OnUnPause();

                if(recoverHand) {
                    recoverHand = false;
                    TutorialManager.instance.ActivateHand(0f);
                }
            }
        }
    }

    public void QuitGame() {
        Application.Quit();
    }

    /// <summary>
    /// Listeners are notified only after LanguageManager has switched, so their handlers read texts
    /// in the new language.
    /// </summary>
    public void ChangeLanguage(string lang) {
        currentLanguage = lang;
        PlayerPrefsX.SetString("CURRENT_LANGUAGE", lang);
        LanguageManager.Instance.ChangeLanguage(currentLanguage);
        if (OnLanguageChanged != null) {
            OnLanguageChanged();
        }
    }

    /// <summary>
    /// For the main menu, music and the main panel are set up before the fade. Music is stopped
    /// first only when LevelSettings.instance exists. The scene change itself runs through
    /// FadeBlack: ActivateLoadingScreen is subscribed to OnFadeBlack, and the loading screen is
    /// given the scene name.
    /// </summary>
    public void LoadScene(string scene) {

        Utils.Log("Load Scene");

        if (scene.Equals("1_MainMenu")) {
            if (LevelSettings.instance != null) {
                SoundManager.instance.StopMusic();
            }
            GUIManagerMenu.instance.OpenMainPanel(true);
            SoundManager.instance.PlayMusic(menuMusic, true, 1f);
        }

        FadeBlack.OnFadeBlack += GUIManagerMenu.instance.ActivateLoadingScreen;
        GUIManagerMenu.instance.loadingScreen.sceneToLoad = scene;
        GUIManagerMenu.instance.fadeBlack.StartFadeBlack();
    }

    /// <summary>
    /// Loads straight away with no fade or loading screen. The menu setup follows the load call
    /// instead of coming before it.
    /// </summary>
    public void LoadSceneNow(string scene) {
        SceneManager.LoadScene(scene);

        if (scene.Equals("1_MainMenu")) {
            if (LevelSettings.instance != null) {
                SoundManager.instance.StopMusic();
            }
            GUIManagerMenu.instance.OpenMainPanel(true);
            SoundManager.instance.PlayMusic(menuMusic, true, 1f);
        }
    }

    /// <summary>
    /// Persists that the rate-us prompt was shown, and Awake reads it into rateUsShown on the next
    /// launch.
    /// </summary>
    public void DoRateUs() {
        PlayerPrefsX.SetBool("RATE_US_SHOWN", true);
        rateUsShown = true;
    }
}
