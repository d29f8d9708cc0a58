/*
 * Exercises game start-up on a simulated engine host: language and device type, the first profile,
 * the reminder notification, the title scene's fade into the next scene, and which progress and
 * settings survive a restart. Each test sets host state (language, screen, network, PlayerPrefsX
 * keys), builds the persistent managers or a scene, and steps the host before asserting. Restart
 * keeps the saved data, so assertions made after it check what the rebuilt managers read back.
 * Dispose restores language, network and screen defaults because every test in the collection
 * shares the static Host.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Enums;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit runs tests of one collection one at a time, so tests that share the static Host never run
/// in parallel.
/// </summary>
[Collection("engine")]
public class StartupTests : Game, IDisposable
{
    /// <summary>A restart of the game on the same device: the engine is reset, the data folder kept, the managers built again.</summary>
    static void Restart()
    {
        Host.Reset();
        Scenes.BuildPersistentManagers();
        // Every build is followed by one step, so the new managers get an engine frame before
        // anything reads them.
        Host.Step();
    }

    [Fact]
    public void StartUpLoadsTheProfileAndKeepsOneMissYouReminder()
    {
        // A fresh install on a Spanish 2:1 phone.
        Host.SystemLanguage = SystemLanguage.Spanish;
        // 2160x1080 is a 2:1 screen and comes out as LARGE_PHONE; the 2048x1536 (4:3) screen used
        // later comes out as TABLET.
        Host.SetScreen(2160, 1080);
        Scenes.BuildPersistentManagers();
        Host.Step();
        GameManager game = GameManager.instance;
        Assert.Equal(12, game.energy);
        Assert.Equal("es", game.currentLanguage);
        Assert.Equal(DEVICE_TYPE.LARGE_PHONE, game.deviceType);
        // A fresh install has nothing saved yet, so canLoadData is false even though the profile
        // starts at 12 energy.
        Assert.False(game.canLoadData);
        ScheduledNotification reminder = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal(TimeSpan.FromHours(72), reminder.Delay);
        Assert.Equal("Skull Towers", reminder.Title);
        Assert.StartsWith("¡Tus torres te echan de menos!\nVuelve", reminder.Message);

        // The player spends energy and finishes the tutorial; the next start is on an English tablet,
        // and the device still holds the reminder of the first run (the same id).
        UserManager.instance.ModifyEnergy(-4);
        game.TutorialDone();
        Host.SystemLanguage = SystemLanguage.English;
        Host.SetScreen(2048, 1536);
        Host.Reset();
        // Scheduling after the reset returns the first run's id, which sets up the device as still
        // holding the old reminder. Start-up must then leave exactly one reminder, under a new id
        // that is stored in MISS_YOU_NOTIFICATION_ID.
        int old = NotificationManager.SendWithAppIcon(TimeSpan.FromHours(72), "Skull Towers", "", Color.white, NotificationIcon.IconBlack, true);
        Assert.Equal(reminder.Id, old);
        Scenes.BuildPersistentManagers();
        Host.Step();
        game = GameManager.instance;
        Assert.Equal(8, game.energy);
        Assert.Equal("en", game.currentLanguage);
        Assert.Equal(DEVICE_TYPE.TABLET, game.deviceType);
        Assert.True(game.tutorialDone);
        Assert.True(game.canLoadData);
        reminder = Assert.Single(NotificationManager.Scheduled);
        Assert.NotEqual(old, reminder.Id);
        Assert.Equal(reminder.Id, PlayerPrefsX.GetInt("MISS_YOU_NOTIFICATION_ID"));
        Assert.StartsWith("Your towers miss you!\n", reminder.Message);
    }

    [Theory]
    [InlineData(false, SystemLanguage.Spanish, "2_Level")]
    [InlineData(true, SystemLanguage.English, "1_MainMenu")]
    public void FirstTouchOnTheTitleFadesAndLoadsTheNextSceneWithATip(bool tutorialDone, SystemLanguage language, string next)
    {
        Host.SystemLanguage = language;
        PlayerPrefsX.SetBool("TUTORIAL", tutorialDone);
        // Each scene that loads is built by this handler, so the title can hand over to the next
        // scene. The finally block removes the handler so it does not carry into other tests.
        SceneManager.sceneLoaded += Build;
        try
        {
            InitDirector title = Scenes.BuildTitleScene();
            Image black = title.fadeBlack.GetComponent<Image>();
            // Two seconds let the opening fade end, which disables the black overlay before the
            // touch.
            Host.Run(2f);
            Assert.False(black.enabled);
            Host.Touch(new Vector2(960, 540), TouchPhase.Began);
            Host.Step();
            Assert.True(black.enabled);
            Assert.False(title.loadingScreen.gameObject.activeSelf);
            // The loading screen must appear within one second, and by then the overlay is fully
            // opaque (alpha 1 to two decimals).
            Assert.True(Host.RunUntil(() => title.loadingScreen.gameObject.activeSelf, 1f));
            Assert.Equal(1f, black.color.a, 2);
            LocalizedAsset tip = title.loadingScreen.tipsText;
            Match key = Regex.Match(tip.localizedKey, "^TIP([0-9]+)$");
            // The tip key must be TIP followed by a number from 1 to 26, and its shown text must
            // equal that key's localized value.
            Assert.InRange(int.Parse(key.Groups[1].Value), 1, 26);
            Assert.Equal(LanguageManager.Instance.GetTextValue(tip.localizedKey), tip.GetComponent<Text>().text);
            Assert.False(string.IsNullOrEmpty(tip.GetComponent<Text>().text));
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == next, 10f));
        }
        finally { SceneManager.sceneLoaded -= Build; }
    }

    static void Build(Scene scene, LoadSceneMode mode) { Scenes.BuildScene(scene.name); }

    [Fact]
    public void ProgressSavedAfterTheTutorialIsBackAfterARestart()
    {
        // With the tutorial marked done, each progress change below is written to GameData, which
        // the assertion after the claim checks.
        PlayerPrefsX.SetBool("TUTORIAL", true);
        Scenes.BuildPersistentManagers();
        Host.Step();
        // Play: clear level 1 on easy, open a wooden chest, claim the first quest.
        LevelManager levels = LevelManager.instance;
        levels.levelSelected = 0;
        levels.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
        levels.CompleteLevel();
        GachaManager.instance.GenerateWoodenChestRewards(false);
        QuestManager.instance.ClaimReward(1);
        Assert.NotEqual("", PlayerPrefsX.GetString("GameData"));
        // This snapshot must equal the one taken after the restart, so every field it lists has to
        // be saved and reloaded.
        string before = Progress();
        Assert.Contains("L0=EASY", before);
        Assert.Contains("L1=UNCOMPLETED", before);
        Assert.Contains("claimed=True", before);

        Restart();
        Assert.True(GameManager.instance.canLoadData);
        Assert.Equal(before, Progress());
    }

    /// <summary>What the player sees of the progress, as the managers hold it.</summary>
    static string Progress()
    {
        LevelManager l = LevelManager.instance;
        ElementsStore s = ElementsStore.instance;
        GachaManager g = GachaManager.instance;
        Func<StoreElement[], string> states = e => string.Join(",", e.Select(x => x.state));
        // Null entries in the gacha arrays are skipped, so only existing cards appear, each as
        // level:amount.
        Func<GachaManager.GachaElement[], string> cards = e => string.Join(",", e.Where(x => x != null).Select(x => x.level + ":" + x.amount.amount));
        return string.Join(" ",
            string.Join(" ", l.levels.Select((x, i) => "L" + i + "=" + x.levelInfoData.levelState + "/" + x.itemsReward.easy.item + "/" + l.chests[i].state)),
            states(s.towers), states(s.strategics), states(s.bows), states(s.bracers), states(s.arrows), states(s.enemies),
            cards(g.towers), cards(g.strategics), cards(g.bows), cards(g.bracers), cards(g.arrows),
            "gold=" + UserManager.instance.GetGold(), "gems=" + UserManager.instance.GetGems(), "stars=" + UserManager.instance.currentStars,
            string.Join(" ", QuestManager.instance.activeQuests.Select(q => q.quest.questType + ":" + q.quest.target + ":" + q.quest.progress + ":" + q.quest.rewardAmount + " claimed=" + q.claimed)));
    }

    [Fact]
    public void NothingIsSavedBeforeTheTutorialIsDone()
    {
        Scenes.BuildPersistentManagers();
        Host.Step();
        UserManager.instance.ModifyGold(100);
        // The TUTORIAL flag is never set here, so a gold change must leave GameData empty.
        Assert.Equal("", PlayerPrefsX.GetString("GameData"));
    }

    [Fact]
    public void SettingsTurnSoundOffAndOnAcrossRestartsOpenPrivacyOnlyOnlineAndClose()
    {
        GUIManagerMenu menu = Scenes.BuildMainMenuScene();
        Host.Step();
        menu.mainPanel.transform.Find("SettingsButton").GetComponent<Button>().onClick.Invoke();
        SettingsPanel settings = menu.settingsPanel.GetComponent<SettingsPanel>();
        Assert.True(settings.gameObject.activeInHierarchy);
        settings.musicOffButton.onClick.Invoke();
        settings.soundsOffButton.onClick.Invoke();
        // Switching both music and sounds off sets every AudioSource on the SoundManager to volume
        // 0.
        Assert.All(SoundManager.instance.GetComponents<AudioSource>(), a => Assert.Equal(0f, a.volume));

        Restart();
        Assert.Equal(0f, GameManager.instance.musicVolume);
        Assert.Equal(0f, GameManager.instance.soundVolume);
        Assert.All(SoundManager.instance.GetComponents<AudioSource>(), a => Assert.Equal(0f, a.volume));
        // The restart built a new menu, so the panel is looked up again through the new instance.
        settings = GUIManagerMenu.instance.settingsPanel.GetComponent<SettingsPanel>();
        settings.musicOnButton.onClick.Invoke();
        settings.soundsOnButton.onClick.Invoke();
        Restart();
        Assert.Equal(1f, GameManager.instance.musicVolume);
        Assert.Equal(1f, GameManager.instance.soundVolume);
        Assert.All(SoundManager.instance.GetComponents<AudioSource>(), a => Assert.Equal(1f, a.volume));

        menu = GUIManagerMenu.instance;
        menu.OpenSettingsPanel();
        settings = menu.settingsPanel.GetComponent<SettingsPanel>();
        // Clearing the last URL means a click made offline can be told apart by leaving it null.
        Application.lastOpenedURL = null;
        Host.Online = false;
        settings.privacySettingsButton.onClick.Invoke();
        Assert.Null(Application.lastOpenedURL);
        Host.Online = true;
        settings.privacySettingsButton.onClick.Invoke();
        Assert.Equal("https://studio.example/product-privacy/", Application.lastOpenedURL);
        settings.closeButton.onClick.Invoke();
        Assert.False(menu.settingsPanel.activeSelf);
        Assert.True(menu.mainPanel.activeInHierarchy);
    }

    /// <summary>
    /// Because the class names IDisposable again, this new method (not the base one) is the one
    /// xUnit calls. It still calls base.Dispose last.
    /// </summary>
    public new void Dispose()
    {
        Host.SystemLanguage = SystemLanguage.English;
        Host.Online = true;
        Host.SetScreen(1080, 1920);
        base.Dispose();
    }
}
