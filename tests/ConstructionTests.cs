using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 7: the level's construction phase, building, upgrading and selling, towers attacking, strategic items.</summary>
[Collection("engine")]
public class ConstructionTests : Game
{
    LevelSettings level;
    GUIManager gui;
    BaseElement[] spots; // two tower spots (x = -6, the panel below; x = 6, the panel above) and a strategic one on the path (z = 30)

    /// <summary>
    /// "2_Level" after the tutorial, with LevelManager's chosen level (the third) made of these waves and a path that
    /// brings the enemies in at z = 36, by z = 30, past the spots.
    /// </summary>
    void Level(params StageInfo.Wave[] waves)
    {
        Host.SetScreen(1920, 1080);
        Scenes.BuildPersistentManagers();
        GameManager.instance.tutorialDone = GameManager.instance.ftueDone = GameManager.instance.tutorialBarricadeDone = true;
        GameObject stage = Scenes.StagePrefab("Stage", waves);
        Transform[] path = stage.GetComponent<StageInfo>().paths[0].wayPointsInit;
        path[0].localPosition = new Vector3(0, 0, 36);
        path[1].localPosition = new Vector3(0, 0, 30);
        LevelManager.instance.levelSelected = 2;
        LevelManager.instance.levels[2].stageInfo = stage;
        Host.SetScene("2_Level");
        level = Scenes.BuildLevelScene();
        gui = level.guiManager;
        spots = level.baseElements.GetComponentsInChildren<BaseElement>();
        Host.Step();
    }

    void WaitForStartBattle() { Assert.True(Host.RunUntil(() => gui.startBattleButton.gameObject.activeSelf, 4)); }

    /// <summary>A touch on the screen point where the game camera sees the object.</summary>
    static void Touch(Component target)
    {
        Vector3 v = LevelSettings.instance.gameCamera.WorldToViewportPoint(target.transform.position);
        Host.Touch(new Vector2(v.x * Screen.width, v.y * Screen.height), TouchPhase.Began);
        Host.Step();
    }

    static string Prize(Button b) { return b.transform.Find("Prize").GetComponent<Text>().text; }

    static int Ectoplasm => UserManager.instance.GetEctoplasm();

    /// <summary>Touches the spot and chooses the item on its panel (the button of the item's place in the player's list).</summary>
    T Build<T>(BaseElement spot, ELEMENT_TYPE type) where T : ItemPrize
    {
        ElementsStore.instance.UnlockElement(type);
        Touch(spot);
        bool tower = typeof(T) == typeof(Towers);
        GameObject panel = tower ? spot.panelUp ? gui.buildTowerUp : gui.buildTowerDown : spot.panelUp ? gui.buildStrategicUp : gui.buildStrategicDown;
        int index = tower ? UserManager.instance.towers.FindIndex(t => t.type == type) : UserManager.instance.strategics.FindIndex(s => s.type == type);
        panel.GetComponent<BaseElementPanel>().buttons[index].onClick.Invoke();
        Host.Run(1.2f);
        return Object.FindObjectsOfType<T>().Single(t => (t as Towers)?.baseElement == spot || (t as StrategicObject)?.baseElement == spot);
    }

    [Fact]
    public void LevelSetsUpTheChosenLevelPaysTheWaveAndEndsTheBannerInStartBattle()
    {
        Level(Scenes.Wave(40, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));

        Assert.Equal("Stage(Clone)", level.stageInfo.gameObject.name);
        Assert.Equal(40, level.stageInfo.waves[0].ectoplasm);
        Assert.Equal("Scenario(Clone)", level.scenario.name);
        Assert.Equal(new[] { new Vector3(-6, 0, 25), new Vector3(6, 0, 25), new Vector3(0, 0, 30) }, spots.Select(s => s.transform.position));
        Assert.Equal("CharacterPosition(Clone)", level.characterPos.gameObject.name);
        Assert.Equal(level.characterPos.iphonePos.position, level.characterController.transform.position);
        Assert.True(level.stageInfo.IsConstruction());
        Assert.Equal(40, Ectoplasm);
        Assert.Equal("40", gui.extoplasmText.text);
        Assert.True(gui.buildYourTowers.activeSelf);
        Assert.False(gui.startBattleButton.gameObject.activeSelf);
        float place = gui.buildYourTowers.transform.position.y + 18;   // Awake starts the banner 18 below its place
        Host.Run(1.2f);
        Assert.Equal(place, gui.buildYourTowers.transform.position.y, 2);   // slid in, it stays a while

        WaitForStartBattle();
        Assert.False(gui.buildYourTowers.activeSelf);
        Assert.Equal(level.characterPos.iphoneConstructionPos.position, level.gameCamera.transform.position);
    }

