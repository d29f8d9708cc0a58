/*
 * Drives the main menu scene through its UI objects and checks the results. Each test sets level,
 * chest, energy or tutorial state on the singleton managers, invokes button onClick handlers
 * directly, and asserts on active flags, sprites and texts. The constructor hooks scene loading so
 * that every scene loaded during a test, such as 2_Level after going to battle, is built through
 * Scenes.BuildScene, and Dispose removes that hook. Tests that need saved state to take effect
 * call Host.Reset and then Menu() again, so the menu is rebuilt from that state. OpenLevel puts a
 * map button into a given state and taps it, which is how most tests reach the level panel.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using LS = LevelManager.LEVEL_STATE;
using TS = TutorialManager.TUTORIAL_STEPS;

/// <summary>The main menu (issue 5): world map, level details, go to battle, buy-more dialog, panels, the menu tutorial.</summary>
[Collection("engine")]
public class MenuTests : Game, IDisposable
{
    /// <summary>
    /// The handler is static, so the same delegate is added here and removed in Dispose, whichever
    /// instance runs.
    /// </summary>
    public MenuTests() { SceneManager.sceneLoaded += OnSceneLoaded; }
    /// <summary>
    /// Unhooks first, then calls the Dispose reachable by simple name; an explicit interface
    /// implementation cannot be called that way, so this does not recurse.
    /// </summary>
    void IDisposable.Dispose() { SceneManager.sceneLoaded -= OnSceneLoaded; Dispose(); }
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Scenes.BuildScene(scene.name); }


    /// <summary>
    /// Transform.Find returns null when there is no child named CloseButton, and GetComponent then
    /// throws, so a panel without that child fails the test at once.
    /// </summary>
    static Button Close(GameObject panel) { return panel.transform.Find("CloseButton").GetComponent<Button>(); }
    /// <summary>
    /// Indexes are zero-based: Level(0) is the level whose map number reads "1".
    /// </summary>
    static LevelManager.LevelInfo Level(int i) { return LevelManager.instance.levels[i]; }

    /// <summary>Level i in that state, its map button tapped: the level panel opens.</summary>
    static LevelSelectedPanel OpenLevel(GUIManagerMenu menu, int i, LS state)
    {
        // Sets the state first, then shows the peon or the flag to match it, and finally taps
        // whichever button that made visible. The returned panel is the menu's single level panel,
        // reused on every call.
        Level(i).levelInfoData.levelState = state;
        if (state == LS.UNCOMPLETED) Level(i).lvlButton.ActivatePeon(Level(i).levelInfoData.levelName);
        else Level(i).lvlButton.ActivateFlag(Level(i).levelInfoData);
        (state == LS.UNCOMPLETED ? Level(i).lvlButton.notCompletedButton : Level(i).lvlButton.completedButton).onClick.Invoke();
        return menu.levelSelectedPanelScript;
    }

    // 1. World map
    [Fact]
    public void TheMapShowsEachSavedLevelWithItsStarsAndChestAndATapOpensTheLevelPanel()
    {
        // Builds the scene once so LevelManager exists to take the states and chest changes below.
        Menu();
        // Seven states for indexes 0 to 6; index 7 is left untouched and is checked as locked
        // further down.
        LS[] states = { LS.HARD, LS.MEDIUM, LS.EASY, LS.EASY, LS.EASY, LS.EASY, LS.UNCOMPLETED };
        for (int i = 0; i < states.Length; i++) Level(i).levelInfoData.levelState = states[i];
        LevelManager.instance.chests[2].state = LevelManager.CHEST_STATE.OPENED;
        LevelManager.instance.chests[5].state = LevelManager.CHEST_STATE.UNLOCKED;
        GameManager.instance.UpdateGameInfo();
        // The restart, followed by a second Menu(), makes the map below be drawn from the updated
        // game info, not from the objects edited above.
        Host.Reset();
        GUIManagerMenu menu = Menu();

        // Indexes 0, 1 and 2 hold HARD, MEDIUM and EASY. For example, i = 1 expects the normal
        // flag, 3 - 1 = 2 lit stars and the label "2".
        for (int i = 0; i < 3; i++)
        {
            MapElementButton b = Level(i).lvlButton;
            Assert.True(b.completedButton.gameObject.activeSelf);
            Assert.False(b.notCompletedButton.gameObject.activeSelf);
            Assert.Equal(new[] { b.hardFlagNormal, b.normalFlagNormal, b.easyFlagNormal }[i], b.completedButton.image.sprite);
            Assert.Equal(3 - i, b.stars.Count(s => s.sprite == b.starOn));
            Assert.Equal((i + 1).ToString(), b.levelNumberText.text);
        }
        // Index 6 was set UNCOMPLETED, so it shows the peon button; index 7 got no state and shows
        // no button and no number.
        MapElementButton open = Level(6).lvlButton, locked = Level(7).lvlButton;
        Assert.True(open.notCompletedButton.gameObject.activeSelf);
        Assert.False(open.completedButton.gameObject.activeSelf);
        Assert.Equal("7", open.levelNumberText.text);
        Assert.False(locked.notCompletedButton.gameObject.activeSelf || locked.completedButton.gameObject.activeSelf || locked.levelNumberText.gameObject.activeSelf);

        var chests = LevelManager.instance.chests;
        // Chest indexes follow level indexes, so chests[0] sits on level 1.
        Assert.False(chests[0].gameObject.activeSelf);   // no chest on level 1
        Assert.False(chests[2].gameObject.activeSelf);   // opened
        // Chest 8 had no state set, so this checks the default: visible without glow.
        Assert.True(chests[8].gameObject.activeSelf);    // locked: shown, without glow
        Assert.False(chests[8].glowChest.gameObject.activeSelf);
        Assert.True(chests[5].glowChest.gameObject.activeSelf);
        // Tapping the glowing chest both opens the chest panel and marks the chest OPENED.
        chests[5].GetComponent<Button>().onClick.Invoke();
        Assert.True(menu.chestPanelScript.gameObject.activeSelf);
        Assert.Equal(LevelManager.CHEST_STATE.OPENED, chests[5].state);
        menu.CloseChestPanel();

        // Level 2 was saved as MEDIUM. The panel must keep a reference to the tapped button and
        // open on hard, whose gold reads "100".
        Level(1).lvlButton.completedButton.onClick.Invoke();
        Assert.True(menu.levelSelectedPanel.activeSelf);
        Assert.Same(Level(1).lvlButton, menu.levelSelectedPanelScript.levelButton);
        Assert.Equal("2", menu.levelSelectedPanelScript.levelNumberText.text);
        Assert.Equal("100", menu.levelSelectedPanelScript.coinsAmount.text);   // cleared on normal: opens on hard
    }

    // 2. Level details: the tabs the level's state unlocks, and what each difficulty shows
    [Theory]
    [InlineData(LS.UNCOMPLETED, false, false, 0)]
    [InlineData(LS.EASY_MEDIUM, true, false, 1)]
    [InlineData(LS.COMPLETED, true, true, 2)]
    [InlineData(LS.HARD, true, true, 2)]
    public void TheLevelPanelUnlocksTabsByStateAndShowsRewardsEnemiesAndEnergy(LS state, bool medium, bool hard, int shown)
    {
        GUIManagerMenu menu = Menu();
        LevelSelectedPanel panel = OpenLevel(menu, 0, state);
        // Expected texts for level 1, indexed by difficulty.
        string[] coins = { "50", "75", "100" }, energy = { "4", "5", "6" }, items = { "x5", "x10", "x15" };
        Action<int> showing = d =>
        {
            Assert.Equal(coins[d], panel.coinsAmount.text);
            Assert.Equal(energy[d], panel.energyNeeded.text);
            Assert.Equal(items[d], panel.itemAmount.text);
        };
        // A locked medium tab is the dummy image with the disabled sprite.
        Assert.Equal(!medium, panel.mediumButtonDummy.gameObject.activeSelf && panel.mediumButtonDummy.sprite == panel.disabledButton);
        Assert.Equal(medium, panel.mediumStars.activeSelf);
        Assert.Equal(!hard, panel.hardStarsDisabled.activeSelf);
        showing(shown);
        Assert.Equal(ElementsStore.instance.GetElement(ELEMENT_TYPE.ARROW_FIRE).GetComponent<ItemInfo>().bookIcon, panel.item.sprite);
        ELEMENT_TYPE[] enemies = { ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_ESCUDERO };
        // Only active enemy buttons are compared, and in order, so any extra or reordered enemy
        // fails.
        Assert.Equal(enemies.Select(e => ElementsStore.instance.GetElement(e).GetComponent<ItemInfo>().bookIcon), panel.enemiesButtons.Where(b => b.gameObject.activeSelf).Select(b => b.image.sprite));

        // Easy is always selectable and resets the display to index 0.
        panel.easyButton.onClick.Invoke();
        showing(0);
        panel.hardButton.onClick.Invoke();
        // A locked hard tab ignores the tap, so easy, just chosen, stays shown.
        showing(hard ? 2 : 0);
        panel.mediumButton.onClick.Invoke();
        // A locked medium tab leaves the previous choice: hard if it was unlocked and just
        // pressed, else easy. With UNCOMPLETED every step shows index 0.
        showing(medium ? 1 : hard ? 2 : 0);
    }

    // 2. missionClear tells of the panel's own level, not of the level started last
    [Fact]
    public void MissionClearIsTheChosenDifficultyAgainstThePanelsOwnLevel()
    {
        GUIManagerMenu menu = Menu();
        Level(0).levelInfoData.levelState = LS.MEDIUM;
        // levelSelected points at the other level, so the flag can only come from the panel's own
        // level.
        LevelManager.instance.levelSelected = 0;   // level 1 was the last one started
        // Level 2 is uncompleted, so its default difficulty is not cleared and the flag is false.
        OpenLevel(menu, 1, LS.UNCOMPLETED);
        Assert.False(PersistentDataObject.instance.GetBool(BOOL_PARAMS.missionClear));
        menu.levelSelectedPanelScript.closeButton.onClick.Invoke();
        LevelManager.instance.levelSelected = 1;
        // Level 1 cleared on MEDIUM with easy chosen gives true, while levelSelected now points at
        // the uncompleted level 2.
        OpenLevel(menu, 0, LS.MEDIUM).easyButton.onClick.Invoke();
        Assert.True(PersistentDataObject.instance.GetBool(BOOL_PARAMS.missionClear));
    }

    // 2. Play: the equipment panel with enough energy, else the energy refill (which refreshes the panel)
    [Fact]
    public void PlayWithoutEnoughEnergyOffersTheRefillAndWithEnoughOpensTheEquipment()
    {
        GUIManagerMenu menu = Menu();
        // 3 energy is below the 4 that level 1 on easy needs. 18 gems is exactly the refill price,
        // (12 - 3) * 2.
        UserManager.instance.SetEnergy(3, false, false);
        UserManager.instance.userInfo.gems = 18;
        LevelSelectedPanel panel = OpenLevel(menu, 0, LS.UNCOMPLETED);
        Assert.False(panel.equipmentButton.interactable);
        Assert.True(panel.equipmentButtonDummy.gameObject.activeSelf);
        // While the real button is not interactable, the dummy takes the tap and opens the refill
        // dialog instead.
        panel.equipmentButtonDummy.onClick.Invoke();
        BuyMorePanel buy = menu.buyMorePanelScript;
        Assert.True(buy.gameObject.activeSelf);
        Assert.Equal("Refill energy", buy.label.GetComponent<Text>().text);
        Assert.Equal("18", buy.amount.text);   // (12 - 3) * 2 gems
        // Buying refills to 12 and updates the already open panel; it is not reopened.
        buy.buyButton.onClick.Invoke();
        Assert.Equal(12, UserManager.instance.GetEnergy());
        Assert.True(panel.equipmentButton.interactable);
        Assert.False(panel.equipmentButtonDummy.gameObject.activeSelf);

        panel.equipmentButton.onClick.Invoke();
        Assert.True(menu.equipmentPanelScript.gameObject.activeSelf);
        Assert.False(menu.levelSelectedPanel.activeSelf);
        Assert.False(menu.mainPanel.activeSelf);
        // Opening the equipment sets the chosen difficulty's rewards (easy: 50 gold) but does not
        // spend energy yet.
        Assert.Equal(50, LevelManager.instance.currentGoldReward);
        Assert.Equal(Level(0).itemsReward.easy.amount, LevelManager.instance.currentItemReward.amount);
        Assert.Equal(12, UserManager.instance.GetEnergy());   // spent only on going to battle
    }

    // 3. Go to battle
    [Fact]
    public void GoToBattleSpendsTheChosenEnergyAndLoadsTheLevelBehindTheLoadingScreen()
    {
        GUIManagerMenu menu = Menu();
        // A level cleared on EASY opens on normal, which costs 5 energy.
        OpenLevel(menu, 1, LS.EASY).equipmentButton.onClick.Invoke();   // level 2 on normal, 5 energy
        menu.equipmentPanelScript.goToBattleButton.onClick.Invoke();
        LevelManager levels = LevelManager.instance;
        Assert.Equal(5, levels.energySelected);
        // 12 - 5 = 7: energy is spent when Go to battle is pressed.
        Assert.Equal(7, UserManager.instance.GetEnergy());
        Assert.Equal(1, levels.levelSelected);
        // levelStateSelected holds the chosen difficulty, not the level's saved state.
        Assert.Equal(LS.MEDIUM, levels.levelStateSelected);
        Assert.False(menu.equipmentPanelScript.gameObject.activeSelf);
        // The loading screen must show while still in 1_MainMenu, then hide only once 2_Level is
        // loaded.
        Until(() => menu.loadingScreen.gameObject.activeSelf, 2);
        Assert.Equal("1_MainMenu", Scene());
        Until(() => Scene() == "2_Level" && !menu.loadingScreen.gameObject.activeSelf, 5);
        Assert.NotNull(LevelSettings.instance);
        Assert.False(menu.menuCamera.activeSelf);
        Assert.False(menu.mainPanel.activeSelf);
    }

    // 4. Buy-more dialog
    [Fact]
    public void TheBuyMoreDialogShowsItsTextsAndAmountAndRunsTheGivenActions()
    {
        GUIManagerMenu menu = Menu();
        BuyMorePanel buy = menu.buyMorePanelScript;
        int bought = 0, watched = 0;
        // Keys are shown as their English texts. OpenBuyMore uses the gold icon and hides the
        // video button.
        buy.OpenBuyMore("NOT_ENOUGH_GOLD_LABEL", "BUY_MORE_QUESTION_LABEL", 25);
        Assert.True(buy.gameObject.activeSelf);
        Assert.Equal("Not enough gold", buy.label.GetComponent<Text>().text);
        Assert.Equal("Do you want to buy the missing gold?", buy.question.GetComponent<Text>().text);
        Assert.Equal("25", buy.amount.text);
        Assert.Same(buy.goldSprite, buy.amountIcon.sprite);
        Assert.False(buy.videoButton.gameObject.activeSelf);
        // AddAction attaches the callback run by the buy button.
        buy.AddAction(() => bought++);
        buy.buyButton.onClick.Invoke();
        Assert.Equal(1, bought);
        buy.closeButton.onClick.Invoke();
        Assert.False(buy.gameObject.activeSelf);

        // OpenBuyItem uses the gems icon, and opening again drops the earlier buy action, as the
        // unchanged count shows.
        buy.OpenBuyItem("REFILL_ENERGY_LABEL", "REFILL_ENERGY_QUESTION", 18);
        Assert.Equal("Do you want to refill your energy?", buy.question.GetComponent<Text>().text);
        Assert.Equal("18", buy.amount.text);
        Assert.Same(buy.gemsSprite, buy.amountIcon.sprite);
        buy.buyButton.onClick.Invoke();
        Assert.Equal(1, bought);   // the last dialog's action is gone
        buy.AddAction(() => bought += 10);
        // With a video action the video and buy buttons show together, and each runs only its own
        // action: (1, 1) after the video, then (11, 1) after buying.
        buy.AddVideoAction(() => watched++);
        Assert.True(buy.videoButton.gameObject.activeSelf && buy.buyButton.gameObject.activeSelf);
        buy.videoButton.onClick.Invoke();
        Assert.Equal((1, 1), (bought, watched));
        buy.buyButton.onClick.Invoke();
        Assert.Equal((11, 1), (bought, watched));
        // Passing false hides the buy button, leaving only the video option.
        buy.AddVideoAction(() => watched++, false);
        Assert.False(buy.buyButton.gameObject.activeSelf);
        menu.CloseBuyMore();
        Assert.False(buy.gameObject.activeSelf);
    }

    // 5. Panels
    [Fact]
    public void EachPanelOpensFromTheMenuAndItsBackOrCloseButtonReturnsToTheMainPanel()
    {
        GUIManagerMenu menu = Menu();
        GameObject main = menu.mainPanel;

        MainButton(menu, "InventoryButton").onClick.Invoke();
        Assert.True(menu.inventoryPanelScript.gameObject.activeSelf);
        Assert.False(main.activeSelf);
        menu.inventoryPanelScript.backButton.onClick.Invoke();
        Assert.False(menu.inventoryPanelScript.gameObject.activeSelf);
        Assert.True(main.activeSelf);

        OpenLevel(menu, 0, LS.UNCOMPLETED).equipmentButton.onClick.Invoke();
        Assert.False(main.activeSelf);
        menu.equipmentPanelScript.backButton.onClick.Invoke();
        Assert.False(menu.equipmentPanelScript.gameObject.activeSelf);
        Assert.True(main.activeSelf && menu.menuCamera.activeSelf);

        OpenLevel(menu, 0, LS.UNCOMPLETED).closeButton.onClick.Invoke();
        Assert.False(menu.levelSelectedPanel.activeSelf);
        Assert.True(main.activeSelf);

        // Each row names a main-panel button, the panel it opens and the button that closes it;
        // the button name is the assert message, so a failure names its row.
        foreach (var (button, panel, back) in new (string, GameObject, Button)[]
        {
            ("QuestsButton", menu.questPanelScript.gameObject, menu.questPanelScript.backButton),
            ("SettingsButton", menu.settingsPanel, menu.settingsPanel.GetComponent<SettingsPanel>().closeButton),
            ("LevelUnlockButton", menu.levelUnlockPanelScript.gameObject, menu.levelUnlockPanelScript.closeButton),
            ("ShopButton", menu.shopPanelScript.gameObject, menu.shopPanelScript.closeButton),
        })
        {
            MainButton(menu, button).onClick.Invoke();
            Assert.True(panel.activeSelf, button);
            back.onClick.Invoke();
            Assert.False(panel.activeSelf, button);
            Assert.True(main.activeSelf, button);
        }
        // Opening on a zone shows that zone's object and hides the one at index 1.
        menu.OpenShopPanel(ShopPanel.ZONE.GEMS);
        Assert.True(menu.shopPanelScript.zones[(int)ShopPanel.ZONE.GEMS].activeSelf);
        Assert.False(menu.shopPanelScript.zones[1].activeSelf);
        menu.shopPanelScript.closeButton.onClick.Invoke();

        // The chest: from the map (covers the main panel), from the shop (no extra item), from a quest (over it).
        GachaManager gacha = GachaManager.instance;
        // From the map: the main panel is hidden and an extra reward is prepared.
        menu.OpenChestPanel(GachaManager.CHEST_TYPES.WOODEN_CHEST);
        Assert.True(menu.chestPanelScript.gameObject.activeSelf);
        Assert.False(main.activeSelf);
        Assert.NotNull(gacha.extraReward);
        menu.CloseChestPanel();
        Assert.False(menu.chestPanelScript.gameObject.activeSelf);
        Assert.True(main.activeSelf);
        // With true, as from the shop, no extra reward is set.
        menu.OpenChestPanel(GachaManager.CHEST_TYPES.WOODEN_CHEST, true);
        Assert.False(main.activeSelf);
        Assert.Null(gacha.extraReward);
        menu.CloseChestPanel();
        Assert.True(main.activeSelf);
        menu.OpenQuestsPanel();
        // With false as the third argument, the main panel stays visible under the chest, and
        // closing returns to the quest panel left open.
        menu.OpenChestPanel(GachaManager.CHEST_TYPES.EPIC_CHEST, true, false);
        Assert.True(main.activeSelf && menu.chestPanelScript.gameObject.activeSelf);
        menu.CloseChestPanel();
        Assert.True(main.activeSelf && menu.questPanelScript.gameObject.activeSelf);

        menu.OpenRateUs();
        Assert.True(menu.rateUsPanel.activeSelf);
        Close(menu.rateUsPanel).onClick.Invoke();
        Assert.False(menu.rateUsPanel.activeSelf);

        menu.OpenSettingsPanel();
        menu.OpenRateUs();
        // A single call closes quest, settings and rate-us together.
        menu.ResetPanels();
        Assert.False(menu.questPanelScript.gameObject.activeSelf || menu.settingsPanel.activeSelf || menu.rateUsPanel.activeSelf);
        // Hides the camera as well as the main panel; OpenMainPanel(true) brings back both.
        menu.DeactivateCamera();
        Assert.False(menu.menuCamera.activeSelf || main.activeSelf);
        menu.OpenMainPanel(true);
        Assert.True(menu.menuCamera.activeSelf && main.activeSelf);
    }

    // 6. Settings: a volume turned on again brings the sound back, even after a restart with both off
    [Fact]
    public void TurningAVolumeOnUnpausesTheSoundThatBothVolumesOffPaused()
    {
        SettingsPanel settings = Menu().settingsPanel.GetComponent<SettingsPanel>();
        settings.musicOffButton.onClick.Invoke();
        settings.soundsOffButton.onClick.Invoke();
        // Turning both volumes off pauses all audio through AudioListener.pause.
        Assert.True(AudioListener.pause);
        Host.Reset();   // the game restarts with both saved off
        settings = Menu().settingsPanel.GetComponent<SettingsPanel>();
        // After the restart the saved off settings pause audio again.
        Assert.True(AudioListener.pause);
        settings.musicOnButton.onClick.Invoke();
        Assert.False(AudioListener.pause);
        // The fallback 0f means a read of 1f proves the value was saved.
        Assert.Equal(1f, PlayerPrefsX.GetFloat("MUSIC_ACTIVE", 0f));
    }

    // 7. The menu part of the tutorial: from the tutorial chest to the second battle
    [Fact]
    public void TheMenuTutorialLeadsFromTheTutorialChestThroughInventoryLevelAndEquipmentToBattle()
    {
        // Blockers are picked by device type, so the screen size decides which blocker set is
        // checked.
        Host.SetScreen(1920, 1080);
        // Persistent managers and the level scene are built directly, without the menu, as for a
        // new player's first battle.
        Scenes.BuildPersistentManagers();   // a new player: the first battle
        Host.SetScene("2_Level");
        Scenes.BuildLevelScene();
        Host.Step();
        TutorialManager tutorial = TutorialManager.instance;
        TutorialManager.Blockers blockers = tutorial.blockers[(int)GameManager.instance.deviceType];
        GUIManagerMenu menu = GUIManagerMenu.instance;

        // Won: the victory's reward button opens the tutorial chest (STEP16); its cards are tapped out and Back pressed.
        tutorial.currentStep = TS.STEP15;
        // Completing the level at STEP15 moves the tutorial to STEP16.
        LevelManager.instance.CompleteLevel();
        Assert.Equal(TS.STEP16, tutorial.currentStep);
        ChestPanel chest = menu.chestPanelScript;
        Host.Step();
        // Taps the chest, running 2 units of time after each tap, until Back appears. The 12-tap
        // cap ends the loop if it never does.
        for (int taps = 0; taps < 12 && !chest.backButton.gameObject.activeSelf; taps++) { chest.chestButton.onClick.Invoke(); Host.Run(2f); }
        chest.backButton.onClick.Invoke();
        // Back jumps to STEP21 and returns to the menu.
        Assert.Equal(TS.STEP21, tutorial.currentStep);
        Until(() => Scene() == "1_MainMenu" && !menu.loadingScreen.gameObject.activeSelf, 10);
        Assert.True(menu.mainPanel.activeSelf);
        // Only the inventory is left open to taps at this step.
        Assert.True(blockers.levelBlocker.activeSelf);
        Assert.False(blockers.inventoryBlocker.activeSelf);

        MainButton(menu, "InventoryButton").onClick.Invoke();
        Assert.Equal(TS.STEP22, tutorial.currentStep);
        Assert.True(blockers.buttonsInventoryBlocker.activeSelf);
        Assert.False(blockers.levelBlocker.activeSelf);
        // The pointing hand appears only after about a second of run time.
        Host.Run(1.1f);
        Assert.True(tutorial.hand.activeSelf);
        InventoryPanel inventory = menu.inventoryPanelScript;
        inventory.arrowsButtons[1].onClick.Invoke();   // the fire arrow from the chest
        Assert.Equal(TS.STEP23, tutorial.currentStep);
        inventory.selectedArrowUpgradeButton.onClick.Invoke();
        Assert.Equal(TS.STEP24, tutorial.currentStep);
        Close(inventory.selectedArrowPanel).onClick.Invoke();
        Assert.Equal(TS.STEP25, tutorial.currentStep);
        inventory.backButton.onClick.Invoke();
        Assert.Equal(TS.STEP26, tutorial.currentStep);

        Level(0).lvlButton.notCompletedButton.onClick.Invoke();
        Assert.Equal(TS.STEP27, tutorial.currentStep);
        Assert.True(blockers.levelSelectedBlocker.activeSelf);
        menu.levelSelectedPanelScript.equipmentButton.onClick.Invoke();
        Assert.Equal(TS.STEP28, tutorial.currentStep);
        EquipmentPanel equipment = menu.equipmentPanelScript;
        // The arrows tab must be pressed before its buttons are tapped.
        equipment.arrowsButton.onClick.Invoke();   // STEP28 fills the arrows tab when it is pressed
        equipment.arrowsButtons[1].onClick.Invoke();
        Assert.Equal(TS.STEP29, tutorial.currentStep);
        equipment.arrowsButtons[4].onClick.Invoke();
        Assert.Equal(TS.STEP30, tutorial.currentStep);
        // After the bows and bracers item taps the step has moved on by two, to STEP32 and then
        // STEP34.
        equipment.bowsButton.onClick.Invoke();
        equipment.bowsButtons[1].onClick.Invoke();
        Assert.Equal(TS.STEP32, tutorial.currentStep);
        equipment.bracersButton.onClick.Invoke();
        equipment.bracersButtons[1].onClick.Invoke();
        Assert.Equal(TS.STEP34, tutorial.currentStep);
        Assert.False(blockers.goToBattleBlocker.activeSelf);
        // No quests exist during the tutorial. Finishing it adds three and saves TUTORIAL as true.
        Assert.Empty(QuestManager.instance.activeQuests);

        equipment.goToBattleButton.onClick.Invoke();
        Assert.Equal(TS.COMPLETED, tutorial.currentStep);
        Assert.True(GameManager.instance.tutorialDone);
        Assert.True(PlayerPrefsX.GetBool("TUTORIAL"));
        Assert.Equal(3, QuestManager.instance.activeQuests.Count);
        Assert.False(tutorial.hand.activeSelf);
        Until(() => Scene() == "2_Level" && LevelSettings.instance != null, 5);
        // The loaded level uses its own stage, whose name starts with "Stage".
        Assert.StartsWith("Stage", LevelSettings.instance.stageInfo.name);   // the level's stage, no longer the tutorial's
    }
}
