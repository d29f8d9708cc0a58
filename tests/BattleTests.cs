using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using CS = CHARACTER_STATE;
using DT = Damage.DAMAGE_TYPE;
using ES = ENEMY_STATE;
using ET = ELEMENT_TYPE;
using TS = TutorialManager.TUTORIAL_STEPS;

/// <summary>The battle (issue 8): waves, enemies, the archer's shots, hits, skills, pause, death, victory, tutorial.</summary>
[Collection("engine")]
public class BattleTests : Game
{
    const ET Knight = ET.ENEMY_MEDIEVAL, Squire = ET.ENEMY_ESCUDERO;
    static readonly Vector2 Middle = new Vector2(960, 540);

    static void Until(Func<bool> condition, float seconds) { Assert.True(Host.RunUntil(condition, seconds)); }

    /// <summary>The persistent managers of a player past the tutorial, the four owned arrows in the quiver, level EASY for 4 energy.</summary>
    static void Managers()
    {
        Host.SetScreen(1920, 1080);
        foreach (string k in new[] { "TUTORIAL", "FTUE_DONE", "TUTORIAL_BARRICADE", "TUTORIAL_BRACER" }) PlayerPrefsX.SetBool(k, true);
        Scenes.BuildPersistentManagers();
        UserManager.instance.selectedArrows = UserManager.instance.arrows.Select(a => new UserManager.ArrowAmount { arrow = a.arrow, amount = a.amount }).ToList();
        LevelManager.instance.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
        LevelManager.instance.energySelected = 4;
    }

    /// <summary>The selected level (level 1 unless set) with the given waves, in its first construction phase.</summary>
    static LevelSettings Level(params StageInfo.Wave[] waves)
    {
        if (GameManager.instance == null) Managers();
        if (waves.Length > 0) LevelManager.instance.levels[LevelManager.instance.levelSelected].stageInfo = Scenes.StagePrefab("Stage", waves);
        Host.SetScene("2_Level");
        LevelSettings level = Scenes.BuildLevelScene();
        // The archer's idle, aim and draw clips loop: they play until the next state replaces them.
        CharacterAnimationController a = level.characterController.animationController;
        foreach (AnimationClip c in new[] { a.idle, a.aimIdle, a.tensing, a.tensingIdle }) c.length = float.PositiveInfinity;
        Host.Step();
        return level;
    }

    /// <summary>Presses Start Battle once it shows and runs until READY, GO hand the archer control.</summary>
    static void Battle(LevelSettings level)
    {
        Until(() => level.guiManager.startBattleButton.gameObject.activeSelf, 5);
        level.guiManager.startBattleButton.onClick.Invoke();
        Until(() => level.characterController.currentState == CS.READY, 5);
    }

    static EnemyController Prefab(ET kind) { return ElementsStore.instance.GetElement(kind).GetComponent<EnemyController>(); }
    static EnemyController Enemy(LevelSettings level, int i = 0) { return level.stageInfo.waves[0].enemyList[i].enemyScript; }
    static void Exit(LevelSettings level, int waypoint, ES state) { level.stageInfo.paths[0].wayPointsInit[waypoint].GetComponent<WayPointLogic>().exitState = state; }
    static Vector2 OnScreen(Vector3 world) { Vector3 v = LevelSettings.instance.gameCamera.WorldToViewportPoint(world); return new Vector2(v.x * Screen.width, v.y * Screen.height); }
    static void Touch(Vector3 world) { Host.Touch(OnScreen(world), TouchPhase.Began); Host.Step(); }
    static string Scene() { return SceneManager.GetActiveScene().name; }

    /// <summary>A touch held until the bow is fully drawn (the arrow flies at the middle of the screen), then released.</summary>
    static void Shoot(LevelSettings level)
    {
        Host.Touch(Middle, TouchPhase.Began);
        Until(() => level.characterController.currentState == CS.SHOT_PREPARED, 3);
        Host.Run(level.characterController.timeTense / 2);
        Host.Touch(Middle, TouchPhase.Ended);
        Host.Step();
    }