    [Fact]
    public void TouchOnASpotOpensItsPanelByPriceAndChoosingATowerPaysAndRaisesItThere()
    {
        Level(Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        WaitForStartBattle();

        Touch(spots[2]);
        BaseElementPanel strategics = gui.buildStrategicDown.GetComponent<BaseElementPanel>();
        Assert.True(gui.buildStrategicDown.activeSelf);
        Assert.Same(spots[2], strategics.baseElement);
        Assert.Equal(new[] { "15", "" }, strategics.buttons.Take(2).Select(Prize)); // the barricade; the barrel is locked
        Assert.True(strategics.buttons[0].interactable);

        Touch(spots[0]);
        BaseElementPanel towers = gui.buildTowerDown.GetComponent<BaseElementPanel>();
        Assert.False(gui.buildStrategicDown.activeSelf);
        Assert.True(gui.buildTowerDown.activeSelf);
        Assert.Equal(new[] { "20", "" }, towers.buttons.Take(2).Select(Prize)); // the electric tower; the bomber is locked
        Assert.True(towers.buttons[0].interactable);
        towers.buttons[0].onClick.Invoke();
        Assert.False(gui.buildTowerDown.activeSelf);
        Assert.Equal(10, Ectoplasm);
        Assert.False(spots[0].gameObject.activeSelf);
        Towers tower = Object.FindObjectOfType<Towers>();
        Assert.True(tower.transform.position.y < -5); // it rises from below
        Host.Run(1.2f);
        Assert.Equal(ELEMENT_TYPE.TOWER_ELECTRIC1, tower.type);
        Assert.Equal(spots[0].transform.position, tower.transform.position);
        Assert.Same(spots[0], tower.baseElement);

        Touch(spots[1]);
        BaseElementPanel up = gui.buildTowerUp.GetComponent<BaseElementPanel>();
        Assert.True(gui.buildTowerUp.activeSelf);
        Assert.False(up.buttons[0].interactable); // 10 left, the tower costs 20
        Assert.Equal(Color.gray, up.buttons[0].transform.Find("Prize").GetComponent<Text>().color);
    }

    [Fact]
    public void TouchOnATowerUpgradesOrSellsItAndOnAStrategicItemRemovesIt()
    {
        Level(Scenes.Wave(100, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        WaitForStartBattle();
        Towers tower = Build<Towers>(spots[0], ELEMENT_TYPE.TOWER_ELECTRIC1);
        Assert.Equal(80, Ectoplasm);

        Touch(tower);
        UpgradeTowerPanel panel = gui.upgradeTower.GetComponent<UpgradeTowerPanel>();
        Assert.True(gui.upgradeTower.activeSelf);
        Assert.Same(tower, panel.towerUpgrade);
        Assert.Equal("30", Prize(panel.upgradeButton));
        panel.upgradeButton.onClick.Invoke();
        Host.Step();
        Assert.True(tower == null);
        Towers next = Object.FindObjectOfType<Towers>();
        Assert.Equal(ELEMENT_TYPE.TOWER_ELECTRIC2, next.type);
        Assert.Equal(spots[0].transform.position, next.transform.position);
        Assert.Equal(50, next.totalPrize);
        Assert.Equal(50, Ectoplasm);

        Touch(next);
        Assert.Same(next, panel.towerUpgrade);
        Assert.Equal("25", panel.destroyButton.transform.Find("Reward").GetComponent<Text>().text);
        panel.destroyButton.onClick.Invoke();
        Host.Step();
        Assert.True(next == null);
        Assert.Equal(75, Ectoplasm);
        Assert.True(spots[0].gameObject.activeSelf);

        StrategicObject barricade = Build<StrategicObject>(spots[2], ELEMENT_TYPE.STRATEGIC_BARRICADE);
        Assert.Equal(60, Ectoplasm);
        Touch(barricade);
        DeleteStrategicPanel delete = gui.deleteStrategic.GetComponent<DeleteStrategicPanel>();
        Assert.True(gui.deleteStrategic.activeSelf);
        Assert.Same(barricade, delete.strategicDelete);
        delete.destroyButton.onClick.Invoke();
        Host.Step();
        Assert.True(barricade == null);
        Assert.Equal(67, Ectoplasm);
        Assert.True(spots[2].gameObject.activeSelf);
    }

    /// <summary>
    /// A tower on the spot at x = 6 (facing the path, as the catapult and the poison tower start) lets the wave's
    /// enemy come up to its range untouched, then hits it. The fire ball and the poison ball land where the enemy was
    /// when they were thrown, quickly enough that the walking enemy is still there.
    /// </summary>
    [Theory]
    [InlineData(ELEMENT_TYPE.TOWER_EXPLOSIVE1)]
    [InlineData(ELEMENT_TYPE.TOWER_ELECTRIC1)]
    [InlineData(ELEMENT_TYPE.TOWER_FIRE1)]
    [InlineData(ELEMENT_TYPE.TOWER_ICE1)]
    [InlineData(ELEMENT_TYPE.TOWER_POISON1)]
    [InlineData(ELEMENT_TYPE.TOWER_STUN1)]
    public void TowerHitsTheEnemyInItsRangeInTheActionPhase(ELEMENT_TYPE type)
    {
        Level(Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        WaitForStartBattle();
        Towers tower = Build<Towers>(spots[1], type);
        TowerAttack attack = tower.GetComponent<TowerAttack>();
        gui.startBattleButton.onClick.Invoke();
        Assert.True(level.stageInfo.IsAction());

        EnemyController enemy = null;
        Assert.True(Host.RunUntil(() => (enemy = Object.FindObjectOfType<EnemyController>()) != null
            && Vector3.Distance(enemy.transform.position, tower.transform.position) < attack.radiusAttack + 1, 5));
        Assert.Equal(enemy.maxHealth, enemy.health);
        Assert.True(Host.RunUntil(() => enemy.health < enemy.maxHealth, 4));
    }

    /// <summary>The barricade on the path holds the enemy, which strikes it until it breaks, and then walks on.</summary>
    [Fact]
    public void BarricadeStopsTheEnemyUntilItBreaks()
    {
        Level(Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        WaitForStartBattle();
        StrategicObject item = Build<StrategicObject>(spots[2], ELEMENT_TYPE.STRATEGIC_BARRICADE);
        BarricadeLogic barricade = item.GetComponent<BarricadeLogic>();
        gui.startBattleButton.onClick.Invoke();

        EnemyController enemy = null;
        Assert.True(Host.RunUntil(() => (enemy = Object.FindObjectOfType<EnemyController>()) != null && enemy.currentState == ENEMY_STATE.IN_BARRICADE, 5));
        Vector3 held = enemy.transform.position;
        Assert.True(Host.RunUntil(() => barricade.resistance < 30, 4));
        Assert.Equal(held, enemy.transform.position);
        Assert.True(Host.RunUntil(() => item == null, 5));
        Assert.True(spots[2].gameObject.activeSelf);
        Assert.True(Host.RunUntil(() => enemy.transform.position.z < held.z - 1, 2));
    }

    /// <summary>A mushroom that attacks twice, a second apart: it poisons the enemy in its range twice, then fades and frees the spot.</summary>
    [Fact]
    public void MushroomDamagesWhatIsInRangeItsNumberOfTimesThenGoes()
    {
        Level(Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        MushroomLogic prefab = ElementsStore.instance.GetElement(ELEMENT_TYPE.STRATEGIC_MUSHROOM).GetComponent<MushroomLogic>();
        prefab.totalAttacks = 2;
        prefab.timeToRecharge = 1;
        WaitForStartBattle();
        StrategicObject item = Build<StrategicObject>(spots[2], ELEMENT_TYPE.STRATEGIC_MUSHROOM);
        MushroomLogic mushroom = item.GetComponent<MushroomLogic>();
        gui.startBattleButton.onClick.Invoke();

        EnemyController enemy = null;
        Assert.True(Host.RunUntil(() => (enemy = Object.FindObjectOfType<EnemyController>()) != null && enemy.health < enemy.maxHealth, 5));
        Assert.Equal(enemy.maxHealth - mushroom.damage.damage, enemy.health);
        Assert.True(Host.RunUntil(() => item == null, 6));
        Assert.True(enemy.health <= enemy.maxHealth - 2 * mushroom.damage.damage);
        Assert.True(spots[2].gameObject.activeSelf);
    }

    /// <summary>The enemy it listed destroyed (as a lost wave's are) before its last attack: that attack waits for the next enemy, then it goes.</summary>
    [Fact]
    public void MushroomKeepsItsLastAttackWhenTheEnemyItListedIsDestroyed()
    {
        Level(Scenes.Wave(30, 3, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        ElementsStore.instance.GetElement(ELEMENT_TYPE.STRATEGIC_MUSHROOM).GetComponent<MushroomLogic>().totalAttacks = 1;
        WaitForStartBattle();
        StrategicObject item = Build<StrategicObject>(spots[2], ELEMENT_TYPE.STRATEGIC_MUSHROOM);
        MushroomLogic mushroom = item.GetComponent<MushroomLogic>();
        gui.startBattleButton.onClick.Invoke();

        Assert.True(Host.RunUntil(() => mushroom.enemyDetected, 5));
        Assert.True(mushroom.readyAttack);
        Object.Destroy(mushroom.enemies[0].gameObject);
        Assert.True(Host.RunUntil(() => item == null, 8));
    }

    /// <summary>
    /// An arrow flying into the barrel's listener sets it off: the enemy near it takes the blast, the one farther back
    /// does not. (The listener is made larger than the barrel's touch detector, which arrows would stop at first.)
    /// </summary>
    [Fact]
    public void ExplosiveBarrelHitByAnArrowExplodesAndDamagesWhatIsNear()
    {
        Level(Scenes.Wave(30, 1, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_MEDIEVAL));
        ElementsStore.instance.GetElement(ELEMENT_TYPE.STRATEGIC_EXPLOSIVE).GetComponentInChildren<ExplosiveListener>(true).GetComponent<BoxCollider>().size = Vector3.one * 2;
        WaitForStartBattle();
        StrategicObject barrel = Build<StrategicObject>(spots[2], ELEMENT_TYPE.STRATEGIC_EXPLOSIVE);
        gui.startBattleButton.onClick.Invoke();

        EnemyController[] enemies = null;
        Assert.True(Host.RunUntil(() => (enemies = Object.FindObjectsOfType<EnemyController>()).Length == 2, 4));
        EnemyController near = enemies.OrderBy(e => e.transform.position.z).First(), far = enemies.Single(e => e != near);
        Assert.True(Host.RunUntil(() => near.transform.position.z < 33.5f, 3));
        Assert.True(far.transform.position.z > 34.5f);

        GameObject arrow = Object.Instantiate(ElementsStore.instance.GetElement(ELEMENT_TYPE.ARROW_DEFAULT), new Vector3(0, 0.5f, 25), Quaternion.identity);
        Rigidbody body = arrow.GetComponent<Rigidbody>();
        body.isKinematic = false;
        body.velocity = new Vector3(0, 0, 20);
        Assert.True(Host.RunUntil(() => barrel == null, 1));
        Assert.True(near.IsDead());
        Assert.Equal(far.maxHealth, far.health);
        Assert.True(spots[2].gameObject.activeSelf);
    }
}
