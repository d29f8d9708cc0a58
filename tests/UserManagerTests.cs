using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's profile (UserManager) through the screens that use it: wallet, energy, items, the level's currencies, stars.</summary>
[Collection("engine")]
public class UserManagerTests : Game
{
    static string Amount(Button b) { return b.transform.Find("Amount").GetComponent<Text>().text; }

    /// <summary>Level 1 chosen on the map, its details shown: the level panel's equipment button opens the equipment panel.</summary>
    static EquipmentPanel OpenEquipment(GUIManagerMenu menu)
    {
        LevelManager.instance.levels[0].lvlButton.notCompletedButton.onClick.Invoke();
        menu.levelSelectedPanelScript.equipmentButton.onClick.Invoke();
        return menu.equipmentPanelScript;
    }

    /// <summary>Level 1 with the given waves (vikings walk fast), entered from the menu with the default and electric arrows in the quiver.</summary>
    static LevelSettings Level(int electricDamage, params StageInfo.Wave[] waves)
    {
        Menu();
        UserManager user = UserManager.instance;
        user.arrows[1].arrow.damage.damage = electricDamage;
        user.selectedArrows.Add(new UserManager.ArrowAmount { arrow = user.arrows[0].arrow });
        user.selectedArrows.Add(new UserManager.ArrowAmount { arrow = user.arrows[1].arrow });
        EnemyController viking = ElementsStore.instance.GetElement(ELEMENT_TYPE.ENEMY_VIKINGO).GetComponent<EnemyController>();
        viking.speedMoving = 5;
        LevelManager.instance.levels[0].stageInfo = Scenes.StagePrefab("Stage", waves);
        LevelManager.instance.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
        Host.SetScene("2_Level");
        LevelSettings level = Scenes.BuildLevelScene();
        Assert.True(Host.RunUntil(() => level.guiManager.startBattleButton.gameObject.activeSelf, 5));
        return level;
    }

    /// <summary>A touch on the build spot of that kind, then the first button of the build panel it opens.</summary>
    static void Build(LevelSettings level, BaseElementPanel.BASE_TYPE kind)
    {
        BaseElement spot = level.baseElements.GetComponentsInChildren<BaseElement>().First(b => b.baseType == kind);
        Vector3 v = level.gameCamera.WorldToViewportPoint(spot.transform.position);
        Vector2 at = new Vector2(v.x * Screen.width, v.y * Screen.height);
        Host.Touch(at, TouchPhase.Began); Host.Step();
        Host.Touch(at, TouchPhase.Ended); Host.Step();
        GUIManager gui = level.guiManager;
        GameObject panel = new[] { gui.buildTowerDown, gui.buildTowerUp, gui.buildStrategicDown, gui.buildStrategicUp }.Single(p => p.activeSelf);
        panel.GetComponent<BaseElementPanel>().buttons[0].onClick.Invoke();
    }

