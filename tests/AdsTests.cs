/*
 * Drives the menu and level scenes through Host to check what each reward video pays out: chest
 * gold multiplied, an extra card, a lost level continued, energy refilled, a quest replaced, plus
 * the interstitial shown on pause. Fyber.Ads.VideoFails decides whether the next video succeeds,
 * so each Theory runs both outcomes. LostLevel and TapUntilVideo bring a scene to the point where
 * a video is offered, and the tests then press that button. The "engine" collection keeps these
 * tests from running in parallel with others that share the engine's static state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The reward videos (AdsManager and the Fyber stand-in) and the screens they pay out to.</summary>
[Collection("engine")]
public class AdsTests : Game
{
    /// <summary>Level 1 (two waves of one knight each) played until the knight reaches the archer: the continue offer is up.</summary>
    static LevelSettings LostLevel()
    {
        Menu();
        UserManager.instance.selectedArrows = UserManager.instance.arrows.ToList();   // the quiver the equipment panel fills
        // Speed 20 lets the knight reach the archer within the 10-second wait for the video panel
        // below.
        ElementsStore.instance.GetElement(ELEMENT_TYPE.ENEMY_MEDIEVAL).GetComponent<EnemyController>().speedMoving = 20;
        LevelManager.instance.levels[0].stageInfo = Scenes.StagePrefab("Stage", Scenes.Wave(10, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL), Scenes.Wave(10, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        LevelManager.instance.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
        LevelManager.instance.energySelected = 4;
        Host.SetScene("2_Level");
        LevelSettings level = Scenes.BuildLevelScene();
        // RunUntil gives false when the condition still fails after the given seconds, and the
        // Assert then fails the test.
        Assert.True(Host.RunUntil(() => level.guiManager.startBattleButton.gameObject.activeSelf, 5f));
        level.guiManager.startBattleButton.onClick.Invoke();
        // The video panel showing is the continue offer; the archer is dead by then.
        Assert.True(Host.RunUntil(() => level.guiManager.videoPanel.activeSelf, 10f));
        Assert.True(level.characterController.IsDead());
        return level;
    }

    /// <summary>Taps the chest, each time once the card has settled, until the video offer shows.</summary>
    static void TapUntilVideo(ChestPanel panel)
    {
        // One frame first, so the chest panel opened by the caller has run before the first tap.
        Host.Step();
        // At most 10 taps of 2 seconds each, about 20 seconds of game time, before the Assert
        // below fails.
        for (int taps = 0; taps < 10 && !panel.videoButton.gameObject.activeSelf; taps++)
        {
            panel.chestButton.onClick.Invoke();
            Host.Run(2f);
        }
        Assert.True(panel.videoButton.gameObject.activeSelf);
    }

    [Fact]
    public void LevelChestGoldIsMultipliedByVideo()
    {
        ChestPanel panel = Menu().chestPanelScript;
        panel.doubleProb = 0f; panel.tripleProb = 1f;   // the draw always gives x3
        LevelManager.instance.currentGoldReward = 100;   // what the level panel sets for level 1
        LevelManager.instance.currentItemReward = LevelManager.instance.levels[0].itemsReward.easy;
        int gold = UserManager.instance.GetGold();
        GUIManagerMenu.instance.ActivateLevelChest();
        // The base 100 gold is paid when the chest opens, before any tap or video.
        Assert.Equal(gold + 100, UserManager.instance.GetGold());
        TapUntilVideo(panel);
        Assert.Equal("x100", panel.cardAmount.text);
        panel.videoButton.onClick.Invoke();
        Host.Run(2f);
        // With a forced x3 the total is 300, so the video adds 200 on top of the 100 already paid.
        Assert.Equal(gold + 300, UserManager.instance.GetGold());
        Assert.Equal("x300", panel.cardAmount.text);
        // The offer hides after one use, so the multiplier cannot be claimed twice.
        Assert.False(panel.videoButton.gameObject.activeSelf);
    }

    [Fact]
    public void ExtraCardIsGivenByVideo()
    {
        ChestPanel panel = Menu().chestPanelScript;
        MapChestButton chest = LevelManager.instance.chests[2];
        chest.UnlockChest();
        // Unlocking alone does not open the chest; the button's click does, and that click sets
        // GachaManager's extraReward.
        chest.GetComponent<Button>().onClick.Invoke();
        GachaManager.ItemReward extra = GachaManager.instance.extraReward;
        Assert.NotNull(extra);
        int cards = extra.element.GetComponent<GachaItem>().amountInfo.amount;
        TapUntilVideo(panel);
        // Tapping through the chest leaves the extra card's count unchanged until the video is
        // watched.
        Assert.Equal(cards, extra.element.GetComponent<GachaItem>().amountInfo.amount);
        panel.videoButton.onClick.Invoke();
        Host.Run(2f);
        Assert.Equal(cards + extra.amount, extra.element.GetComponent<GachaItem>().amountInfo.amount);
        Assert.Equal("x" + extra.amount, panel.cardAmount.text);
    }

    [Fact]
    public void LostLevelContinuesByVideoAndTheWaveReplays()
    {
        LevelSettings level = LostLevel();
        GUIManager gui = level.guiManager;
        // Kept so the check below can show that this knight is gone after the replay.
        EnemyController knight = level.stageInfo.waves[0].enemyList[0].enemyScript;
        gui.continueButton.onClick.Invoke();
        Host.Step();
        Assert.False(level.characterController.IsDead());
        Assert.False(gui.videoPanel.activeSelf);
        // A successful continue returns the stage to construction, so the battle has to be started
        // again.
        Assert.True(level.stageInfo.IsConstruction());
        Assert.True(Host.RunUntil(() => gui.startBattleButton.gameObject.activeSelf, 5f));
        gui.startBattleButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => level.stageInfo.waves[0].enemyList[0].enemyScript.gameObject.activeSelf, 3f));
        // The knight from the lost try no longer exists; the replayed wave holds a newly spawned
        // one.
        Assert.True(knight == null);
        // "1/2" shows the first of the two waves is being played again, not the second.
        Assert.Equal("1/2", gui.wavesText.text);
        Assert.False(gui.gameOver.activeSelf);
    }

    [Fact]
    public void ContinuePressedTwiceLeavesNoTimeoutToEndTheGameLater()
    {
        LevelSettings level = LostLevel();
        level.guiManager.continueButton.onClick.Invoke();
        level.guiManager.continueButton.onClick.Invoke();   // a second tap while the video loads
        // 13 seconds runs past the 12-second timeout, so a timeout left from the first tap would
        // show game over here.
        Assert.False(Host.RunUntil(() => level.guiManager.gameOver.activeSelf, 13f));
    }

    [Fact]
    public void FailedContinueVideoEndsInGameOver()
    {
        LevelSettings level = LostLevel();
        GUIManager gui = level.guiManager;
        // Set before the tap, so the video about to play reports failure.
        Fyber.Ads.VideoFails = true;
        gui.continueButton.onClick.Invoke();
        Host.Step();
        Assert.True(level.characterController.IsDead());
        Assert.True(gui.videoPanel.activeSelf);   // the offer comes back with a new countdown
        // The new countdown runs out within 4 seconds and ends in game over, which also hides the
        // offer.
        Assert.True(Host.RunUntil(() => gui.gameOver.activeSelf, 4f));
        Assert.False(gui.videoPanel.activeSelf);
        Assert.True(level.characterController.IsDead());
    }

    [Fact]
    public void ContinueVideoResultIsIgnoredOnceTimedOut()
    {
        LevelSettings level = LostLevel();
        int videos = GameManager.instance.totalVideos;
        level.guiManager.continueButton.onClick.Invoke();
        AdsManager.instance.cancelVideo = true;   // what GUIManager's 12-second timeout sets, before the video reports
        // One frame lets the video report; the cancel flag is already set, so its result is
        // dropped.
        Host.Step();
        Assert.True(level.characterController.IsDead());
        Assert.True(level.stageInfo.IsAction());
        // An unchanged totalVideos shows the dropped result was not counted as a watched video.
        Assert.Equal(videos, GameManager.instance.totalVideos);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EnergyIsRefilledByVideo(bool fails)
    {
        GUIManagerMenu menu = Menu();
        // Energy is set to 2, below the maximum, so a refill shows in the result.
        UserManager.instance.SetEnergy(2, false, false);
        // The maximum comes from the entry in playerLevels for the player's current level.
        int max = UserManager.instance.playerLevels[UserManager.instance.level].energy;
        Fyber.Ads.VideoFails = fails;
        menu.playerInfoPanelScript.buyEnergyButton.onClick.Invoke();
        Assert.True(menu.buyMorePanelScript.videoButton.gameObject.activeSelf);
        menu.buyMorePanelScript.videoButton.onClick.Invoke();
        Host.Step();
        Assert.False(menu.buyMorePanelScript.gameObject.activeSelf);
        // A failed video leaves energy at 2 and the label reads "2/" plus the maximum; a
        // successful one fills energy to the maximum.
        Assert.Equal(fails ? 2 : max, UserManager.instance.GetEnergy());
        Assert.Equal((fails ? 2 : max) + "/" + max, menu.playerInfoPanelScript.energyAmount.text);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void QuestIsReplacedByVideo(bool fails)
    {
        GUIManagerMenu menu = Menu();
        QuestManager quests = QuestManager.instance;
        Quest old = quests.activeQuests[0].quest;
        // Single throws unless exactly one quest type is not active, which the check on the
        // replacement depends on.
        QuestManager.QUEST_TYPES free = quests.quests.Select(q => q.questType).Except(quests.activeQuests.Select(a => a.quest.questType)).Single();
        Fyber.Ads.VideoFails = fails;
        menu.OpenQuestsPanel();
        // Refresh opens the buy-more panel, whose video button is tapped next.
        menu.questPanelScript.refreshButtons[1].onClick.Invoke();
        menu.buyMorePanelScript.videoButton.onClick.Invoke();
        Host.Step();
        // Three quests stay active whether or not the video works.
        Assert.Equal(3, quests.activeQuests.Count);
        if (fails) { Assert.Same(old, quests.activeQuests[0].quest); return; }
        // The replaced quest no longer exists, and the free type fills the first slot.
        Assert.True(old == null);
        Assert.Equal(free, quests.activeQuests[0].quest.questType);
    }

    [Fact]
    public void SettingsHideTheirPanelDownAndPauseShowsAnInterstitial()
    {
        GUIManagerMenu menu = Menu();
        MainButton(menu, "SettingsButton").onClick.Invoke();
        Assert.True(menu.settingsPanel.activeSelf);
        // Opened from the menu, the settings panel keeps its PanelDown part hidden.
        Assert.False(menu.settingsPanel.transform.Find("PanelDown").gameObject.activeSelf);
        UserManager.instance.selectedArrows = UserManager.instance.arrows.ToList();
        Host.SetScene("2_Level");
        LevelSettings level = Scenes.BuildLevelScene();
        Host.Step();
        // Loading the level shows no interstitial; only the pause does.
        Assert.Equal(0, Fyber.Ads.InterstitialsShown);
        level.guiManager.pauseButton.onClick.Invoke();
        Assert.True(level.guiManager.pause.activeSelf);
        Assert.Equal(1, Fyber.Ads.InterstitialsShown);
    }
}
