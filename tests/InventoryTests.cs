/*
 * Drives the menu's inventory, equipment, chest, quest and skull-chest panels through their
 * buttons, and checks the texts, badges, cards, gold, gems, saved values and scheduled
 * notifications they leave. Menu builds the main menu with every tutorial flag set one way and the
 * upgrade badges switched off. Battle builds level 1 with a single wave, presses start and waits
 * for the character to be ready. Kill and Abandon then let a test score kills by a chosen origin
 * and element and go back to the menu, where the counters are read. Slot and Tab turn inventory
 * buttons into short strings, so a whole tab can be compared in one assert. Several tests change
 * shared manager data, such as card costs, reward tables, quests, saved skulls or the process time
 * zone, before acting on the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using CT = GachaManager.CHEST_TYPES;
using ET = ELEMENT_TYPE;
using OD = Damage.ORIGIN_DAMAGE;
using QT = QuestManager.QUEST_TYPES;

/// <summary>Issue 9: the inventory, upgrades, equipment, chests, quests and the skull chest, through the menu's panels.</summary>
[Collection("engine")]
public class InventoryTests : Game
{
    /// <summary>
    /// Transform.Find takes a slash-separated path below the component, as in "LevelFrame/Text".
    /// </summary>
    static Text Label(Component c, string path) { return c.transform.Find(path).GetComponent<Text>(); }

    /// <summary>A player in the menu (past the tutorial unless told), with the menu's badges hidden as the scene has them.</summary>
    static GUIManagerMenu Menu(bool tutorialDone = true)
    {
        Host.SetScreen(1920, 1080);
        // Every tutorial flag gets the same value, so Menu(false) leaves the player at the
        // tutorial, as the level chest case needs.
        foreach (string k in new[] { "TUTORIAL", "FTUE_DONE", "TUTORIAL_BARRICADE", "TUTORIAL_BRACER" }) PlayerPrefsX.SetBool(k, tutorialDone);
        Host.SetScene("1_MainMenu");
        GUIManagerMenu menu = Scenes.BuildMainMenuScene();
        InventoryPanel inv = menu.inventoryPanelScript;
        // The badges are switched off before the first step, so a badge seen active later was
        // turned on by the code under test.
        foreach (GameObject badge in new[] { menu.canUpgradeIcon, inv.canUpgradeArrows, inv.canUpgradeTowers, inv.canUpgradeBows, inv.canUpgradeBracers }) badge.SetActive(false);
        Host.Step();
        return menu;
    }

    /// <summary>
    /// Presses the map's InventoryButton and returns the panel script, whose tab and slot buttons
    /// the caller then presses.
    /// </summary>
    static InventoryPanel OpenInventory(GUIManagerMenu menu) { MainButton(menu, "InventoryButton").onClick.Invoke(); return menu.inventoryPanelScript; }

    /// <summary>Level 1 with one wave of knights, its battle started.</summary>
    static LevelSettings Battle(int knights)
    {
        LevelManager levels = LevelManager.instance;
        // A single wave whose ectoplasm is 10, made of as many medieval knights as asked for; it
        // replaces level 1's stage before the scene is built.
        levels.levels[0].stageInfo = Scenes.StagePrefab("Stage", Scenes.Wave(10, 1, Enumerable.Repeat(ET.ENEMY_MEDIEVAL, knights).ToArray()));
        levels.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
        levels.energySelected = 4;
        Host.SetScene("2_Level");
        LevelSettings level = Scenes.BuildLevelScene();
        // The start button only shows once the construction phase's banner has passed, and the
        // battle is only used once the character reports READY.
        Until(() => level.guiManager.startBattleButton.gameObject.activeSelf, 5);
        level.guiManager.startBattleButton.onClick.Invoke();
        Until(() => level.characterController.currentState == CHARACTER_STATE.READY, 5);
        return level;
    }

    /// <summary>Knight i dies of a hit, once it walks: an arrow's (ARROW origin) or a tower's, with the type that dealt it.</summary>
    static void Kill(LevelSettings level, int i, OD origin, ET by)
    {
        EnemyController knight = level.stageInfo.waves[0].enemyList[i].enemyScript;
        // Waiting for activeSelf means the hit lands on a knight that is in play, and 15 seconds
        // leaves room for knights further down the wave.
        Until(() => knight.gameObject.activeSelf, 15);
        // The hit carries both the origin and the element type, so kill counters can tell arrow
        // kills from tower kills and which item made them.
        knight.GetDamageNormal(new Damage { damage = 1000, originDamage = origin }, by);
    }

    /// <summary>Pause, then the pause panel's abandon button, back to the menu.</summary>
    static void Abandon(LevelSettings level)
    {
        level.guiManager.pauseButton.onClick.Invoke();
        level.guiManager.pause.transform.Find("AbandonButton").GetComponent<Button>().onClick.Invoke();
        // Both the scene name and the cleared LevelSettings.instance are awaited, so the level is
        // fully gone before the menu is read.
        Until(() => SceneManager.GetActiveScene().name == "1_MainMenu" && LevelSettings.instance == null, 10);
    }

    /// <summary>An inventory slot as the player sees it: "locked", "unfound" (greyed, no lock), or level:cards with + when full.</summary>
    static string Slot(InventoryPanel inv, Button b)
    {
        // Locked is read before interactable, so a locked slot reads "locked" whatever its
        // interactable flag.
        if (b.transform.Find("Locked").gameObject.activeSelf) return "locked";
        if (!b.interactable) return "unfound";
        // A slot counts as full when its progress fill shows the panel's fullSprite; for example,
        // level LVL1 with 2 of 2 cards and a full bar reads "LVL1:2/2+".
        bool full = b.transform.Find("Progress/Fill").GetComponent<Image>().sprite == inv.fullSprite;
        return Label(b, "LevelFrame/Text").text + ":" + Label(b, "Progress/GachaInfo").text + (full ? "+" : "");
    }

    /// <summary>
    /// Only active buttons are listed, joined by spaces; a slot whose level and card texts are
    /// empty reads as a lone ":", as the first arrow and bow slots do below.
    /// </summary>
    static string Tab(InventoryPanel inv, Button[] buttons) { return string.Join(" ", buttons.Where(b => b.gameObject.activeSelf).Select(b => Slot(inv, b))); }

    // 1. Inventory
    [Fact]
    public void InventoryTabsListTheItemsWithStateLevelAndCardsAndCountWhatCanBeUpgraded()
    {
        GUIManagerMenu menu = Menu();
        ElementsStore.instance.GetTower(ET.TOWER_EXPLOSIVE1).state = ELEMENT_STATE.CANUNLOCK;   // to be found in chests
        // Three level chests: the ice arrow reaches its 2 cards, the electric tower passes them, the hunter bow reaches them.
        foreach ((ET item, int cards) in new[] { (ET.ARROW_ICE_RADIOUS, 1), (ET.TOWER_ELECTRIC1, 3), (ET.BOW_HUNTER, 1) })
        {
            // Each pass credits one item's cards through ActivateLevelChest, then closes the chest
            // panel so the next pass can open it again.
            LevelManager.instance.currentItemReward = new LevelManager.ItemReward { item = item, amount = cards };
            menu.ActivateLevelChest();
            menu.CloseChestPanel();
        }
        // Three items now hold at least the 2 cards they need, so the map's badge counts 3.
        Assert.True(menu.canUpgradeIcon.activeSelf);
        Assert.Equal("3", menu.amountUpgrades.text);

        InventoryPanel inv = OpenInventory(menu);
        // The arrows tab is the one open, so its own tab button is not interactable.
        Assert.False(inv.arrowsButton.interactable);
        Assert.Equal(": locked LVL1:1/2 LVL1:2/2+ LVL1:1/2", Tab(inv, inv.arrowsButtons));
        inv.towersButton.onClick.Invoke();
        Assert.Equal((true, false), (inv.arrowsButton.interactable, inv.towersButton.interactable));
        // Four cards of the 2 needed still give a full bar, so the electric tower's slot shows
        // "4/2+".
        Assert.Equal("LVL1:4/2+ unfound locked locked locked locked LVL1:1/2 locked locked", Tab(inv, inv.towersButtons));
        inv.bowsButton.onClick.Invoke();
        Assert.Equal(": LVL1:2/2+ locked", Tab(inv, inv.bowsButtons));
        inv.bracersButton.onClick.Invoke();
        Assert.Equal(": LVL1:1/2 locked locked", Tab(inv, inv.bracersButtons));
        // No bracer reaches its needed cards, so the bracer badge stays off and only three counts
        // are compared.
        Assert.Equal(new[] { true, true, true, false }, new[] { inv.canUpgradeArrows, inv.canUpgradeTowers, inv.canUpgradeBows, inv.canUpgradeBracers }.Select(b => b.activeSelf));
        Assert.Equal(new[] { "1", "1", "1" }, new[] { inv.amountUpgradesArrows, inv.amountUpgradesTowers, inv.amountUpgradesBows }.Select(t => t.text));
    }

    // 2. Upgrade with cards and gold (a gold shortfall paid in gems: UserManagerTests)
    [Theory]
    [InlineData(0, 2, "10 5", "+10 +5", "20 10")]     // electric arrows: damage, quiver amount
    [InlineData(1, 0, "10", "+10", "20")]            // electric tower: damage
    [InlineData(1, 6, "30", "+30", "60")]            // barricade: resistance
    [InlineData(2, 1, "+5%", "+5%", "+10%")]        // hunter bow: damage bonus
    [InlineData(3, 1, "10%", "+10", "20%")]          // goblin bracer: skill power
    public void AnUpgradeSpendsCardsAndGoldAndRaisesTheLevelAndTheStats(int tab, int slot, string before, string gain, string after)
    {
        GUIManagerMenu menu = Menu();
        GachaManager gacha = GachaManager.instance;
        // Fixed common card costs, so the expected texts do not depend on the asset's table: level
        // 1 needs 2 cards and 60 gold, and level 2 needs 5 cards and 120 gold.
        gacha.commonCardsInfo[0] = new GachaManager.CardsInfo { level = GachaManager.LEVELS.LVL1, amountNeeded = 2, goldNeeded = 60 };
        gacha.commonCardsInfo[1] = new GachaManager.CardsInfo { level = GachaManager.LEVELS.LVL2, amountNeeded = 5, goldNeeded = 120 };
        // 75 gold covers the 60 of the upgrade and leaves 15, the amount checked after it.
        UserManager.instance.ModifyGold(75);
        ElementsStore store = ElementsStore.instance;
        // The store lists are taken in the panel's tab order: arrows, towers and strategic items,
        // bows, bracers. This order matches the panel arrays picked by the same tab index below.
        GachaItem card = new[] { store.arrows, store.towersStrategics, store.bows, store.bracers }[tab][slot].element.GetComponent<GachaItem>();
        card.AddCards(2);   // a chest's cards: 3 of the 2 needed

        InventoryPanel p = OpenInventory(menu);
        GameObject badge = new[] { p.canUpgradeArrows, p.canUpgradeTowers, p.canUpgradeBows, p.canUpgradeBracers }[tab];
        Button item = new[] { p.arrowsButtons, p.towersButtons, p.bowsButtons, p.bracersButtons }[tab][slot];
        Text level = new[] { p.selectedArrowLevel, p.selectedTowerLevel, p.selectedBowLevel, p.selectedBracerLevel }[tab];
        Text cards = new[] { p.selectedArrowGachaInfo, p.selectedTowerGachaInfo, p.selectedBowGachaInfo, p.selectedBracerGachaInfo }[tab];
        Text cost = new[] { p.selectedArrowCost, p.selectedTowerCost, p.selectedBowCost, p.selectedBracerCost }[tab];
        Func<string> stat = () => new[] { p.selectedArrowDamage.text + " " + p.selectedArrowAmount.text, p.selectedTowerDamage.text, p.selectedBowDamage.text, p.selectedBracerPower.text }[tab];
        Func<string> gains = () => new[] { p.selectedArrowDamageImprove.text + " " + p.selectedArrowAmountImprove.text, p.selectedTowerDamageImprove.text, p.selectedBowDamageImprove.text, p.selectedBracerPowerImprove.text }[tab];
        Assert.True(badge.activeSelf);
        // The item's tab is opened first and the slot is then selected, so the detail texts show
        // that item.
        new[] { p.arrowsButton, p.towersButton, p.bowsButton, p.bracersButton }[tab].onClick.Invoke();
        item.onClick.Invoke();
        Assert.Equal(new[] { "LVL1", "3/2", "60", before, gain }, new[] { level.text, cards.text, cost.text, stat(), gains() });

        new[] { p.selectedArrowUpgradeButton, p.selectedTowerUpgradeButton, p.selectedBowUpgradeButton, p.selectedBracerUpgradeButton }[tab].onClick.Invoke();
        // The upgrade uses 2 of the 3 cards, leaving 1 of the 5 level 2 needs, and takes 60 of the
        // 75 gold, leaving 15.
        Assert.Equal((GachaManager.LEVELS.LVL2, 1, 5, 15), (card.level, card.amountInfo.amount, card.amountInfo.amountNeeded, UserManager.instance.GetGold()));
        Assert.Equal(new[] { "LVL2", "1/5", "120", after }, new[] { level.text, cards.text, cost.text, stat() });
        Assert.Equal("LVL2:1/5", Slot(p, item));
        // Once these cards are spent, no item is left to upgrade, so both the tab's badge and the
        // map's badge are off.
        Assert.Equal((false, false), (badge.activeSelf, menu.canUpgradeIcon.activeSelf));
    }

    // 3. Equip (choosing arrows, bow and bracer for the level: UserManagerTests; here taking them out and changing back)
    [Fact]
    public void ArrowsTakenOutOfTheQuiverLeaveTheOthersInOrderAndTheChosenBowIsShown()
    {
        GUIManagerMenu menu = Menu();
        UserManager user = UserManager.instance;
        // Level 1's map button opens its selection panel, and the equipment button there opens the
        // equipment panel.
        LevelManager.instance.levels[0].lvlButton.notCompletedButton.onClick.Invoke();
        menu.levelSelectedPanelScript.equipmentButton.onClick.Invoke();
        EquipmentPanel eq = menu.equipmentPanelScript;
        // Each quiver button is read by matching its sprite to an owned arrow's game icon; a
        // sprite that matches none, as on an empty slot, reads "-".
        Func<string> quiver = () => string.Join(" ", eq.quiverButtons.Select(b =>
            user.arrows.FirstOrDefault(a => a.arrow.GetComponent<ItemInfo>().gameIcon == b.image.sprite)?.arrow.type.ToString() ?? "-"));
        Func<string> selected = () => string.Join(" ", user.selectedArrows.Select(a => a.arrow.type));
        for (int i = 1; i <= 3; i++) eq.arrowsButtons[i].onClick.Invoke();   // electric, ice, poison
        // An arrow already in the quiver has its list button disabled.
        Assert.False(eq.arrowsButtons[2].interactable);

        eq.quiverButtons[2].onClick.Invoke();   // the ice arrows out
        Assert.Equal("ARROW_DEFAULT ARROW_ELECTRIC ARROW_POISON_MULTIPLE - - -", quiver());
        Assert.Equal("ARROW_DEFAULT ARROW_ELECTRIC ARROW_POISON_MULTIPLE", selected());
        Assert.True(eq.arrowsButtons[2].interactable);
        eq.quiverButtons[0].onClick.Invoke();   // the default arrow stays
        eq.quiverButtons[4].onClick.Invoke();   // an empty slot
        // The ice arrow goes back after the others, into the first empty slot, not back into its
        // old place.
        eq.arrowsButtons[2].onClick.Invoke();
        Assert.Equal("ARROW_DEFAULT ARROW_ELECTRIC ARROW_POISON_MULTIPLE ARROW_ICE_RADIOUS - -", quiver());
        Assert.Equal("ARROW_DEFAULT ARROW_ELECTRIC ARROW_POISON_MULTIPLE ARROW_ICE_RADIOUS", selected());

        eq.bowsButton.onClick.Invoke();
        Assert.False(eq.bowsButtons[2].gameObject.activeSelf);   // the dark iron bow is locked
        // Lists each preview as shown or "-", then the first two bow buttons as free or chosen.
        // The chosen bow's button is the one not interactable.
        Func<string> bows = () => string.Join(" ", eq.bowPreviews.Select(v => v.gameObject.activeSelf ? "shown" : "-")) + " / " +
            string.Join(" ", eq.bowsButtons.Take(2).Select(b => b.interactable ? "free" : "chosen"));
        Assert.Equal("shown - - / chosen free", bows());
        eq.bowsButtons[1].onClick.Invoke();
        // GetSelectedBow gives the chosen bow's index in the bow list.
        Assert.Equal(1, user.GetSelectedBow());
        Assert.Equal("- shown - / free chosen", bows());
        eq.bowsButtons[0].onClick.Invoke();
        Assert.Equal(0, user.GetSelectedBow());
        Assert.Equal("shown - - / chosen free", bows());
    }

    // 4. Chests: rewards credited, first cards unlock, the panel reveals them one tap at a time
    [Theory]
    [InlineData(CT.WOODEN_CHEST)]   // a map chest
    [InlineData(CT.SKULLS_CHEST)]
    [InlineData(CT.LEVEL_CHEST)]    // the tutorial's
    public void AChestCreditsItsCardsGoldAndGemsAndThePanelRevealsThemTapByTap(CT kind)
    {
        // The level chest is the tutorial's, so that case builds the menu with the tutorial flags
        // off.
        bool tutorial = kind == CT.LEVEL_CHEST;
        GUIManagerMenu menu = Menu(!tutorial);
        ElementsStore store = ElementsStore.instance;
        GachaManager gacha = GachaManager.instance;
        UserManager user = UserManager.instance;
        // Rolled: a card of each arrow (fire not found yet), 60 gold, 5 gems (skull chest only), a hunter bow card by video.
        store.GetArrow(ET.ARROW_FIRE).state = ELEMENT_STATE.CANUNLOCK;
        // Four slots that hold four cards in all, with gold and gems fixed by equal minimum and
        // maximum. The extra bow fields are what later offers the hunter bow card by video.
        GachaManager.RewardTable table = new GachaManager.RewardTable
        {
            amount = new[] { 4 }, slots = new[] { new GachaManager.SlotsRange { min = 4, max = 4 } },
            goldMin = 60, goldMax = 60, gemsMin = 5, gemsMax = 5, extraBowAmount = 1, extraBowPerc = 1
        };
        // Both map and skull chests read the same table, so one set of expectations serves either.
        gacha.woodenChestRewards = gacha.skullsChestRewards = table;
        // The tutorial's chest gives these three items instead of the table's roll.
        TutorialManager.instance.tutorial.itemsReward = new[] { (ET.ARROW_FIRE, 3), (ET.BOW_DARK_IRON, 1), (ET.BRACER_GOBLIN, 1) }
            .Select(r => new LevelManager.ItemReward { item = r.Item1, amount = r.Item2 }).ToArray();
        // Each item's card count before opening, keyed by its element, is used to check the credit
        // and to mark items whose count was 0 as new.
        Dictionary<GameObject, int> cards = store.arrows.Concat(store.bows).Concat(store.bracers).Where(e => e.element.GetComponent<GachaItem>())
            .ToDictionary(e => e.element, e => e.element.GetComponent<GachaItem>().amountInfo.amount);
        int gold = user.GetGold(), gems = user.GetGems();

        if (kind == CT.WOODEN_CHEST)
        {
            // chests[2] is the map chest tied to level 3.
            MapChestButton chest = LevelManager.instance.chests[2];
            chest.UnlockChest();   // what clearing level 3 does
            chest.GetComponent<Button>().onClick.Invoke();
            Assert.False(chest.gameObject.activeSelf);
        }
        else if (kind == CT.SKULLS_CHEST)
        {
            // 50 skulls fill the chest, so its button opens it.
            SkullsChestManager.instance.AddSkulls(50);
            SkullsChestManager.instance.skullChestButton.onClick.Invoke();
        }
        else
        {
            TutorialManager.instance.currentStep = TutorialManager.TUTORIAL_STEPS.STEP15;   // the tutorial battle won
            menu.ActivateLevelChest();
        }
        ChestPanel panel = menu.chestPanelScript;
        // The tutorial chest pays 100 gold instead of the table's 60, and only the skull chest
        // adds gems.
        int goldReward = tutorial ? 100 : 60, gemsReward = kind == CT.SKULLS_CHEST ? 5 : 0;
        Assert.Equal((gold + goldReward, gems + gemsReward), (user.GetGold(), user.GetGems()));
        List<GachaManager.ItemReward> rewards = gacha.currentRewards;
        Assert.Equal(tutorial ? 3 : 4, rewards.Count);
        foreach (GachaManager.ItemReward r in rewards) Assert.Equal(cards[r.element] + r.amount, r.element.GetComponent<GachaItem>().amountInfo.amount);
        // The fire arrow's first cards unlock it, and the player is then given an arrow amount of
        // 5.
        Assert.Equal((ELEMENT_STATE.UNLOCKED, 5), (store.GetArrow(ET.ARROW_FIRE).state, user.GetArrowAmount(ET.ARROW_FIRE)));   // first cards
        // Only the tutorial's reward list holds the dark iron bow.
        Assert.Equal(tutorial, store.GetBow(ET.BOW_DARK_IRON).state == ELEMENT_STATE.UNLOCKED);

        // The expected reveal order is each card in reward order, with " new" for an item that had
        // no cards before. Gold follows, then gems when there are any.
        List<string> expected = rewards.Select(r => r.element.GetComponent<ItemInfo>().objectName + " x" + r.amount + (cards[r.element] == 0 ? " new" : "")).ToList();
        expected.Add("GOLD_NAME x" + goldReward);
        if (gemsReward > 0) expected.Add("GEMS_NAME x" + gemsReward);
        List<string> seen = new List<string>();
        // Taps until the back button shows, with at most 10 taps. Each tap gets 2 seconds to
        // reveal its reward, and only taps that leave a card name showing are recorded.
        for (int taps = 0; taps < 10 && !panel.backButton.gameObject.activeSelf; taps++)
        {
            panel.chestButton.onClick.Invoke();
            Host.Run(2f);
            if (panel.cardName.gameObject.activeSelf) seen.Add(panel.cardName.localizedKey + " " + panel.cardAmount.text + (panel.unlockedName.gameObject.activeSelf ? " new" : ""));
        }
        Assert.Equal(expected, seen);
        Assert.Equal(!tutorial, panel.videoButton.gameObject.activeSelf);   // the extra card offered
        // The extra reward offered by video is the hunter bow, as set by the table's extra bow
        // fields.
        if (!tutorial) Assert.Equal(ET.BOW_HUNTER, gacha.extraReward.element.GetComponent<Bow>().type);
        panel.backButton.onClick.Invoke();
        Assert.Equal((false, true), (panel.gameObject.activeSelf, menu.mainPanel.activeSelf));
        Assert.Equal(kind == CT.WOODEN_CHEST, menu.rateUsPanel.activeSelf);   // the first map chest asks for a rating
    }

    [Fact]
    public void AChestWithManySlotsSplitsEachTotalExactlyWithNoSlotBelowZero()
    {
        GUIManagerMenu menu = Menu();
        ElementsStore store = ElementsStore.instance;
        // Keeps the first arrow and repeats the third 30 times, so the chest has thirty arrow
        // entries to fill.
        store.arrows = store.arrows.Take(1).Concat(Enumerable.Repeat(store.arrows[2], 30)).ToArray();   // thirty open arrows
        // 150 cards to be shared among exactly 30 slots.
        GachaManager.instance.woodenChestRewards = new GachaManager.RewardTable { amount = new[] { 150 }, slots = new[] { new GachaManager.SlotsRange { min = 30, max = 30 } } };
        for (int seed = 0; seed < 30; seed++)
        {
            // Seeding Unity's random generator makes each of the 30 rolls repeatable, and the
            // failure message names the seed and the amounts.
            UnityEngine.Random.InitState(seed);
            menu.OpenChestPanel(CT.WOODEN_CHEST, true);
            List<int> amounts = GachaManager.instance.currentRewards.Select(r => r.amount).ToList();
            Assert.True(amounts.Sum() == 150 && amounts.Min() >= 0, "seed " + seed + ": " + string.Join(" ", amounts));
            // Closing the panel lets the next seed open the chest again.
            menu.CloseChestPanel();
        }
    }

    // 5. Quests
    [Fact]
    public void QuestsProgressInALevelPayWhenClaimedAndTheirChestStartsASixHourWait()
    {
        GUIManagerMenu menu = Menu();
        QuestManager quests = QuestManager.instance;
        UserManager user = UserManager.instance;
        // The quest table: kills by an arrow, kills by a tower, uses of a bracer; two each, for 40 gold or 3 gems.
        quests.quests.RemoveAll(q => q.questType == QT.QUEST_BOWS);
        // Every quest's first step needs 2 actions and pays 40 gold or 3 gems, depending on the
        // quest's reward type.
        foreach (Quest q in quests.quests) q.questProgression[0] = new Quest.QuestProgression { target = 2, gold = 40, gems = 3 };
        // Finds the active quest of one type; Single fails if a set has none or more than one.
        Func<QT, Quest> quest = t => quests.activeQuests.Single(a => a.quest.questType == t).quest;
        for (int roll = 0; roll < 10; roll++)   // new sets, as at the tutorial's end: a bracer quest names one with a skill to use
        {
            quests.ResetQuests();
            // Asserted on every one of the ten rolls, not only the last.
            Assert.Equal(ET.BRACER_GOBLIN, quest(QT.QUEST_BRACERS).itemType);
        }
        Quest arrows = quest(QT.QUEST_ARROWS), towers = quest(QT.QUEST_TOWERS), bracers = quest(QT.QUEST_BRACERS);
        // Equips the bracer the bracer quest names, so each skill use counts toward it.
        user.SetSelectedBracer(user.bracers.FindIndex(b => b.type == bracers.itemType));
        // A half-second reload lets both uses fit inside the 3-second waits below.
        ElementsStore.instance.GetElement(bracers.itemType).GetComponent<Bracer>().reloadTimeSkill = 0.5f;

        // Four knights: the first two die by arrows and the other two by towers.
        LevelSettings level = Battle(4);
        GUIManager gui = level.guiManager;
        for (int use = 0; use < 2; use++)
        {
            Until(() => gui.bracerButton.interactable, 3);
            gui.bracerButton.onClick.Invoke();
        }
        // Each kill carries the item type of the quest it should count for, the arrow quest's for
        // the first two and the tower quest's for the rest.
        for (int i = 0; i < 4; i++) Kill(level, i, i < 2 ? OD.ARROW : OD.OTHER, (i < 2 ? arrows : towers).itemType);
        // Two bracer uses and two kills of each kind leave all three quests at 2 of 2 and
        // completed.
        Assert.All(quests.activeQuests, a => Assert.Equal((2, true), (a.quest.progress, a.completed)));
        Until(() => gui.popUpQuestScript.questName.text != "", 3);   // the pop-up names the first quest done
        Assert.StartsWith(LanguageManager.Instance.GetTextValue("QUEST_BRACERS"), gui.popUpQuestScript.questName.text);
        Abandon(level);

        MainButton(menu, "QuestsButton").onClick.Invoke();
        QuestPanel panel = menu.questPanelScript;
        Assert.True(menu.canClaimIcon.activeSelf);
        // Row 0 is the quests chest, counting claimed quests out of 3; rows 1 to 3 are the three
        // quests, each at 2/2.
        Assert.Equal(new[] { "0/3", "2/2", "2/2", "2/2" }, panel.fillTexts.Select(t => t.text));
        Assert.False(panel.claimButtons[0].interactable);
        for (int i = 1; i <= 3; i++)
        {
            // Row i shows active quest i - 1, since row 0 is the chest.
            Quest q = quests.activeQuests[i - 1].quest;
            bool inGems = q.rewardType == QuestManager.REWARD_TYPES.GEMS;
            int gold = user.GetGold(), gems = user.GetGems();
            // The amount text shows x40 for a gold quest and x3 for a gem quest.
            Assert.Equal("x" + (inGems ? 3 : 40), panel.amounts[i].text);
            panel.claimButtons[i].onClick.Invoke();
            Assert.Equal((gold + (inGems ? 0 : 40), gems + (inGems ? 3 : 0)), (user.GetGold(), user.GetGems()));
            Assert.True(panel.completeTexts[i].gameObject.activeSelf);
        }
        // Three claims fill the chest row to 3/3 and enable its claim button.
        Assert.Equal("3/3", panel.fillTexts[0].text);
        Assert.True(panel.claimButtons[0].interactable);

        int before = user.GetGold();
        panel.claimButtons[0].onClick.Invoke();
        // Taken right after the claim, so the six-hour wait can be moved relative to it below.
        DateTime claimed = DateTime.Now;
        Assert.True(menu.chestPanelScript.gameObject.activeSelf);
        Assert.Equal(before + GachaManager.instance.goldReward, user.GetGold());
        // After the chest claim questsState is 2; once the quests reload it reads 1.
        Assert.Equal(2, GameManager.instance.questsState);
        ScheduledNotification note = NotificationManager.Scheduled.Last();
        Assert.Equal(TimeSpan.FromHours(6), note.Delay);
        // The localized text stores line breaks as the two characters backslash and n, and the
        // scheduled message holds real newlines.
        Assert.Equal(LanguageManager.Instance.GetTextValue("NOTIFICATION_QUESTS").Replace("\\n", "\n"), note.Message);
        Assert.True(panel.timerParent.activeSelf);
        Host.Run(1.1f);
        // About a second into the six-hour wait, the timer reads 05:59:5 followed by one more
        // digit.
        Assert.StartsWith("05:59:5", panel.timerText.text);
        menu.CloseChestPanel();

        // Six hours on, the quests panel opens on a new set.
        GameManager.instance.lastQuestsReload = claimed.AddHours(-6);
        panel.backButton.onClick.Invoke();
        MainButton(menu, "QuestsButton").onClick.Invoke();
        Assert.False(panel.timerParent.activeSelf);
        Assert.Equal(1, GameManager.instance.questsState);
        // The new set does not hold the arrow quest object of the old set.
        Assert.DoesNotContain(arrows, quests.activeQuests.Select(a => a.quest));
        Assert.Equal(new[] { "0/3", "0/2", "0/2", "0/2" }, panel.fillTexts.Select(t => t.text));
    }

    // 6. Skull chest
    [Fact]
    public void KillsFillTheSkullChestWhichOpensAtFiftyAndThenLocksUntilTheNextThreeOClock()
    {
        PlayerPrefsX.SetInt("SKULLS_GAINED", 48);   // the skulls of earlier levels
        GUIManagerMenu menu = Menu();
        SkullsChestManager skulls = SkullsChestManager.instance;
        // The saved 48 skulls show on the map as soon as the menu is built.
        Assert.Equal("48/50", skulls.skullInfo.text);
        skulls.skullChestButton.onClick.Invoke();   // not full yet
        Assert.False(menu.chestPanelScript.gameObject.activeSelf);

        // Three kills take the count from 48 to 50, and the step lets the last kill register.
        LevelSettings level = Battle(3);
        for (int i = 0; i < 3; i++) Kill(level, i, OD.OTHER, ET.TOWER_ELECTRIC1);
        Host.Step();
        Assert.Equal(50, skulls.skullsGained);
        Abandon(level);
        // Back on the map, the full count shows together with the full fill sprite and the chest's
        // on image.
        Assert.Equal("50/50", skulls.skullInfo.text);
        Assert.Same(skulls.fullSprite, skulls.skullFill.sprite);
        Assert.Same(skulls.skullChestOn, skulls.skullChestImage.sprite);

        skulls.skullChestButton.onClick.Invoke();
        // The next unlock is 15:00 today if the chest is opened before then, else 15:00 tomorrow;
        // for example, opened at 16:20 it gives 15:00 the next day.
        DateTime opened = DateTime.Now, three = DateTime.Today.AddHours(15);
        DateTime next = opened < three ? three : three.AddDays(1);
        Assert.True(menu.chestPanelScript.gameObject.activeSelf);
        Assert.Equal(next, GameManager.instance.nextSkullChestUnlock);
        // The unlock time is saved as the DateTime.ToString text of the same moment.
        Assert.Equal(next.ToString(), PlayerPrefsX.GetString("NEXT_SKULL_CHEST_UNLOCK"));
        ScheduledNotification note = NotificationManager.Scheduled.Last();
        // The delay is checked inside a small window, since it is worked out a moment apart from
        // when "opened" was read.
        Assert.InRange(note.Delay.TotalSeconds, (next - opened).TotalSeconds - 2, (next - opened).TotalSeconds + 1);
        Assert.Equal(LanguageManager.Instance.GetTextValue("NOTIFICATION_SKULL_CHEST").Replace("\\n", "\n"), note.Message);
        Assert.Equal("0/50", skulls.skullInfo.text);
        // After opening, the count restarts at 0, the progress bar hides and the unlock label
        // shows.
        Assert.Equal((false, false, true), (skulls.isActive, skulls.progressBar.activeSelf, skulls.unlockLabel.activeSelf));

        // The hour comes: back on the map, the chest gathers skulls again.
        GameManager.instance.nextSkullChestUnlock = DateTime.Now.AddSeconds(-1);
        menu.CloseChestPanel();
        Host.Step();
        Assert.Equal((true, true, false), (skulls.isActive, skulls.progressBar.activeSelf, skulls.unlockLabel.activeSelf));
    }

    [Fact]
    public void TheMapTakesTheSavedSkullsAsTheyAreEachTimeItShows()
    {
        // The saved count is read each time the map shows; 37 is below 50, so the chest is not
        // completed.
        PlayerPrefsX.SetInt("SKULLS_GAINED", 37);
        GUIManagerMenu menu = Menu();
        OpenInventory(menu).backButton.onClick.Invoke();   // the map shows again
        Assert.Equal((37, "37/50", false), (SkullsChestManager.instance.skullsGained, SkullsChestManager.instance.skullInfo.text, SkullsChestManager.instance.isCompleted));
    }

    [Fact]
    public void ASkullChestFullWhenTheMapShowsStopsPulsingOnceOpened()
    {
        PlayerPrefsX.SetInt("SKULLS_GAINED", 50);
        GUIManagerMenu menu = Menu();
        SkullsChestManager skulls = SkullsChestManager.instance;
        skulls.skullChestButton.onClick.Invoke();
        menu.CloseChestPanel();
        // The chest must stay at scale one for the whole 3 seconds, so RunUntil returning false is
        // what passes here.
        Assert.False(Host.RunUntil(() => skulls.skullChestButton.transform.localScale != Vector3.one, 3f));
    }

    /// <summary>Puts the machine's clock in the whole-hour zone where it is now that hour of the day; null puts it back.</summary>
    static void LocalHour(int? hour)
    {
        // o is how many hours the local clock must be ahead of UTC, kept in 0 to 23 by adding 48
        // before the remainder. For example, hour 10 at 14 UTC gives (10 - 14 + 48) % 24 = 20.
        int o = ((hour ?? 0) - DateTime.UtcNow.Hour + 48) % 24;
        // Etc/GMT zone names carry the reversed sign, so Etc/GMT-5 is five hours ahead of UTC. An
        // offset above 12 is written as the matching zone behind UTC with the same hour of day: 20
        // ahead becomes Etc/GMT+4. A null hour clears TZ.
        Environment.SetEnvironmentVariable("TZ", hour == null ? null : "Etc/GMT" + (o > 12 ? "+" + (24 - o) : "-" + o));
        // ClearCachedData drops the cached local zone, so DateTime.Now is worked out again under
        // the new TZ.
        TimeZoneInfo.ClearCachedData();
    }

    [Fact]
    public void ASkullChestOpenedInTheMorningStaysLockedUntilThreeOClock()
    {
        LocalHour(10);
        // The finally block puts the zone back even when an assert fails, so later tests run on
        // the machine's own zone.
        try
        {
            GUIManagerMenu menu = Menu();
            SkullsChestManager skulls = SkullsChestManager.instance;
            skulls.AddSkulls(50);
            skulls.skullChestButton.onClick.Invoke();   // opened at ten
            menu.CloseChestPanel();   // back on the map
            // Opened at ten, before three o'clock, so the unlock falls at 15:00 the same day.
            Assert.Equal(DateTime.Today.AddHours(15), GameManager.instance.nextSkullChestUnlock);
            Assert.Equal((false, true), (skulls.isActive, skulls.unlockLabel.activeSelf));
        }
        finally { LocalHour(null); }
    }
}