    /// <summary>Starts the wave and picks quiver slot 1 on the HUD once the archer is ready.</summary>
    static void Battle(LevelSettings level)
    {
        level.guiManager.startBattleButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => level.characterController.currentState == CHARACTER_STATE.READY, 5));
        level.guiManager.items[1].onClick.Invoke();
    }

    /// <summary>A touch held in the middle of the screen until the bow is drawn, then released (none once the wave is over).</summary>
    static void Shoot(LevelSettings level)
    {
        CharacterController archer = level.characterController;
        Vector2 aim = new Vector2(960, 540);
        for (int tries = 0; archer.currentState != CHARACTER_STATE.SHOT_PREPARED; tries++)
        {
            if (!level.stageInfo.IsAction()) return;
            Assert.True(tries < 3);
            Host.Touch(aim, TouchPhase.Began);
            if (!Host.RunUntil(() => archer.currentState == CHARACTER_STATE.SHOT_PREPARED, 2)) { Host.Touch(aim, TouchPhase.Ended); Host.Step(); }
        }
        Host.Touch(aim, TouchPhase.Ended);
        Host.Run(0.5f);
    }

    // 1. Wallet
    [Fact]
    public void RewardsRaiseTheWalletUpgradesSpendItAndAGoldShortfallIsPaidInGems()
    {
        GUIManagerMenu menu = Menu();
        UserManager user = UserManager.instance;
        PlayerInfoPanel bar = menu.playerInfoPanelScript;
        BuyMorePanel buyMore = menu.buyMorePanelScript;
        Assert.Equal("12/12", bar.energyAmount.text);
        user.userInfo.gems = 4;
        LevelManager.instance.currentGoldReward = 75;
        menu.ActivateLevelChest();
        Assert.Equal(75, user.GetGold());
        Assert.Equal("75", bar.goldAmount.text);
        Assert.Equal("4", bar.gemsAmount.text);
        menu.CloseChestPanel();

        // Ice, electric and poison arrows each have the two cards of an upgrade to level 2, at 50 gold.
        MainButton(menu, "InventoryButton").onClick.Invoke();
        InventoryPanel inventory = menu.inventoryPanelScript;
        Func<int, GachaItem> card = i => ElementsStore.instance.arrows[i].element.GetComponent<GachaItem>();
        foreach (int i in new[] { 2, 3, 4 }) card(i).amountInfo.amount = 2;
        Action<int> upgrade = i => { inventory.arrowsButtons[i].onClick.Invoke(); inventory.selectedArrowUpgradeButton.onClick.Invoke(); };

        upgrade(3);
        Assert.Equal(GachaManager.LEVELS.LVL2, card(3).level);
        Assert.Equal("25", bar.goldAmount.text);
        Assert.False(buyMore.gameObject.activeSelf);

        upgrade(2);   // 25 gold short: 3 gems at 10 gold a gem
        Assert.True(buyMore.gameObject.activeSelf);
        Assert.Equal("25", buyMore.amount.text);
        buyMore.buyButton.onClick.Invoke();
        Assert.Equal(GachaManager.LEVELS.LVL2, card(2).level);
        Assert.Equal(0, user.GetGold());
        Assert.Equal(1, user.GetGems());
        Assert.Equal("0", bar.goldAmount.text);
        Assert.Equal("1", bar.gemsAmount.text);

        upgrade(4);   // 50 gold short costs 5 gems: the gems shop opens instead
        buyMore.buyButton.onClick.Invoke();
        Assert.True(menu.shopPanelScript.gameObject.activeSelf);
        Assert.Equal(GachaManager.LEVELS.LVL1, card(4).level);
        Assert.Equal(0, user.GetGold());
        Assert.Equal(1, user.GetGems());
    }

    // 2. Energy: a level costs its energy, which comes back over time up to the maximum
    [Fact]
    public void PlayingCostsEnergyWhichRefillsOverTimeUpToTheMaximum()
    {
        GUIManagerMenu menu = Menu();
        GameManager game = GameManager.instance;
        UserManager user = UserManager.instance;
        PlayerInfoPanel bar = menu.playerInfoPanelScript;
        Assert.False(bar.timerObject.activeSelf);
        OpenEquipment(menu).goToBattleButton.onClick.Invoke();   // level 1, easy: 4 energy
        Assert.Equal(8, user.GetEnergy());
        Assert.Equal("8/12", bar.energyAmount.text);
        Assert.Equal(8, PlayerPrefsX.GetInt("ENERGY"));
        Assert.InRange((DateTime.Now - game.lastEnergyCheck).TotalSeconds, 0, 5);

        // Two refills and a half are due: two come now, the clock keeps the half, the top bar counts down the rest.
        DateTime check = DateTime.Now.AddSeconds(-2.5 * user.secondsPerEnergy);
        game.lastEnergyCheck = check;
        Host.Step();
        Assert.Equal(10, user.GetEnergy());
        Assert.Equal("10/12", bar.energyAmount.text);
        Assert.Equal(check.AddSeconds(2 * user.secondsPerEnergy), game.lastEnergyCheck);
        Assert.Equal(game.lastEnergyCheck.ToString(), PlayerPrefsX.GetString("LAST_ENERGY_CHECK"));
        Host.Step();
        Assert.True(bar.timerObject.activeSelf);
        Assert.InRange(TimeSpan.Parse("00:" + bar.timerText.text).TotalSeconds, 295, 300);   // the half period left

        game.lastEnergyCheck = DateTime.Now.AddSeconds(-5 * user.secondsPerEnergy);
        Host.Step();
        Assert.Equal(12, user.GetEnergy());
        Assert.Equal("12/12", bar.energyAmount.text);
        Host.Step();
        Assert.False(bar.timerObject.activeSelf);
    }

    // 2. Energy bought with gems: (max - energy) * gemsPerEnergy, or the gems shop when they are short
    [Theory]
    [InlineData(20, true)]
    [InlineData(19, false)]
    public void MissingEnergyIsBoughtWithGems(int gems, bool enough)
    {
        PlayerPrefsX.SetInt("ENERGY", 2);
        GUIManagerMenu menu = Menu();
        UserManager user = UserManager.instance;
        user.userInfo.gems = gems;
        PlayerInfoPanel bar = menu.playerInfoPanelScript;
        bar.buyEnergyButton.onClick.Invoke();
        Assert.Equal("20", menu.buyMorePanelScript.amount.text);   // (12 - 2) * 2
        menu.buyMorePanelScript.buyButton.onClick.Invoke();
        Assert.False(menu.buyMorePanelScript.gameObject.activeSelf);
        Assert.Equal(!enough, menu.shopPanelScript.gameObject.activeSelf);
        Assert.Equal(enough ? 0 : gems, user.GetGems());
        Assert.Equal(enough ? 12 : 2, user.GetEnergy());
        Assert.Equal((enough ? 12 : 2) + "/12", bar.energyAmount.text);
    }

    // 3. Owned and selected items
    [Fact]
    public void FirstCardsGiveItemsWhichTheEquipmentPanelSelectsAndTheLevelEquips()
    {
        GUIManagerMenu menu = Menu();
        UserManager user = UserManager.instance;
        foreach (ELEMENT_TYPE item in new[] { ELEMENT_TYPE.ARROW_FIRE, ELEMENT_TYPE.BOW_HUNTER, ELEMENT_TYPE.BRACER_GOBLIN })
        {
            LevelManager.instance.currentItemReward = new LevelManager.ItemReward { item = item, amount = 1 };
            menu.ActivateLevelChest();
            menu.CloseChestPanel();
        }
        Assert.Equal(ELEMENT_TYPE.ARROW_FIRE, user.arrows[4].arrow.type);
        Assert.Equal(5, user.GetArrowAmount(ELEMENT_TYPE.ARROW_FIRE));   // the quiver amount of a level 1 arrow
        Assert.Contains(ELEMENT_TYPE.BOW_HUNTER, user.bows.Select(b => b.type));
        Assert.Contains(ELEMENT_TYPE.BRACER_GOBLIN, user.bracers.Select(b => b.type));

        EquipmentPanel equipment = OpenEquipment(menu);
        Assert.Equal(ELEMENT_TYPE.ARROW_DEFAULT, Assert.Single(user.selectedArrows).arrow.type);
        equipment.arrowsButtons[4].onClick.Invoke();
        Assert.Equal("x5", Amount(equipment.quiverButtons[1]));
        equipment.bowsButton.onClick.Invoke();
        equipment.bowsButtons[1].onClick.Invoke();
        equipment.bracersButton.onClick.Invoke();
        equipment.bracersButtons[1].onClick.Invoke();
        Assert.Equal(1, user.GetSelectedBow());
        Assert.Equal(1, user.GetSelectedBracer());

        SceneManager.sceneLoaded += OnSceneLoaded;
        try
        {
            equipment.goToBattleButton.onClick.Invoke();
            Assert.True(Host.RunUntil(() => LevelSettings.instance != null, 10));
            Host.Step();
        }
        finally { SceneManager.sceneLoaded -= OnSceneLoaded; }
        CharacterController archer = LevelSettings.instance.characterController;
        Assert.True(archer.HasHunterBow());
        Assert.True(archer.HasGoblinBracer());
        Assert.Equal(new[] { ELEMENT_TYPE.ARROW_DEFAULT, ELEMENT_TYPE.ARROW_FIRE }, user.selectedArrows.Select(a => a.arrow.type));
        Assert.Equal("x5", Amount(LevelSettings.instance.guiManager.items[1]));
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode) { Scenes.BuildScene(scene.name); }

    // 3. What the player owns is kept on the device: the next start has it again
    [Fact]
    public void TheWalletAndAnArrowGotFromItsFirstCardAreKeptForTheNextStart()
    {
        GUIManagerMenu menu = Menu();
        LevelManager.instance.currentGoldReward = 40;
        LevelManager.instance.currentItemReward = new LevelManager.ItemReward { item = ELEMENT_TYPE.ARROW_FIRE, amount = 1 };
        menu.ActivateLevelChest();
        Host.Reset();
        menu = Menu();
        Assert.Equal("40", menu.playerInfoPanelScript.goldAmount.text);
        Assert.Equal(5, UserManager.instance.GetArrowAmount(ELEMENT_TYPE.ARROW_FIRE));
        EquipmentPanel equipment = OpenEquipment(menu);
        Button fire = equipment.arrowsButtons[UserManager.instance.arrows.FindIndex(a => a.arrow.type == ELEMENT_TYPE.ARROW_FIRE)];
        Assert.True(fire.gameObject.activeSelf);
        fire.onClick.Invoke();
        Assert.Equal(ELEMENT_TYPE.ARROW_FIRE, UserManager.instance.selectedArrows[1].arrow.type);
    }

    // 4. In a level: ectoplasm and arrows, given back when the wave fails
    [Fact]
    public void EctoplasmIsPaidAndSpentAndAFailedWaveGivesBackItsEctoplasmAndArrows()
    {
        LevelSettings level = Level(0, Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_VIKINGO));
        GUIManager gui = level.guiManager;
        UserManager user = UserManager.instance;
        Assert.Equal("30", gui.extoplasmText.text);
        Build(level, BaseElementPanel.BASE_TYPE.STRATEGIC);   // the barricade, 15
        Assert.Equal(15, user.GetEctoplasm());
        Assert.Equal("15", gui.extoplasmText.text);
        Battle(level);
        Shoot(level);
        Assert.Equal(4, user.selectedArrows[1].amount);
        Assert.Equal("x4", Amount(gui.items[1]));

        // The viking breaks the barricade and reaches the archer: the continue offer opens.
        Assert.True(Host.RunUntil(() => gui.videoPanel.activeSelf, 30));
        Assert.True(level.characterController.IsDead());
        gui.continueButton.onClick.Invoke();
        Host.Step();
        Assert.True(level.stageInfo.IsConstruction());
        Assert.Equal(30, user.GetEctoplasm());
        Assert.Equal("30", gui.extoplasmText.text);
        Assert.Equal(5, user.selectedArrows[1].amount);
        Assert.Equal("x5", Amount(gui.items[1]));
    }

    // 4. Arrows recovered for gems between waves
    [Fact]
    public void ArrowsShotInAWonWaveAreRecoveredForGems()
    {
        LevelSettings level = Level(100, Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_VIKINGO), Scenes.Wave(20, 1, ELEMENT_TYPE.ENEMY_VIKINGO));
        GUIManager gui = level.guiManager;
        UserManager user = UserManager.instance;
        user.userInfo.gems = 10;
        Assert.False(gui.recoverArrowsButton.interactable);
        Battle(level);
        for (int shots = 0; shots < 5 && level.stageInfo.IsAction(); shots++) Shoot(level);
        Assert.True(level.stageInfo.IsConstruction());   // the viking was shot dead
        Assert.Equal(50, user.GetEctoplasm());   // wave 2 pays 20 more
        Assert.Equal("50", gui.extoplasmText.text);
        int left = user.selectedArrows[1].amount;
        Assert.InRange(left, 0, 4);
        Assert.True(gui.recoverArrowsButton.interactable);
        gui.recoverArrowsButton.onClick.Invoke();
        Assert.Equal(0, user.GetGems());
        Assert.Equal("0", gui.gemsText.text);
        Assert.Equal(5, user.selectedArrows[1].amount);
        Assert.Equal("x5", Amount(gui.items[1]));
        Assert.False(gui.recoverArrowsButton.interactable);
    }

    // 5. Stars and player level
    [Fact]
    public void StarsRaiseThePlayerLevelAndUnlockItsItems()
    {
        GUIManagerMenu menu = Menu();
        UserManager user = UserManager.instance;
        LevelManager levels = LevelManager.instance;
        for (int i = 0; i < 3; i++)
        {
            levels.levelSelected = i;
            levels.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
            levels.CompleteLevel();   // what the victory's reward button does
            menu.CloseChestPanel();
        }
        Assert.Equal(3, user.currentStars);
        Assert.Equal(1, user.level);   // level 1 ends at 3 stars
        Assert.Equal(3, PlayerPrefsX.GetInt("STARS"));
        Assert.Equal(1, PlayerPrefsX.GetInt("LEVEL"));
        Assert.Equal("12/14", menu.playerInfoPanelScript.energyAmount.text);

        // Level 1 gives the explosive tower at 2 stars, level 2 the explosive barrel at 3 + 3.
        MainButton(menu, "LevelUnlockButton").onClick.Invoke();
        LevelUnlockPanel unlocks = menu.levelUnlockPanelScript;
        Assert.Equal(ELEMENT_STATE.UNLOCKED, ElementsStore.instance.GetTower(ELEMENT_TYPE.TOWER_EXPLOSIVE1).state);
        Assert.Equal(1, ElementsStore.instance.GetElement(ELEMENT_TYPE.TOWER_EXPLOSIVE1).GetComponent<GachaItem>().amountInfo.amount);
        Assert.True(unlocks.items[0].unlockedText.gameObject.activeSelf);
        Assert.Equal(ELEMENT_STATE.LOCKED, ElementsStore.instance.GetStrategic(ELEMENT_TYPE.STRATEGIC_EXPLOSIVE).state);
        Assert.Equal("3/6", unlocks.items[1].progression.text);
        Assert.Equal(0.5f, unlocks.items[1].fill.fillAmount);
    }
}