    /// <summary>Kills the enemy, as a tower would, once it is launched.</summary>
    static void Kill(EnemyController enemy)
    {
        Until(() => enemy.gameObject.activeSelf, 15);
        enemy.GetDamageNormal(new Damage { damage = 1000 });
    }

    // 1. Start battle
    [Fact]
    public void StartBattleShowsReadyThenGoLaunchesTheWaveAndSinksTheBuildSpots()
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        GUIManager gui = level.guiManager;
        Message msg = level.messageManager.generalMessage;
        Transform spot = level.baseElements.transform.GetChild(0);
        float y = spot.position.y;
        Until(() => gui.startBattleButton.gameObject.activeSelf, 5);
        gui.startBattleButton.onClick.Invoke();
        Host.Step();
        Assert.True(level.stageInfo.IsAction());
        Assert.False(gui.startBattleButton.gameObject.activeSelf);
        Assert.True(msg.isShowing);
        Assert.Equal(MESSAGE_TYPE.READY, msg.type);
        Assert.Equal(CS.WAIT, level.characterController.currentState);
        Until(() => msg.type == MESSAGE_TYPE.GO, 3);
        Until(() => level.characterController.currentState == CS.READY, 3);
        Assert.False(msg.isShowing);
        EnemyController enemy = Enemy(level);
        Assert.True(enemy.gameObject.activeSelf);
        Assert.Same(level.stageInfo.paths[0], enemy.selectedPath);
        Assert.Equal(ES.MOVING, enemy.currentState);
        Host.Run(0.5f);
        Assert.InRange(enemy.transform.position.z, 4f, 59.9f);
        Assert.Equal(y - 3, spot.position.y, 2);
    }

    // 2. Enemies walk their paths; one that reaches the end kills the archer
    [Theory]
    [InlineData(ET.ENEMY_MEDIEVAL)]
    [InlineData(ET.ENEMY_ESCUDERO)]
    [InlineData(ET.ENEMY_GALO)]
    [InlineData(ET.ENEMY_GLADIADOR_MEDIANO)]
    [InlineData(ET.ENEMY_GLADIADOR_PESADO)]
    [InlineData(ET.ENEMY_GUERRERO_CELTA)]
    [InlineData(ET.ENEMY_HEREJE)]
    [InlineData(ET.ENEMY_VIKINGO)]
    [InlineData(ET.ENEMY_VIKINGO_GRANDE)]
    public void EnemyWalksWaypointToWaypointAndKillsTheArcherAtTheEnd(ET kind)
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, kind));
        Prefab(kind).speedMoving = 20;
        Battle(level);
        EnemyController enemy = Enemy(level);
        Transform[] wps = level.stageInfo.paths[0].wayPointsInit;
        Assert.Same(wps[1], enemy.pathEnemyInfo.wpFinish);
        Until(() => enemy.pathEnemyInfo.wpFinish == wps[2], 3);
        Until(() => enemy.pathEnemyInfo.wpFinish == wps[3], 3);
        Assert.False(level.characterController.IsDead());
        Until(() => level.characterController.IsDead(), 3);
        Assert.False(enemy.gameObject.activeSelf);
        Assert.Equal(CS.DEAD, level.characterController.currentState);
        Assert.Equal(kind + "-0", PersistentDataObject.instance.GetString(STRING_PARAMS.terminationReason));
    }

    [Fact]
    public void VikingoAttacksABarricadeInItsWayUntilItBreaksThenWalksOn()
    {
        LevelSettings level = Level(Scenes.Wave(30, 1, ET.ENEMY_VIKINGO));
        Prefab(ET.ENEMY_VIKINGO).speedMoving = 20;
        Until(() => level.guiManager.startBattleButton.gameObject.activeSelf, 5);
        Touch(level.baseElements.transform.GetChild(2).position);
        level.guiManager.buildStrategicDown.GetComponent<BaseElementPanel>().buttons[0].onClick.Invoke();
        BarricadeLogic barricade = UnityEngine.Object.FindObjectOfType<BarricadeLogic>();
        Battle(level);
        int resistance = barricade.resistance;
        EnemyController viking = Enemy(level);
        Until(() => viking.currentState == ES.IN_BARRICADE, 5);
        float z = viking.transform.position.z;
        Assert.InRange(z, 30f, 32f);
        Until(() => barricade.resistance < resistance, 4);
        Assert.Equal(resistance - viking.damage.damage, barricade.resistance);
        Assert.Equal(z, viking.transform.position.z);
        Until(() => barricade == null, 4);
        Until(() => viking.transform.position.z < z - 2, 3);
        Assert.Equal(ES.MOVING, viking.currentState);
    }

    // 3. Aim and shoot
    [Fact]
    public void DrawnAndReleasedTouchTensesMovesTheReticleAndShootsTheSelectedArrow()
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        Battle(level);
        CharacterController archer = level.characterController;
        RawImage reticle = level.guiManager.characterReticle.GetComponentInChildren<RawImage>();
        Host.Touch(Middle, TouchPhase.Began);
        Host.Step();
        Assert.Equal(CS.TENSING, archer.currentState);
        Host.Step();
        Assert.True(reticle.enabled);
        Vector2 aim = archer.offsetPointer, drawn = reticle.rectTransform.anchoredPosition;
        for (int i = 1; i <= 10; i++) { Host.Touch(Middle + new Vector2(30 * i, 0), TouchPhase.Moved); Host.Step(); }
        Assert.True(archer.offsetPointer.x > aim.x);
        Assert.True(reticle.rectTransform.anchoredPosition.x > drawn.x);
        Until(() => archer.currentState == CS.SHOT_PREPARED, 2);
        Arrow arrow = archer.arrowParent.GetComponentsInChildren<Arrow>().Single();
        Host.Touch(Middle, TouchPhase.Ended);
        Host.Step();
        Assert.True(arrow.IsFlying());
        Assert.Null(arrow.transform.parent);
        Assert.False(reticle.enabled);
        Vector3 from = arrow.transform.position;
        Host.Step();
        Assert.True(arrow.transform.position.z > from.z + 0.5f);
        Assert.Equal(1, PersistentDataObject.instance.GetInt(INT_PARAMS.missionBasicArrows));
        Until(() => archer.currentState == CS.IDLE_TENSE, 3);
        Assert.True(archer.arrowParent.GetComponentsInChildren<Arrow>().Single() != arrow);
    }

    [Fact]
    public void PickingAnArrowOnTheHudSwitchesTheSlotWhoseArrowsAreCountedDown()
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        Battle(level);
        CharacterController archer = level.characterController;
        Button slot = level.guiManager.items[1];
        slot.onClick.Invoke();
        Assert.Equal(1, archer.arrowIndex);
        Assert.Same(slot.spriteState.pressedSprite, slot.image.sprite);
        Assert.Equal(ET.ARROW_ELECTRIC, archer.arrowParent.GetComponentsInChildren<Arrow>().Single().type);
        int before = UserManager.instance.selectedArrows[1].amount;
        Shoot(level);
        Assert.Equal(before - 1, UserManager.instance.selectedArrows[1].amount);
        Assert.Equal("x" + (before - 1), slot.transform.Find("Amount").GetComponent<Text>().text);
    }

    // 4. Hits
    [Fact]
    public void ArrowThatReachesAnEnemyKillsItAddsASkullAndEndsTheWave()
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, Squire), Scenes.Wave(25, 1, Squire));
        Prefab(Squire).speedMoving = 20;
        Prefab(Squire).healthLevel[0] = 5;
        Exit(level, 2, ES.STOP);
        SkullsChestManager.instance.isActive = true;
        Battle(level);
        EnemyController enemy = Enemy(level);
        Until(() => enemy.currentState == ES.STOP, 5);
        Shoot(level);
        Until(() => enemy.IsDead(), 2);
        Assert.Equal(1, level.characterController.hits + level.characterController.skullshots);
        Until(() => !enemy.gameObject.activeSelf, 2);
        Assert.Equal(1, SkullsChestManager.instance.skullsGained);
        Assert.True(level.stageInfo.IsConstruction());
        Assert.Equal(10 + 25, UserManager.instance.GetEctoplasm());
    }

    /// <summary>
    /// Level 1 with the enemies (health 100, weak to fire) launched together to the first waypoint, where they stop, then
    /// set 3 apart, facing the archer. Arrows: thin, damage 20; the bow adds 10%.
    /// </summary>
    static EnemyController[] Standing(out LevelSettings level, params ET[] kinds)
    {
        Managers();
        foreach (UserManager.ArrowAmount a in UserManager.instance.arrows)
        {
            a.arrow.damage.damage = 20;
            CapsuleCollider c = a.arrow.GetComponent<CapsuleCollider>();
            c.radius = c.height = 0.1f;
        }
        UserManager.instance.bows[0].damageImprove = 10;
        foreach (ET k in kinds) { Prefab(k).speedMoving = 20; Prefab(k).healthLevel[0] = 100; Prefab(k).sensibleToDamage = DT.FIRE; }
        LevelSettings l = level = Level(Scenes.Wave(10, 0, kinds));
        Exit(level, 1, ES.STOP);
        Battle(level);
        EnemyController[] e = kinds.Select((k, i) => Enemy(l, i)).ToArray();
        Until(() => e.All(x => x.currentState == ES.STOP), 5);
        for (int i = 0; i < e.Length; i++) e[i].transform.position = new Vector3(3 * i - 9, 0, 40);
        Host.Step();
        return e;
    }

    static Vector3 Part(EnemyController e, string part)
    {
        return part == "head" ? e.headShot.GetComponent<Collider>().bounds.center + Vector3.up * 0.35f
            : part == "shield" ? ((MedievalController)e).shieldCollider.bounds.center : e.transform.position + Vector3.up * 0.6f;
    }

    /// <summary>The archer throws the arrow of the slot (ThrowArrow, as a shot does) and it reaches the point; then he takes the next.</summary>
    static void Hit(LevelSettings level, int slot, Vector3 at)
    {
        CharacterController archer = level.characterController;
        if (archer.arrowIndex != slot) level.guiManager.items[slot].onClick.Invoke();
        Host.Step();
        Arrow arrow = archer.arrowParent.GetComponentsInChildren<Arrow>().Single(a => !a.IsFlying());
        archer.ThrowArrow();
        arrow.body.velocity = Vector3.zero;
        arrow.transform.position = at;
        Host.Step();
        archer.ChangeState(CS.PUT_DOWN_ARROW);
    }

    [Fact]
    public void HitDamageFollowsThePartTheArrowTheEnemyAndTheBow()
    {
        EnemyController[] e = Standing(out LevelSettings level, Squire, Squire, Squire, Squire, Knight, Knight, Knight, Squire);
        var cases = new (int slot, string part, DT weak, int loss)[]
        {
            (0, "body", DT.FIRE, 22), (0, "head", DT.FIRE, 33), (1, "body", DT.ELECTRIC, 33), (1, "head", DT.ELECTRIC, 50),
            (0, "head", DT.FIRE, 0), (0, "shield", DT.FIRE, 0), (1, "head", DT.ELECTRIC, 50), // the visor, the shield take the first hit; not a weak spot's
        };
        for (int i = 0; i < cases.Length; i++)
        {
            e[i].sensibleToDamage = cases[i].weak;
            Hit(level, cases[i].slot, Part(e[i], cases[i].part));
            Assert.Equal(100 - cases[i].loss, e[i].health);
        }
        Assert.Null(((MedievalController)e[4]).visorScript);
        Hit(level, 0, Part(e[4], "head"));
        Assert.Equal(100 - 33, e[4].health);
        Hit(level, 0, Part(e[5], "shield"));
        Assert.Equal(100 - 22, e[5].health);
        level.characterController.bowScript.type = ET.BOW_ELVEN; // adds its 25% to electric arrows
        Hit(level, 1, Part(e[7], "body"));
        Assert.Equal(100 - 28, e[7].health);
        Assert.Equal(ES.HIT, e[7].currentState);
        Until(() => e[7].currentState == ES.STOP, 2);
    }

    [Fact]
    public void IceRadiusPoisonMultipleStunExplosiveAndTheHereticsFireFollowTheirRules()
    {
        EnemyController[] e = Standing(out LevelSettings level, Squire, Squire, Squire, Squire, Squire, ET.ENEMY_HEREJE, Squire);
        e[1].transform.position = e[0].transform.position + Vector3.right * 1.2f;
        e[6].transform.position = e[5].transform.position + Vector3.right * 1.2f;
        Hit(level, 2, Part(e[0], "body")); // ice, radius 1: the neighbour takes the arrow's own damage
        Assert.Equal(100 - 22, e[0].health);
        Assert.Equal(100 - 20, e[1].health);
        Assert.Same(e[0].iceMaterial, e[0].skinnedMeshRenderer.material);
        Assert.Same(e[1].iceMaterial, e[1].skinnedMeshRenderer.material);
        e[3].GetDamageNormal(new Damage { damage = 5, damageType = DT.STUN });
        Assert.Equal(ES.STUN, e[3].currentState);
        e[4].GetDamageNormal(new Damage { damage = 1000, damageType = DT.EXPLOSIVE });
        Assert.False(e[4].gameObject.activeSelf);
        e[5].GetDamageNormal(new Damage { damage = 5, damageType = DT.FIRE }); // the heretic explodes: dead, neighbour hit
        Assert.False(e[5].gameObject.activeSelf);
        Assert.Equal(100 - 10, e[6].health);
        Hit(level, 3, Part(e[2], "body")); // poison, multiple
        Assert.Equal(100 - 22, e[2].health);
        Assert.Same(e[2].poisonMaterial, e[2].skinnedMeshRenderer.material);
        Host.Run(0.6f);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<ArrowMultipleSecondary>().Count(a => a.IsFlying()));
        Host.Run(0.5f);
        Assert.Equal(100 - 22 - 2, e[2].health);
        Host.Run(1f);
        Assert.Equal(100 - 22 - 4, e[2].health);
        Assert.Equal(ES.STUN, e[3].currentState);
    }

    // 5. Thrown objects
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ThrownObjectFliesAtTheArcherATouchKnocksItAwayElseItKillsHim(bool touch)
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, ET.ENEMY_GALO));
        GameObject archer = level.characterController.gameObject;
        archer.tag = "Player"; // the scene gives the archer no collider for the throwable to reach
        Scenes.Add<SphereCollider>(archer);
        Prefab(ET.ENEMY_GALO).speedMoving = 20;
        Exit(level, 1, ES.THROW);
        Exit(level, 2, ES.STOP);
        Battle(level);
        GaloController galo = (GaloController)Enemy(level);
        GameObject thrown = galo.throwable;
        Until(() => galo.currentState == ES.THROW, 5);
        Assert.False(thrown.activeSelf);
        Until(() => thrown.activeSelf, 3);
        Assert.False(galo.staticThrowable.activeSelf);
        Assert.Null(thrown.transform.parent);
        float far = Vector3.Distance(thrown.transform.position, archer.transform.position);
        Host.Run(1f);
        Assert.True(Vector3.Distance(thrown.transform.position, archer.transform.position) < far - 5);
        if (touch)
        {
            Touch(thrown.transform.position);
            Assert.False(thrown.GetComponent<Collider>().enabled);
            Until(() => !thrown.activeSelf, 2);
            Host.Run(3f);
            Assert.False(level.characterController.IsDead());
        }
        else
        {
            Until(() => level.characterController.IsDead(), 5);
            Assert.False(thrown.activeSelf);
            Assert.Equal("ENEMY_GALO-1", PersistentDataObject.instance.GetString(STRING_PARAMS.terminationReason));
        }
    }

    // 6. Bracer skills
    [Fact]
    public void BracerButtonFiresTheChargedSkillAndItRechargesInTheActionPhase()
    {
        Managers();
        UserManager.instance.SetSelectedBracer(2);
        ElementsStore.instance.GetElement(ET.BRACER_ELVEN).GetComponent<Bracer>().reloadTimeSkill = 3;
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        Bracer bracer = level.characterController.bracerScript;
        Button button = level.guiManager.bracerButton;
        Host.Run(2f);
        Assert.Equal(0f, bracer.currentTimeReload);
        Battle(level);
        button.onClick.Invoke();
        Assert.False(bracer.skillActived);
        Until(() => level.guiManager.skillImage.fillAmount >= 1f, 3);
        Assert.True(button.interactable);
        button.onClick.Invoke();
        Assert.True(bracer.skillActived);
        Assert.True(level.characterController.bracerParticles.activeSelf);
        Assert.False(button.interactable);
        Assert.Equal(1, PersistentDataObject.instance.GetInt(INT_PARAMS.missionBracer));
        Host.Run(1f);
        Assert.InRange(bracer.currentTimeReload, 0.5f, 1.5f);
        Until(() => !bracer.skillActived, 10);
        Assert.False(level.characterController.bracerParticles.activeSelf);
    }

    // 7. Pause, resume, abandon
    [Fact]
    public void PauseStopsTimeResumeRestartsItAndTheMenuButtonGoesBackToTheMenu()
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        GUIManager gui = level.guiManager;
        Battle(level);
        EnemyController enemy = Enemy(level);
        gui.pauseButton.onClick.Invoke();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(gui.pause.activeSelf);
        Assert.Equal(CS.WAIT, level.characterController.currentState);
        Vector3 at = enemy.transform.position;
        Host.Run(1f);
        Assert.Equal(at, enemy.transform.position);
        gui.pause.transform.Find("ResumeButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CS.READY, level.characterController.currentState);
        Host.Run(1f);
        Assert.False(gui.pause.activeSelf);
        Assert.NotEqual(at, enemy.transform.position);
        gui.pauseButton.onClick.Invoke();
        gui.menuButton.onClick.Invoke();
        Assert.Equal(1f, Time.timeScale);
        Until(() => Scene() == "1_MainMenu", 10);
    }

    // 8. Death, continue and game over
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AfterDeathTheContinueOfferCountsDownToGameOverWithMenuOrReplay(bool replay)
    {
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        GUIManager gui = level.guiManager;
        Prefab(Knight).speedMoving = 20;
        Battle(level);
        Until(() => gui.videoPanel.activeSelf, 5);
        Assert.True(level.characterController.IsDead());
        Host.Run(1.5f);
        Assert.InRange(gui.countdownImage.fillAmount, 0.3f, 0.7f);
        Assert.False(gui.gameOver.activeSelf);
        Until(() => gui.gameOver.activeSelf, 2);
        Assert.False(gui.videoPanel.activeSelf);
        Assert.Equal("4", gui.gameOverEnergyText.text);
        int energy = UserManager.instance.GetEnergy();
        (replay ? gui.gameOverReplayButton : gui.gameOverMenuButton).onClick.Invoke();
        Assert.Equal(replay ? energy - 4 : energy, UserManager.instance.GetEnergy());
        Until(() => Scene() == (replay ? "2_Level" : "1_MainMenu"), 10);
    }

    // 9. Victory
    [Fact]
    public void AfterTheLastWaveTheArcherWinsAndTheRewardsButtonCompletesTheLevel()
    {
        Managers();
        LevelManager levels = LevelManager.instance;
        levels.levelSelected = 2;
        levels.levels[2].levelInfoData.levelState = LevelManager.LEVEL_STATE.UNCOMPLETED;
        int stars = UserManager.instance.currentStars;
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        GUIManager gui = level.guiManager;
        foreach (Image star in new[] { gui.easyStar, gui.mediumStar, gui.hardStar }) star.gameObject.SetActive(false);
        Battle(level);
        Kill(Enemy(level));
        Until(() => gui.victory.activeSelf, 4);
        Assert.Equal(CS.WIN, level.characterController.currentState);
        Until(() => gui.easyStar.gameObject.activeSelf, 3);
        Assert.False(gui.mediumStar.gameObject.activeSelf);
        gui.victoryRewardsButton.onClick.Invoke();
        Assert.False(gui.victory.activeSelf);
        Assert.True(gui.backgroundChest.activeSelf);
        Assert.Equal(LevelManager.LEVEL_STATE.EASY, levels.levels[2].levelInfoData.levelState);
        Assert.Equal(stars + 1, UserManager.instance.currentStars);
        Assert.Equal(LevelManager.LEVEL_STATE.UNCOMPLETED, levels.levels[3].levelInfoData.levelState);
        Assert.Equal(LevelManager.CHEST_STATE.UNLOCKED, levels.chests[2].state);
        Assert.True(GUIManagerMenu.instance.chestPanelScript.gameObject.activeSelf);
        Assert.Contains("\"levelState\": 2", PlayerPrefsX.GetString("GameData"));
    }

    // 10. The first tutorial battle, and the barricade and bracer mini-tutorials
    [Fact]
    public void TutorialBattleStepsAdvanceAsThePlayerBuildsStartsAndShootsAndEndInTheTutorialChest()
    {
        Host.SetScreen(1920, 1080);
        Scenes.BuildPersistentManagers();
        TutorialManager tutorial = TutorialManager.instance;
        TutorialManager.Blockers blockers = tutorial.blockers[(int)GameManager.instance.deviceType];
        Prefab(Knight).speedMoving = Prefab(Squire).speedMoving = 10;
        Prefab(Knight).healthLevel[0] = 15;
        LevelSettings level = Level();
        GUIManager gui = level.guiManager;
        Assert.Equal(TS.STEP0, tutorial.currentStep);
        Until(() => tutorial.currentStep == TS.STEP1, 5);
        Host.Step();
        Assert.True(blockers.startGameBlocker.activeSelf);
        Assert.True(tutorial.hand.activeSelf);

        Touch(level.baseElements.transform.GetChild(0).position);
        Assert.Equal(TS.STEP2, tutorial.currentStep);
        gui.buildTowerDown.GetComponent<BaseElementPanel>().buttons[0].onClick.Invoke();
        Assert.Equal(TS.STEP3, tutorial.currentStep);
        Assert.False(blockers.startGameBlocker.activeSelf);
        gui.startBattleButton.onClick.Invoke();
        Assert.Equal(TS.STEP4, tutorial.currentStep);
        Host.Step();
        Assert.Equal(TS.STEP5, tutorial.currentStep);
        Kill(Enemy(level, 0)); // its kill moves on to STEP6, the next frame's input to STEP7
        Until(() => tutorial.currentStep == TS.STEP7, 2);
        EnemyController frozen = Enemy(level, 1);
        Until(() => frozen.currentState == ES.STOP, 15);
        Assert.InRange(frozen.transform.position.z, 20f, 22f);
        Assert.False(Enemy(level, 2).gameObject.activeSelf);
        Shoot(level);
        Until(() => tutorial.currentStep == TS.STEP8, 1);
        Assert.False(blockers.quiverBlocker.activeSelf);
        gui.items[1].onClick.Invoke();
        Assert.Equal(TS.STEP9, tutorial.currentStep);
        Host.Run(1f);
        Shoot(level);
        Until(() => tutorial.currentStep == TS.STEP10, 2);
        Kill(Enemy(level, 2));

        Until(() => tutorial.currentStep == TS.STEP11, 10);
        Touch(UnityEngine.Object.FindObjectOfType<Towers>().transform.position);
        Assert.Equal(TS.STEP12, tutorial.currentStep);
        gui.upgradeTower.GetComponent<UpgradeTowerPanel>().upgradeButton.onClick.Invoke();
        Assert.Equal(TS.STEP13, tutorial.currentStep);
        for (int wave = 1; wave < 3; wave++)
        {
            Until(() => gui.startBattleButton.gameObject.activeSelf, 10);
            gui.startBattleButton.onClick.Invoke();
            Assert.Equal(TS.STEP14, tutorial.currentStep);
            foreach (StageInfo.EnemyInfo e in level.stageInfo.waves[wave].enemyList) Kill(e.enemyScript);
        }
        Until(() => tutorial.currentStep == TS.STEP15, 10);
        gui.victoryRewardsButton.onClick.Invoke();
        Assert.Equal(TS.STEP16, tutorial.currentStep);
        Assert.Equal(100, GachaManager.instance.goldReward);
        Assert.Equal(new[] { "ARROW_FIRE3", "BOW_HUNTER1", "BRACER_GOBLIN1" },
            GachaManager.instance.currentRewards.Select(r => r.element.GetComponent<ItemInfo>().previewElementType.ToString() + r.amount));
    }

    [Fact]
    public void BarricadeTutorialRunsTheFirstTimeABarricadeSpotIsShown()
    {
        Managers();
        GameManager.instance.tutorialBarricadeDone = false;
        LevelSettings level = Level();
        TutorialManager tutorial = TutorialManager.instance;
        Assert.Equal(TS.BARRICADE_STEP0, tutorial.currentStep);
        Until(() => tutorial.currentStep == TS.BARRICADE_STEP1, 5);
        Host.Step();
        Assert.True(tutorial.hand.activeSelf);
        Touch(level.baseElements.transform.GetChild(2).position);
        Assert.Equal(TS.BARRICADE_STEP2, tutorial.currentStep);
        level.guiManager.buildStrategicDown.GetComponent<BaseElementPanel>().buttons[0].onClick.Invoke();
        Assert.Equal(TS.COMPLETED, tutorial.currentStep);
        Assert.True(GameManager.instance.tutorialBarricadeDone);
        Assert.False(tutorial.hand.activeSelf);
    }

    [Fact]
    public void BracerTutorialRunsTheFirstTimeTheSkillIsCharged()
    {
        Managers();
        GameManager.instance.tutorialBracerDone = false;
        UserManager.instance.SetSelectedBracer(2);
        ElementsStore.instance.GetElement(ET.BRACER_ELVEN).GetComponent<Bracer>().reloadTimeSkill = 1;
        LevelSettings level = Level(Scenes.Wave(10, 1, Knight));
        TutorialManager tutorial = TutorialManager.instance;
        Battle(level);
        Assert.Equal(TS.BRACER_STEP0, tutorial.currentStep);
        Host.Step();
        Assert.True(tutorial.hand.activeSelf);
        level.guiManager.bracerButton.onClick.Invoke();
        Assert.Equal(TS.COMPLETED, tutorial.currentStep);
        Assert.True(GameManager.instance.tutorialBracerDone);
        Assert.False(tutorial.hand.activeSelf);
    }
}
