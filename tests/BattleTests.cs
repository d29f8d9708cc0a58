/*
 * Checks the battle in the level scene from start to finish by stepping frames through the host
 * and firing the same buttons and touches a player would. Managers sets up the persistent
 * singletons and the player's profile, and Level builds the level scene with the chosen waves.
 * Battle presses Start Battle and waits until the archer can shoot. Shoot and Hit then launch
 * arrows, and each test asserts on the archer, the enemies, the GUI or the saved data. Store
 * prefabs, waypoints and user settings are shared singletons, so each test changes them before the
 * step that reads them, most often before Level or Battle spawns enemies from them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using CS = CHARACTER_STATE;
using DT = Damage.DAMAGE_TYPE;
using ES = ENEMY_STATE;
using ET = ELEMENT_TYPE;
using TS = TutorialManager.TUTORIAL_STEPS;

/// <summary>The battle (issue 8): waves, enemies, the archer's shots, hits, skills, pause, death, victory, tutorial.</summary>
[Collection("engine")]
public class BattleTests : Game
{
    /// <summary>
    /// Short aliases for the two enemy kinds most tests spawn. The element names are used as they
    /// stand.
    /// </summary>
    const ET Knight = ET.ENEMY_MEDIEVAL, Squire = ET.ENEMY_ESCUDERO;
    /// <summary>
    /// The centre of the 1920 by 1080 screen that Managers sets. Touches here give a baseline
    /// against which drags are measured.
    /// </summary>
    static readonly Vector2 Middle = new Vector2(960, 540);

    static bool Shown(Component c) { return c.gameObject.activeSelf; }
    /// <summary>
    /// Returns the store's template, not a live enemy. Tests tune speed, health or weakness here
    /// before the wave spawns enemies from it.
    /// </summary>
    static EnemyController Prefab(ET kind) { return ElementsStore.instance.GetElement(kind).GetComponent<EnemyController>(); }
    static CharacterController Archer { get { return LevelSettings.instance.characterController; } }
    static GUIManager Gui { get { return LevelSettings.instance.guiManager; } }
    /// <summary>
    /// Reads only the first wave's enemy list, so later waves are reached through stageInfo
    /// directly.
    /// </summary>
    static EnemyController Enemy(int i = 0) { return LevelSettings.instance.stageInfo.waves[0].enemyList[i].enemyScript; }
    /// <summary>
    /// Sets the state an enemy takes at a waypoint of path 0. Tests use STOP to park enemies at a
    /// known spot and THROW to make one throw.
    /// </summary>
    static void Exit(int waypoint, ES state) { LevelSettings.instance.stageInfo.paths[0].wayPointsInit[waypoint].GetComponent<WayPointLogic>().exitState = state; }
    static void Is(TS step) { Assert.Equal(step, TutorialManager.instance.currentStep); }
    static void Reach(TS step, float seconds) { Until(() => TutorialManager.instance.currentStep == step, seconds); }
    /// <summary>
    /// Tests expect this to read as the enemy kind, a dash and a number, for example
    /// "ENEMY_MEDIEVAL-0" for a walker reaching the end and "ENEMY_GALO-1" for a thrown object.
    /// </summary>
    static string Reason() { return PersistentDataObject.instance.GetString(STRING_PARAMS.terminationReason); }
    static void Build(GameObject panel) { panel.GetComponent<BaseElementPanel>().buttons[0].onClick.Invoke(); }
    /// <summary>
    /// The held arrow is the one that is not flying and sits at the arrow parent's origin. Single
    /// throws on zero or several matches, so each call also checks that exactly one arrow is
    /// nocked.
    /// </summary>
    static Arrow Held() { return Archer.arrowParent.GetComponentsInChildren<Arrow>().Single(a => !a.IsFlying() && a.transform.localPosition == Vector3.zero); }

    /// <summary>
    /// Turns a world point into viewport coordinates and scales it to the 1920 by 1080 screen. For
    /// example, viewport (0.5, 0.5) becomes (960, 540), which is Middle. One frame is then stepped
    /// so the began touch is handled before the caller asserts.
    /// </summary>
    static void Touch(Vector3 world) { Vector3 v = LevelSettings.instance.gameCamera.WorldToViewportPoint(world); Host.Touch(new Vector2(v.x * 1920, v.y * 1080), TouchPhase.Began); Host.Step(); }

    /// <summary>A player past the tutorial, his four arrows in the quiver, playing EASY for 4 energy.</summary>
    static void Managers()
    {
        Host.SetScreen(1920, 1080);
        // Marks all four tutorials as done, so no tutorial step takes over the battle. The
        // tutorial tests skip Managers or clear these flags again.
        foreach (string k in new[] { "TUTORIAL", "FTUE_DONE", "TUTORIAL_BARRICADE", "TUTORIAL_BRACER" }) PlayerPrefsX.SetBool(k, true);
        Scenes.BuildPersistentManagers();
        // Copies every owned arrow stack into new ArrowAmount objects. The amounts spent in battle
        // change these copies, not the owned list's entries.
        UserManager.instance.selectedArrows = UserManager.instance.arrows.Select(a => new UserManager.ArrowAmount { arrow = a.arrow, amount = a.amount }).ToList();
        LevelManager.instance.levelStateSelected = LevelManager.LEVEL_STATE.EASY;
        // The energy cost of the level. The game-over test expects "4" on screen and a charge of 4
        // on replay.
        LevelManager.instance.energySelected = 4;
    }

    /// <summary>The selected level (level 1 unless set) with these waves, in its first construction phase.</summary>
    static LevelSettings Level(params StageInfo.Wave[] waves)
    {
        // Builds the managers only in a fresh world. A test that called Managers or Standing first
        // keeps the settings it changed.
        if (GameManager.instance == null) Managers();
        // With no waves given, the selected level keeps its own stage. The tutorial test relies on
        // this to play the real first level.
        if (waves.Length > 0) LevelManager.instance.levels[LevelManager.instance.levelSelected].stageInfo = Scenes.StagePrefab("Stage", waves);
        Host.SetScene("2_Level");
        LevelSettings level = Scenes.BuildLevelScene();
        // One frame is run so the scene's first update has happened before the caller looks at it.
        Host.Step();
        return level;
    }

    /// <summary>
    /// A level with a single wave that holds one enemy of the given kind, read back with Enemy().
    /// </summary>
    static LevelSettings Level(ET kind) { return Level(Scenes.Wave(10, 1, kind)); }

    /// <summary>Start Battle, then READY, GO hand the archer control.</summary>
    static void Battle()
    {
        // Start Battle is only pressed once it is shown, because construction comes first.
        Until(() => Shown(Gui.startBattleButton), 5);
        Gui.startBattleButton.onClick.Invoke();
        // READY is reached only after the READY and GO messages have played, which is when touches
        // start to aim and shoot.
        Until(() => Archer.currentState == CS.READY, 5);
    }

    /// <summary>A touch held until the bow is fully drawn, then released: the arrow flies at the middle.</summary>
    static void Shoot()
    {
        Host.Touch(Middle, TouchPhase.Began);
        // SHOT_PREPARED marks the bow as fully drawn. The extra half of timeTense keeps the touch
        // held past that point before it is released at the same spot.
        Until(() => Archer.currentState == CS.SHOT_PREPARED, 3);
        Host.Run(Archer.timeTense / 2);
        Host.Touch(Middle, TouchPhase.Ended);
        Host.Step();
    }

    /// <summary>Kills the enemy, as a tower would, once it is launched.</summary>
    static void Kill(EnemyController enemy) { Until(() => Shown(enemy), 15); enemy.GetDamageNormal(new Damage { damage = 1000 }); }

    // 1. Start battle
    [Fact]
    public void StartBattleRunsReadyGoLaunchesTheWaveAndSinksTheSpots()
    {
        LevelSettings level = Level(Knight);
        Button start = Gui.startBattleButton;
        Message msg = level.messageManager.generalMessage;
        Until(() => Shown(start), 5);
        start.onClick.Invoke();
        // One frame lets the button's handler switch the stage to action and start the READY
        // message.
        Host.Step();
        Assert.True(level.stageInfo.IsAction() && !Shown(start) && msg.isShowing && msg.type == MESSAGE_TYPE.READY);
        // The archer stays in WAIT while the messages play, so early touches do nothing.
        Assert.Equal(CS.WAIT, Archer.currentState);
        Until(() => msg.type == MESSAGE_TYPE.GO, 3);
        Until(() => Archer.currentState == CS.READY, 3);
        Assert.False(msg.isShowing);
        EnemyController enemy = Enemy();
        Assert.True(Shown(enemy) && enemy.selectedPath == level.stageInfo.paths[0] && enemy.currentState == ES.MOVING);
        Host.Run(0.5f);
        // Half a second into the action, the first build spot has sunk to y = -3, checked to two
        // decimals.
        Assert.Equal(-3f, level.baseElements.transform.GetChild(0).position.y, 2);
    }

    // 2. Enemies walk their paths; one that reaches the end kills the archer; each kind's own behaviour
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
    public void EnemyWalksItsWaypointsAndAtTheEndKillsTheArcher(ET kind)
    {
        LevelSettings level = Level(kind);
        // Speed 20 lets each walk fit within the 3 s waits below. Enemies are spawned by Battle,
        // after this change.
        Prefab(kind).speedMoving = 20;
        Battle();
        EnemyController enemy = Enemy();
        Transform[] wps = level.stageInfo.paths[0].wayPointsInit;
        // Waypoints are reached in order: 2, then 3. The archer is still alive between them and
        // dies only once the enemy passes the last one.
        Until(() => enemy.pathEnemyInfo.wpFinish == wps[2], 3);
        Until(() => enemy.pathEnemyInfo.wpFinish == wps[3], 3);
        Assert.False(Archer.IsDead());
        Until(() => Archer.IsDead(), 3);
        // An enemy that reaches the end is hidden as it kills the archer.
        Assert.False(Shown(enemy));
        Assert.Equal(kind + "-0", Reason());
    }

    // 3. Aim and shoot
    [Fact]
    public void TouchTensesAimsAndShootsAndTheHudPicksACountedSlot()
    {
        Level(Knight);
        Battle();
        CharacterReticleController reticle = Gui.characterReticle;
        RawImage image = reticle.GetComponentInChildren<RawImage>();
        Host.Touch(Middle, TouchPhase.Began);
        // Two frames at 60 frames a second are enough for the touch to start tensing.
        Host.Run(2 / 60f);
        Assert.Equal(CS.TENSING, Archer.currentState);
        float aim = reticle.CurrentRectPointer.x;
        // Ten moves of 30 px each carry the finger 300 px to the right, one frame apart.
        for (int i = 1; i <= 10; i++) { Host.Touch(Middle + new Vector2(30 * i, 0), TouchPhase.Moved); Host.Step(); }
        Assert.True(image.enabled);
        Assert.InRange(reticle.CurrentRectPointer.x - aim, 150f, 600f);   // the aim follows the finger's 300 px about as far
        Until(() => Archer.currentState == CS.SHOT_PREPARED, 2);
        Arrow arrow = Held();
        Host.Touch(Middle, TouchPhase.Ended);
        Host.Step();
        // On release, the arrow is detached from the bow and flies, and the reticle image is
        // hidden.
        Assert.True(arrow.IsFlying() && arrow.transform.parent == null && !image.enabled);
        Vector3 from = arrow.transform.position;
        Host.Step();
        // A flying arrow moves more than half a unit forward in z in a single frame.
        Assert.True(arrow.transform.position.z > from.z + 0.5f);
        Until(() => Archer.currentState == CS.IDLE_TENSE, 3);
        // Once back in IDLE_TENSE, a different arrow from the pool is held.
        Assert.NotSame(arrow, Held());

        // Slot 1 holds the electric arrows, and picking it swaps the held arrow's type at once.
        Button slot = Gui.items[1];
        slot.onClick.Invoke();
        Assert.True(slot.image.sprite == slot.spriteState.pressedSprite && Held().type == ET.ARROW_ELECTRIC);
        // The expected count after one electric shot is the slot's current amount minus one. The
        // slot's "Amount" label must show it as, for example, "x2" for 2.
        int left = UserManager.instance.selectedArrows[1].amount - 1;
        Shoot();
        Assert.Equal(left, UserManager.instance.selectedArrows[1].amount);
        Assert.Equal("x" + left, slot.transform.Find("Amount").GetComponent<Text>().text);
        // Only the first shot, from slot 0, counts toward the basic-arrow mission; the electric
        // shot does not.
        Assert.Equal(1, PersistentDataObject.instance.GetInt(INT_PARAMS.missionBasicArrows)); // slot 0 only
    }

    [Fact]
    public void DragLeftTurnsTheBowLeft()
    {
        Level(Knight);
        Battle();
        Transform model = Archer.transform.Find("Model");
        Host.Touch(Middle, TouchPhase.Began);
        Host.Step();
        // The finger is dragged 300 px to the left this time.
        for (int i = 1; i <= 10; i++) { Host.Touch(Middle - new Vector2(30 * i, 0), TouchPhase.Moved); Host.Step(); }
        // DeltaAngle turns a yaw such as 355 into -5, so a small left turn falls between -10 and
        // -0.1 degrees.
        Assert.InRange(Mathf.DeltaAngle(0, model.localEulerAngles.y), -10f, -0.1f);
    }

    [Fact]
    public void AnArrowDropsAsFastAtThirtyFramesASecondAsAtSixty()
    {
        Level(Knight);
        Battle();
        float[] fall = new float[2];
        for (int i = 0; i < 2; i++)
        {
            Arrow arrow = Held();
            Shoot();
            float from = arrow.body.velocity.y;
            // The first shot runs 0.2 s in 1/60 s steps and the second in 1/30 s steps. Gravity's
            // effect on vertical speed must not depend on the frame length.
            Host.Run(0.2f, 1f / (60 - 30 * i));
            fall[i] = from - arrow.body.velocity.y;
            Until(() => Archer.currentState == CS.IDLE_TENSE, 3);
        }
        // The loss of vertical speed must match to three decimals across both frame rates.
        Assert.Equal(fall[0], fall[1], 3);
    }

    [Fact]
    public void TheArcherDisabledAndEnabledAgainKeepsOneBowOneBracerAndAPoolPerSlot()
    {
        Level(Knight);
        // Disabling and re-enabling the archer must not add a second bow or bracer, or pools
        // beyond one per selected slot.
        Archer.gameObject.SetActive(false);
        Archer.gameObject.SetActive(true);
        Assert.Equal((1, 1, UserManager.instance.selectedArrows.Count), (Archer.bowParent.childCount, Archer.bracerParent.childCount, Archer.arrowPools.Count));
    }

    [Fact]
    public void ALandedArrowGoesBackToItsOwnSlotsPoolWhateverSlotIsPickedNow()
    {
        Level(Knight);
        Battle();
        // Slot 3 is the poison slot; its arrow flies before slot 0 is picked.
        Gui.items[3].onClick.Invoke();
        Shoot();   // a poison arrow flies
        Until(() => Archer.currentState == CS.IDLE_TENSE, 3);
        Gui.items[0].onClick.Invoke();   // the default slot, picked while it flies
        Host.Run(5f);   // it lands and is put away
        // Runs poolSize + 1 draws, one more than a pool holds, so the whole slot-0 cycle is
        // checked. A poison arrow put into slot 0's pool would turn up in one of these draws.
        for (int i = 0; i <= Archer.poolSize; i++)
        {
            Assert.Equal(ET.ARROW_DEFAULT, Held().type);
            Archer.ThrowArrow();
            // PUT_DOWN_ARROW makes the archer take the next arrow without the touch sequence.
            Archer.ChangeState(CS.PUT_DOWN_ARROW);
            Host.Step();
        }
    }

    // 4. Hits
    [Fact]
    public void ArrowKillsAnEnemyWhichAddsASkullAndEndsTheWave()
    {
        // Two waves, so winning the first returns the stage to construction instead of ending the
        // level.
        LevelSettings level = Level(Scenes.Wave(10, 1, Squire), Scenes.Wave(25, 1, Squire));
        Prefab(Squire).speedMoving = 20;
        // Health 5 lets one arrow kill the squire; exit state STOP at waypoint 2 holds it in the
        // line of fire.
        Prefab(Squire).healthLevel[0] = 5;
        Exit(2, ES.STOP);
        SkullsChestManager.instance.isActive = true;
        Battle();
        EnemyController enemy = Enemy();
        Until(() => enemy.currentState == ES.STOP, 5);
        Shoot();
        Until(() => enemy.IsDead(), 2);
        // The kill counts once, either as a plain hit or as a skull shot.
        Assert.Equal(1, Archer.hits + Archer.skullshots);
        Until(() => !Shown(enemy), 2);
        Assert.True(SkullsChestManager.instance.skullsGained == 1 && level.stageInfo.IsConstruction());
        // Ectoplasm is expected to equal the two waves' first arguments, 10 + 25 = 35.
        Assert.Equal(10 + 25, UserManager.instance.GetEctoplasm());
    }

    /// <summary>Enemies (health 100, weak to fire) stopped at the first waypoint, set 3 apart; thin arrows of 20, bow +10%.</summary>
    static EnemyController[] Standing(params ET[] kinds)
    {
        Managers();
        // Every arrow deals 20, and its collider is shrunk to 0.1, so a placed arrow touches only
        // the part it is put on.
        foreach (Arrow a in UserManager.instance.arrows.Select(x => x.arrow)) { a.damage.damage = 20; a.GetComponent<CapsuleCollider>().radius = a.GetComponent<CapsuleCollider>().height = 0.1f; }
        UserManager.instance.bows[0].damageImprove = 10;
        foreach (ET k in kinds) { Prefab(k).speedMoving = 20; Prefab(k).healthLevel[0] = 100; Prefab(k).sensibleToDamage = DT.FIRE; }
        // All kinds go into one wave, so Enemy(i) finds them in the order given.
        Level(Scenes.Wave(10, 0, kinds));
        Exit(1, ES.STOP);
        Battle();
        EnemyController[] e = kinds.Select((k, i) => Enemy(i)).ToArray();
        Until(() => e.All(x => x.currentState == ES.STOP), 5);
        // Places the enemies in a row at z = 40, 3 apart: index 0 at x = -9, index 2 at x = -3,
        // index 4 at x = 3.
        for (int i = 0; i < e.Length; i++) e[i].transform.position = new Vector3(3 * i - 9, 0, 40);
        // One frame lets physics see the moved colliders before arrows are placed on them.
        Host.Step();
        return e;
    }

    static Vector3 Part(EnemyController e, string part)
    {
        // A head point is the head-shot collider's centre raised 0.35, a shield point needs a
        // MedievalController, and a body point is 0.6 above the enemy's origin.
        return part == "head" ? e.headShot.GetComponent<Collider>().bounds.center + Vector3.up * 0.35f
            : part == "shield" ? ((MedievalController)e).shieldCollider.bounds.center : e.transform.position + Vector3.up * 0.6f;
    }

    /// <summary>The archer throws the slot's arrow (as a shot does), it reaches the point, he takes the next.</summary>
    static void Hit(int slot, Vector3 at)
    {
        // Picks the slot only when it is not already active, then steps a frame so the held arrow
        // matches it.
        if (Archer.arrowIndex != slot) Gui.items[slot].onClick.Invoke();
        Host.Step();
        Arrow arrow = Held();
        Archer.ThrowArrow();
        // The thrown arrow is stopped and moved straight onto the target. The step after that
        // resolves the hit at that point alone.
        arrow.body.velocity = Vector3.zero;
        arrow.transform.position = at;
        Host.Step();
        // The archer takes the next arrow, so consecutive Hit calls each have a fresh arrow.
        Archer.ChangeState(CS.PUT_DOWN_ARROW);
    }

    [Fact]
    public void HitDamageFollowsPartArrowEnemyAndBow()
    {
        EnemyController[] e = Standing(Squire, Squire, Squire, Squire, Knight, Knight, Knight, Squire);
        // The expected losses are 22 for a plain body hit (20 plus the bow's 10%), 33 for a head
        // hit or a matched weakness, and 50 for both. The knights at index 4 and 5 lose nothing to
        // the first head or shield hit.
        var cases = new (int slot, string part, DT weak, int loss)[]
        {
            (0, "body", DT.FIRE, 22), (0, "head", DT.FIRE, 33), (1, "body", DT.ELECTRIC, 33), (1, "head", DT.ELECTRIC, 50),
            (0, "head", DT.FIRE, 0), (0, "shield", DT.FIRE, 0), (1, "head", DT.ELECTRIC, 50), // visor, shield take a first hit not at a weakness
        };
        for (int i = 0; i < cases.Length; i++)
        {
            // Each case sets the weakness on its own enemy, so earlier cases are left alone.
            e[i].sensibleToDamage = cases[i].weak;
            Hit(cases[i].slot, Part(e[i], cases[i].part));
            Assert.Equal(100 - cases[i].loss, e[i].health);
        }
        // After the first hit, the knight's visor is gone.
        Assert.Null(((MedievalController)e[4]).visorScript);
        Hit(0, Part(e[4], "head"));
        Hit(0, Part(e[5], "shield"));
        // A second head hit on that knight is a full 33. A hit at the shield point is a plain 22.
        Assert.Equal((100 - 33, 100 - 22), (e[4].health, e[5].health));
        Archer.bowScript.type = ET.BOW_ELVEN; // adds its 25% to electric arrows
        Hit(1, Part(e[7], "body"));
        // With the elven bow, an electric body hit is expected to cost 28 instead of the 22 of a
        // plain hit.
        Assert.Equal(100 - 28, e[7].health);
        Assert.Equal(ES.HIT, e[7].currentState);
        // A hit puts the enemy in HIT, and within 2 s it returns to the STOP it was in.
        Until(() => e[7].currentState == ES.STOP, 2); // back to what the hit broke off
    }

    [Fact]
    public void AVisorWithNoHealthLeftLetsCriticalHitsThrough()
    {
        EnemyController[] e = Standing(ET.ENEMY_GLADIADOR_PESADO, Knight);
        ((GladiadorPesadoController)e[0]).visorHealth = ((MedievalController)e[1]).visorHealth = 0;
        Hit(0, Part(e[0], "head"));
        Hit(0, Part(e[1], "head"));
        Assert.Equal((100 - 33, 100 - 33), (e[0].health, e[1].health));
    }

    [Fact]
    public void IceRadiusPoisonMultipleStunExplosiveAndHereticFire()
    {
        EnemyController[] e = Standing(Squire, Squire, Squire, Squire, Squire, ET.ENEMY_HEREJE, Squire);
        // The squire at 1 and the squire at 6 are moved 1.2 to the right of their neighbours, 0
        // and 5, which the area effects are expected to reach.
        e[1].transform.position = e[0].transform.position + Vector3.right * 1.2f;
        e[6].transform.position = e[5].transform.position + Vector3.right * 1.2f;
        Hit(2, Part(e[0], "body")); // ice, radius 1: the neighbour takes the arrow's own damage
        // The directly hit squire loses 22, and the neighbour loses the arrow's bare 20, without
        // the bow bonus.
        Assert.Equal((100 - 22, 100 - 20), (e[0].health, e[1].health));
        Assert.True(e[0].skinnedMeshRenderer.material == e[0].iceMaterial && e[1].skinnedMeshRenderer.material == e[1].iceMaterial);
        e[3].GetDamageNormal(new Damage { damage = 5, damageType = DT.STUN });
        // An explosive hit larger than the enemy's health hides it at once.
        e[4].GetDamageNormal(new Damage { damage = 1000, damageType = DT.EXPLOSIVE }); // gone at once
        e[5].GetDamageNormal(new Damage { damage = 5, damageType = DT.FIRE }); // the heretic explodes: dead, neighbour hit
        Assert.True(e[3].currentState == ES.STUN && !Shown(e[4]) && !Shown(e[5]));
        // The heretic is hidden by fire, and its neighbour loses 10.
        Assert.Equal(100 - 10, e[6].health);
        Hit(3, Part(e[2], "body")); // poison, multiple
        Assert.True(e[2].health == 100 - 22 && e[2].skinnedMeshRenderer.material == e[2].poisonMaterial);
        Host.Run(0.6f);
        // 0.6 s after the poison hit, four secondary arrows of the multiple arrow are in flight.
        Assert.Equal(4, Object.FindObjectsOfType<ArrowMultipleSecondary>().Count(a => a.IsFlying()));
        Host.Run(0.5f);
        // 1.1 s after the hit, poison has taken 2 more.
        Assert.Equal(100 - 22 - 2, e[2].health); // a tenth each second
        // The stun still holds after 1.1 s.
        Assert.Equal(ES.STUN, e[3].currentState);
    }

    [Fact]
    public void ExplosiveAndRadiusArrowsFlyingThroughATriggerTheyDoNotStopAtDoNotExplode()
    {
        EnemyController e = Standing(Squire)[0];
        Transform waypoint = LevelSettings.instance.stageInfo.paths[0].wayPointsInit[1];
        // The squire stands 1.2 from the waypoint, and the arrows are placed on the waypoint's
        // trigger, not on the squire.
        e.transform.position = waypoint.position + Vector3.right * 1.2f;
        // Changes the held slot-0 arrow into an explosive one for the first Hit.
        Held().type = ET.ARROW_EXPLOSIVE;
        Hit(0, waypoint.position);
        Hit(2, waypoint.position); // ice, radius 1
        // Neither arrow may harm the nearby squire.
        Assert.Equal(100, e.health);
    }

    [Fact]
    public void AMultipleArrowTakenAgainSoonAfterItLandsStaysShownOnTheBow()
    {
        EnemyController e = Standing(Squire)[0];
        // Health 1000 keeps the squire alive, and ten arrows keep the slot from running out over
        // the cycle.
        e.health = 1000;
        UserManager.instance.selectedArrows[3].amount = 10;
        // poolSize + 1 hits bring the first multiple arrow back to the bow soon after it landed.
        for (int i = 0; i <= Archer.poolSize; i++) Hit(3, Part(e, "body"));
        Arrow held = Held();
        // After 2.5 s, that arrow must still be active and rendered on the bow.
        Host.Run(2.5f);
        Assert.True(held.gameObject.activeSelf && held.GetComponentInChildren<MeshRenderer>().enabled);
    }

    [Fact]
    public void TheElectricHitEffectPlaysItsSevenFramesThenHides()
    {
        MeshRenderer shown = Make<MeshFilter>("Hit").gameObject.AddComponent<MeshRenderer>();
        HitAnimationElectric hit = shown.gameObject.AddComponent<HitAnimationElectric>();
        // Init comes before Play, so the effect's renderer and mesh are ready when it starts.
        hit.Init();
        hit.Play();
        // Eight frame lengths cover all seven frames plus one more, after which the effect hides
        // itself.
        Host.Run(8 * hit.speed);
        Assert.False(shown.enabled);
        // The first UV is left at (0.5, 0), which the test names as the last frame's.
        Assert.Equal(new Vector2(0.5f, 0f), shown.GetComponent<MeshFilter>().mesh.uv[0]); // the last frame's
    }

    // 5. Thrown objects
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ThrownObjectIsKnockedAwayByATouchElseKillsTheArcher(bool touch)
    {
        Level(ET.ENEMY_GALO);
        Prefab(ET.ENEMY_GALO).speedMoving = 20;
        // The galo throws at waypoint 1 and then stops at waypoint 2.
        Exit(1, ES.THROW);
        Exit(2, ES.STOP);
        Battle();
        GaloController galo = (GaloController)Enemy();
        GameObject thrown = galo.throwable;
        // The galo is expected in THROW while the thrown object is still hidden, before the object
        // appears.
        Until(() => galo.currentState == ES.THROW && !thrown.activeSelf, 5);
        Until(() => thrown.activeSelf, 3);
        // The object in the galo's hand is hidden, and the flying one is detached from the galo.
        Assert.True(!galo.staticThrowable.activeSelf && thrown.transform.parent == null);
        float far = thrown.transform.position.z;
        Host.Run(1f);
        // After one second the object is more than 5 units closer in z, heading toward the archer.
        Assert.True(thrown.transform.position.z < far - 5); // flying at the archer
        if (touch)
        {
            // Touching the flying object's screen position knocks it away: its collider is turned
            // off and it is hidden within 2 s.
            Touch(thrown.transform.position);
            Assert.False(thrown.GetComponent<Collider>().enabled);
            Until(() => !thrown.activeSelf, 2);
            Host.Run(3f);
            Assert.False(Archer.IsDead());
        }
        else
        {
            Until(() => Archer.IsDead(), 5);
            Assert.False(thrown.activeSelf);
            // The reason reads "ENEMY_GALO-1" for a thrown object, not "-0" as for a walker.
            Assert.Equal("ENEMY_GALO-1", Reason());
        }
    }

    // 6. Bracer skills
    [Fact]
    public void BracerFiresWhenChargedAndRechargesInAction()
    {
        Managers();
        // Bracer 2 is the elven bracer, whose reload is cut to 3 s below.
        UserManager.instance.SetSelectedBracer(2);
        ElementsStore.instance.GetElement(ET.BRACER_ELVEN).GetComponent<Bracer>().reloadTimeSkill = 3;
        Level(Knight);
        Bracer bracer = Archer.bracerScript;
        Button button = Gui.bracerButton;
        Host.Run(2f);
        // Two seconds before the battle the reload has not moved, so the bracer recharges only in
        // action.
        Assert.Equal(0f, bracer.currentTimeReload);
        Battle();
        button.onClick.Invoke();
        // A press before the bracer is charged does nothing.
        Assert.False(bracer.skillActived);
        Until(() => Gui.skillImage.fillAmount >= 1f, 3);
        button.onClick.Invoke();
        // Firing the skill shows the bracer particles and disables the button.
        Assert.True(bracer.skillActived && Archer.bracerParticles.activeSelf && !button.interactable);
        Host.Run(1f);
        // One second after firing, the reload is between 0.5 and 1.5, so recharging runs while the
        // skill is on.
        Assert.InRange(bracer.currentTimeReload, 0.5f, 1.5f);
        Until(() => !bracer.skillActived, 10);
        Assert.False(Archer.bracerParticles.activeSelf);
    }

    /// <summary>The other skills, fired by the button on a squire (health 100) put at z=4, the rains' waypoints moved onto it.</summary>
    [Theory]
    [InlineData(ET.BRACER_GOBLIN, null)] // the store's: towers +50% while on
    [InlineData(ET.BRACER_MITHRIL, null)] // the store's: meteors
    [InlineData(ET.BRACER_ADAMANTIUM, typeof(SkillRainThunderbolts))]
    [InlineData(ET.BRACER_DARK_ELVEN, typeof(SkillWave))]
    [InlineData(ET.BRACER_VOODOO, typeof(SkillStoleLife))]
    public void EachBracerSkillTakesItsOwnEffect(ET type, Type skill)
    {
        Managers();
        // The store's bracer is used when it already carries its skill; otherwise one is built
        // with the given skill type.
        Bracer b = skill == null ? ElementsStore.instance.GetElement(type).GetComponent<Bracer>() : Scenes.BracerPrefab(type, 0, skill);
        UserManager.instance.AddBracer(b);
        UserManager.instance.SetSelectedBracer(UserManager.instance.bracers.IndexOf(b));
        b.reloadTimeSkill = 1;
        if (b.GetComponent<SkillImproveTowerDamage>()) b.GetComponent<SkillImproveTowerDamage>().percentage = 50;
        // The rain drops 3 elements, 0.2 s apart, with no random spread and 30 damage each, so all
        // land on the enemy.
        if (b.GetComponent<SkillRain>() is SkillRain r) { r.numElements = 3; r.timeBetweenElements = 0.2f; r.maxRandomRadius = 0; r.damagePerElement = new Damage { damage = 30 }; }
        if (b.GetComponent<SkillRainThunderbolts>()) b.GetComponent<SkillRainThunderbolts>().thunderPrefab = Scenes.Make<LineRenderer>("Bolt", null).gameObject;
        if (b.GetComponent<SkillWave>() is SkillWave w) // its strips roll along their -z: turned to face the enemies
        { w.damage = new Damage { damage = 30 }; foreach (Transform t in w.poisonWaveEffect.transform) t.localEulerAngles = new Vector3(0, 180, 0); }
        // Weakness and health are set before Level. Speed is set after Level but still before
        // Battle spawns the squire.
        Prefab(Squire).sensibleToDamage = DT.FIRE;
        Prefab(Squire).healthLevel[0] = 100;
        LevelSettings level = Level(Squire);
        Prefab(Squire).speedMoving = 20;
        Exit(1, ES.STOP);
        Battle();
        EnemyController e = Enemy();
        Until(() => e.currentState == ES.STOP, 5);
        // Every waypoint is set to STOP, so the squire moved to z = 4 stays there.
        for (int i = 0; i < 4; i++) Exit(i, ES.STOP); // moved, it stays
        e.transform.position = new Vector3(0, 0, 4);
        if (b.GetComponent<SkillRain>()) // a rain falls on waypoints picked at random: all of them under the enemy
            foreach (WayPointLogic p in level.stageInfo.GetComponentsInChildren<WayPointLogic>()) p.transform.position = e.transform.position;
        int stolen = 0;
        // Steal events are counted only while the button is pressed.
        SkillStoleFromEnemy.StoleFromEnemyEvent count = () => stolen++;
        SkillStoleFromEnemy.OnStoleFromEnemy += count;
        Until(() => Gui.skillImage.fillAmount >= 1f, 3);
        Gui.bracerButton.onClick.Invoke();
        SkillStoleFromEnemy.OnStoleFromEnemy -= count;
        // At the press the button is disabled, and no damage has landed yet.
        Assert.True(!Gui.bracerButton.interactable && e.health == 100);
        Assert.Equal(skill != typeof(SkillStoleLife), Archer.bracerParticles.activeSelf);
        if (skill == typeof(SkillStoleLife)) { Assert.Equal(1, stolen); return; } // told to the enemies, over at once
        // Under the goblin bracer, a tower's 20 becomes 30, which is 50% more.
        if (type == ET.BRACER_GOBLIN) { e.GetDamageNormal(new Damage { damage = 20 }); Assert.Equal(100 - 30, e.health); } // a tower's shot
        else Until(() => e.health < 100, 5);
        // Waits up to 11 s for the skill to end.
        Until(() => !Archer.bracerParticles.activeSelf && !Archer.bracerScript.skillActived, 11);
        // After the skill ends, the same tower shot costs only 20 again.
        if (type == ET.BRACER_GOBLIN) { e.GetDamageNormal(new Damage { damage = 20 }); Assert.Equal(100 - 30 - 20, e.health); }
        if (skill == typeof(SkillWave)) Assert.Equal(100 - 30, e.health); // its four strips hit an enemy once
        // All three meteors must land, 3 × 30 = 90.
        if (type == ET.BRACER_MITHRIL) Until(() => e.health == 100 - 3 * 30, 3); // the meteors, launched at one point, all fly
    }

    [Fact]
    public void AMeteorRainCutShortByItsBracerTurnedOffLeavesEveryMeteorForTheNext()
    {
        Managers();
        Bracer b = ElementsStore.instance.GetElement(ET.BRACER_MITHRIL).GetComponent<Bracer>();
        UserManager.instance.SetSelectedBracer(UserManager.instance.bracers.IndexOf(b));
        b.reloadTimeSkill = 1;
        SkillRain r = b.GetComponent<SkillRain>();
        r.numElements = 3; r.timeBetweenElements = 0.2f; r.maxRandomRadius = 0; r.damagePerElement = new Damage { damage = 10 };
        Prefab(Squire).healthLevel[0] = 100;
        Prefab(Squire).speedMoving = 20;
        Prefab(Squire).sensibleToDamage = DT.FIRE;
        LevelSettings level = Level(Squire);
        for (int i = 0; i < 4; i++) Exit(i, ES.STOP);
        Battle();
        EnemyController e = Enemy();
        Until(() => e.currentState == ES.STOP, 5);
        foreach (WayPointLogic p in level.stageInfo.GetComponentsInChildren<WayPointLogic>()) p.transform.position = e.transform.position;
        Until(() => Gui.skillImage.fillAmount >= 1f, 3);
        Gui.bracerButton.onClick.Invoke(); // the first meteor falls
        // Turns the bracer off and on right after the first meteor falls, cutting the rain short.
        Archer.bracerScript.gameObject.SetActive(false);
        Archer.bracerScript.gameObject.SetActive(true);
        Host.Run(1f);
        // Health is recorded once the first rain is over, as the baseline for the second.
        int health = e.health;
        Until(() => Gui.skillImage.fillAmount >= 1f, 3);
        Gui.bracerButton.onClick.Invoke();
        // The second rain must drop all three meteors, 30 in all, so none were lost when the first
        // was cut short.
        Until(() => e.health == health - 3 * 10, 3);
    }

    // 7. Pause, resume, abandon
    [Fact]
    public void PauseStopsTimeResumeRestartsMenuLeaves()
    {
        Level(Knight);
        Battle();
        Transform enemy = Enemy().transform;
        Gui.pauseButton.onClick.Invoke();
        // Pausing sets the time scale to 0, shows the pause panel and puts the archer in WAIT.
        Assert.True(Time.timeScale == 0 && Gui.pause.activeSelf && Archer.currentState == CS.WAIT);
        Vector3 at = enemy.position;
        Host.Run(1f);
        // The enemy does not move during a paused second.
        Assert.Equal(at, enemy.position);
        Gui.pause.transform.Find("ResumeButton").GetComponent<Button>().onClick.Invoke();
        // Resume restores the time scale and gives the archer back control.
        Assert.True(Time.timeScale == 1 && Archer.currentState == CS.READY);
        Host.Run(1f);
        Assert.True(!Gui.pause.activeSelf && at != enemy.position);
        Gui.pauseButton.onClick.Invoke();
        Gui.menuButton.onClick.Invoke();
        // Leaving for the menu from the pause restores the time scale before the scene changes.
        Assert.Equal(1f, Time.timeScale);
        Until(() => Scene() == "1_MainMenu", 10);
    }

    [Fact]
    public void AbandonFromThePauseLeavesForTheMenuUnpaused()
    {
        Level(Knight);
        Battle();
        Gui.pauseButton.onClick.Invoke();
        Gui.pause.transform.Find("AbandonButton").GetComponent<Button>().onClick.Invoke();
        Until(() => Scene() == "1_MainMenu", 10);
        // Abandoning leaves no pause behind: the time scale is 1 and GameManager is not paused.
        Assert.True(Time.timeScale == 1 && !GameManager.instance.isPaused);
    }

    // 8. Death, continue and game over
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DeathOffersAContinueThenGameOverWithMenuOrReplay(bool replay)
    {
        Level(Knight);
        // Speed 20 brings the knight to the end quickly, so the archer dies and the continue offer
        // appears.
        Prefab(Knight).speedMoving = 20;
        Battle();
        Until(() => Gui.videoPanel.activeSelf, 5);
        Host.Run(1.5f);
        // After 1.5 s, the countdown is between 30% and 70% full, and game over is not shown yet.
        Assert.True(Gui.countdownImage.fillAmount > 0.3f && Gui.countdownImage.fillAmount < 0.7f && !Gui.gameOver.activeSelf);
        Until(() => Gui.gameOver.activeSelf && !Gui.videoPanel.activeSelf, 2);
        // The energy shown matches the level's cost of 4 set by Managers.
        Assert.Equal("4", Gui.gameOverEnergyText.text);
        int energy = UserManager.instance.GetEnergy();
        (replay ? Gui.gameOverReplayButton : Gui.gameOverMenuButton).onClick.Invoke();
        // Replay charges the 4 energy again, while the menu button charges nothing.
        Assert.Equal(replay ? energy - 4 : energy, UserManager.instance.GetEnergy());
        Until(() => Scene() == (replay ? "2_Level" : "1_MainMenu"), 10);
    }

    // 9. Victory
    [Fact]
    public void LastWaveWonShowsVictoryAndRewardsCompleteTheLevel()
    {
        Managers();
        LevelManager.LevelInfo[] levels = LevelManager.instance.levels.ToArray();
        // Level 2 starts uncompleted, so winning it must complete it and unlock the chest and
        // level after it.
        LevelManager.instance.levelSelected = 2;
        levels[2].levelInfoData.levelState = LevelManager.LEVEL_STATE.UNCOMPLETED;
        int stars = UserManager.instance.currentStars;
        LevelSettings level = Level(Knight);
        // The stars are hidden first, so only the ones the victory turns on are counted.
        foreach (Image star in new[] { Gui.easyStar, Gui.mediumStar, Gui.hardStar }) star.gameObject.SetActive(false);
        Battle();
        Kill(Enemy());
        Until(() => Gui.victory.activeSelf, 4);
        Assert.Equal(CS.WIN, Archer.currentState);
        Until(() => Shown(Gui.easyStar), 3);
        // Winning on EASY shows only the easy star.
        Assert.False(Shown(Gui.mediumStar) || Shown(Gui.hardStar));
        Gui.victoryRewardsButton.onClick.Invoke();
        Assert.True(!Gui.victory.activeSelf && Gui.backgroundChest.activeSelf);
        // Level 2 is now EASY, and level 3 is uncompleted.
        Assert.Equal((LevelManager.LEVEL_STATE.EASY, LevelManager.LEVEL_STATE.UNCOMPLETED), (levels[2].levelInfoData.levelState, levels[3].levelInfoData.levelState));
        Assert.Equal(stars + 1, UserManager.instance.currentStars);
        Assert.Equal(LevelManager.CHEST_STATE.UNLOCKED, LevelManager.instance.chests[2].state);
        Assert.True(Shown(GUIManagerMenu.instance.chestPanelScript)); // the level chest
        // The saved game data must hold the updated level state.
        Assert.Contains("\"levelState\": 2", PlayerPrefsX.GetString("GameData"));
    }

    // 10. The first tutorial battle, and the barricade and bracer mini-tutorials
    [Fact]
    public void TutorialStepsFollowBuildStartShootToTheRewardChest()
    {
        Host.SetScreen(1920, 1080);
        // Managers is not called, so the tutorial flags stay unset and the first tutorial runs.
        Scenes.BuildPersistentManagers();
        TutorialManager tutorial = TutorialManager.instance;
        // The blockers used are the ones for the current device type.
        TutorialManager.Blockers blockers = tutorial.blockers[(int)GameManager.instance.deviceType];
        Prefab(Knight).speedMoving = Prefab(Squire).speedMoving = 10;
        // Slower enemies and a knight with health 15 give the tutorial steps time to run.
        Prefab(Knight).healthLevel[0] = 15;
        LevelSettings level = Level();
        Is(TS.STEP0);
        Reach(TS.STEP1, 5);
        Host.Step();
        Assert.True(blockers.startGameBlocker.activeSelf && tutorial.hand.activeSelf);
        // Touching the first build spot moves the tutorial on to STEP2, and building a tower moves
        // it on to STEP3.
        Touch(level.baseElements.transform.GetChild(0).position);
        Is(TS.STEP2);
        Build(Gui.buildTowerDown);
        Is(TS.STEP3);
        // The start blocker is lifted once the tower is built.
        Assert.False(blockers.startGameBlocker.activeSelf);
        Gui.startBattleButton.onClick.Invoke();
        Is(TS.STEP4);
        Host.Step();
        Is(TS.STEP5);
        Host.Run(2f);   // the hand is due 3 s into STEP5
        Kill(Enemy(0)); // its kill moves on to STEP6, the next frame's input to STEP7
        Reach(TS.STEP7, 2);
        // Within 2 s of STEP7, the hand is not shown again.
        Assert.False(Host.RunUntil(() => tutorial.hand.activeSelf, 2f));   // STEP7 shows it after its own 3 s
        EnemyController frozen = Enemy(1);
        Until(() => frozen.currentState == ES.STOP, 15);
        // The second enemy stops between z = 20 and 22, while the third is not launched yet.
        Assert.InRange(frozen.transform.position.z, 20f, 22f);
        Assert.False(Shown(Enemy(2)));
        Shoot();
        Reach(TS.STEP8, 1);
        // After a shot, the quiver is no longer blocked, so a slot can be picked.
        Assert.False(blockers.quiverBlocker.activeSelf);
        Gui.items[1].onClick.Invoke();
        Is(TS.STEP9);
        Host.Run(1f);
        Shoot();
        Reach(TS.STEP10, 2);
        Kill(Enemy(2));
        Reach(TS.STEP11, 10);
        // Touching the built tower opens its upgrade panel for STEP12.
        Touch(Object.FindObjectOfType<Towers>().transform.position);
        Is(TS.STEP12);
        Gui.upgradeTower.GetComponent<UpgradeTowerPanel>().upgradeButton.onClick.Invoke();
        Is(TS.STEP13);
        // Waves 1 and 2 are each started and cleared, and every start must put the tutorial in
        // STEP14.
        for (int wave = 1; wave < 3; wave++)
        {
            Until(() => Shown(Gui.startBattleButton), 10);
            Gui.startBattleButton.onClick.Invoke();
            Is(TS.STEP14);
            foreach (StageInfo.EnemyInfo e in level.stageInfo.waves[wave].enemyList) Kill(e.enemyScript);
        }
        Reach(TS.STEP15, 10);
        Gui.victoryRewardsButton.onClick.Invoke();
        Is(TS.STEP16);
        // The tutorial's reward chest holds 100 gold and these three items with their amounts.
        Assert.Equal(100, GachaManager.instance.goldReward);
        Assert.Equal(new[] { "ARROW_FIRE3", "BOW_HUNTER1", "BRACER_GOBLIN1" },
            GachaManager.instance.currentRewards.Select(r => r.element.GetComponent<ItemInfo>().previewElementType.ToString() + r.amount));
    }

    [Fact]
    public void BarricadeAndBracerTutorialsRunTheFirstTime()
    {
        Managers();
        // Clearing both flags makes the barricade and bracer tutorials run in this battle.
        GameManager.instance.tutorialBarricadeDone = GameManager.instance.tutorialBracerDone = false;
        UserManager.instance.SetSelectedBracer(2);
        ElementsStore.instance.GetElement(ET.BRACER_ELVEN).GetComponent<Bracer>().reloadTimeSkill = 1;
        LevelSettings level = Level(Scenes.Wave(30, 1, Knight));
        TutorialManager tutorial = TutorialManager.instance;
        Is(TS.BARRICADE_STEP0);
        Reach(TS.BARRICADE_STEP1, 5);
        Host.Step();
        Assert.True(tutorial.hand.activeSelf);
        // The third build spot is touched, which takes the barricade tutorial to its build step.
        Touch(level.baseElements.transform.GetChild(2).position);
        Is(TS.BARRICADE_STEP2);
        Build(Gui.buildStrategicDown);
        // Building the barricade completes its tutorial, saves the flag and hides the hand.
        Assert.True(tutorial.currentStep == TS.COMPLETED && GameManager.instance.tutorialBarricadeDone && !tutorial.hand.activeSelf);
        Battle();
        // The bracer tutorial starts as soon as the battle does.
        Is(TS.BRACER_STEP0);
        Host.Step();
        Assert.True(tutorial.hand.activeSelf);
        Gui.bracerButton.onClick.Invoke();
        // Pressing the bracer button completes the bracer tutorial and saves its flag.
        Assert.True(tutorial.currentStep == TS.COMPLETED && GameManager.instance.tutorialBracerDone && !tutorial.hand.activeSelf);
    }
}
