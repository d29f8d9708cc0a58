// The scenes of the game, built in code (Unity's scene files are not in the repository): the persistent managers
// and menu made at start, the title scene, the menu scene and the level scene, with small but complete data and
// blank placeholders for art. Used by the example (Program.cs) and by the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scenes
{
    // ---------------------------------------------------------------- building blocks

    static GameObject prefabs;

    /// <summary>An inactive holder kept across loads: prefabs are its children, so they never run; clones do.</summary>
    public static Transform Prefabs
    {
        get
        {
            if (prefabs == null) { prefabs = new GameObject("Prefabs"); prefabs.SetActive(false); Object.DontDestroyOnLoad(prefabs); }
            return prefabs.transform;
        }
    }

    /// <summary>A (UI-ready) object under parent, inactive when asked (build it, then SetActive(true) to wake it).</summary>
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        if (!active) g.SetActive(false);
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    /// <summary>Adds the components in order and fills every inspector reference still empty (see Fill).</summary>
    public static T Add<T>(GameObject g, int count = 6) where T : Component { return (T)Add(g, typeof(T), count); }
    public static Component Add(GameObject g, Type t, int count = 6) { return Fill(g.GetComponent(t) ?? g.AddComponent(t), null, count); }

    public static T Make<T>(string name, Transform parent, bool active = true, int count = 6) where T : Component { return Add<T>(Obj(name, parent, active), count); }

    public static Text Label(string name, Transform parent, string text = "") { Text t = Make<Text>(name, parent); t.text = text; return t; }

    /// <summary>A button with the children the panels look up by name (labels, level frame, card progress, lock, marks).</summary>
    public static Button Btn(string name, Transform parent)
    {
        GameObject g = Obj(name, parent);
        g.AddComponent<Image>();
        foreach (string n in new[] { "Text", "Amount", "Prize", "Reward", "Level" }) Label(n, g.transform);
        Label("Text", Obj("LevelFrame", g.transform).transform);
        Transform progress = Obj("Progress", g.transform).transform;
        Make<Image>("Fill", progress); Make<Image>("UpdateIcon", progress);
        Label("GachaInfo", progress).gameObject.AddComponent<LocalizedAsset>();
        foreach (string n in new[] { "Weak", "Locked", "NormalPos", "DownPos" }) Make<Image>(n, g.transform);
        return g.AddComponent<Button>();
    }

    public static Sprite Art(string name) { return new Sprite { name = name }; }

    public static AnimationClip Clip(string name, float length = 0.5f) { return new AnimationClip { name = name, length = length }; }

    /// <summary>Adds to anim every AnimationClip the component names in its fields (clips are played by their names).</summary>
    public static Animation Clips(Animation anim, Component owner)
    {
        foreach (FieldInfo f in Fields(owner.GetType()))
        {
            if (f.FieldType == typeof(AnimationClip) && f.GetValue(owner) is AnimationClip c) anim.AddClip(c, c.name);
            if (f.FieldType == typeof(AnimationClip[]) && f.GetValue(owner) is AnimationClip[] cs) foreach (AnimationClip a in cs) anim.AddClip(a, a.name);
        }
        return anim;
    }

    public static Animation Anim(GameObject g, params string[] clips)
    {
        Animation a = g.GetComponent<Animation>() ?? g.AddComponent<Animation>();
        foreach (string c in clips) a.AddClip(Clip(c), c);
        return a;
    }

    static IEnumerable<FieldInfo> Fields(Type t)
    {
        for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly) yield return f;
    }

    /// <summary>
    /// What Unity's inspector and serializer would give a script: every serializable field of a [Serializable] class
    /// made, strings "" and lists empty; and, as a scene author would, every reference to art or UI left empty
    /// (Sprite, AudioClip, AnimationClip, Material, GameObject, engine components, Localized* texts, arrays of them,
    /// six of each) set to a blank placeholder under the owner. References to the game's own scripts are left to
    /// the builders, as are fields hidden from the inspector.
    /// </summary>
    public static T Fill<T>(T owner, Transform under = null, int count = 6, int depth = 0)
    {
        if (owner == null || depth > 4) return owner;
        under = under ?? (owner as Component)?.transform;
        foreach (FieldInfo f in Fields(owner.GetType()))
        {
            if (!(owner is Component) && f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
            object v = f.GetValue(owner);
            bool hidden = f.IsDefined(typeof(HideInInspector));
            Type ft = f.FieldType;
            if (ft == typeof(string)) { if (v == null) f.SetValue(owner, ""); continue; }
            if (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                IList list = (IList)v;
                if (list == null || list.Count == 0)
                {
                    object[] items = hidden || !Placeable(et) ? new object[0] : Enumerable.Range(0, count).Select(i => Placeholder(et, f.Name + i, under)).ToArray();
                    if (ft.IsArray) { Array a = Array.CreateInstance(et, items.Length); items.CopyTo(a, 0); list = a; }
                    else { list = (IList)Activator.CreateInstance(ft); foreach (object o in items) list.Add(o); }
                    f.SetValue(owner, list);
                }
                else if (!et.IsValueType && !typeof(Object).IsAssignableFrom(et)) foreach (object o in list) Fill(o, under, count, depth + 1);
                continue;
            }
            if (Serializable(ft)) { if (v == null) f.SetValue(owner, v = Activator.CreateInstance(ft)); Fill(v, under, count, depth + 1); continue; }
            if (hidden || !(v == null || v is Object o2 && o2 == null) || !Placeable(ft)) continue;
            f.SetValue(owner, Placeholder(ft, f.Name, under));
        }
        return owner;
    }

    static bool Serializable(Type t) { return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute)) && t.GetConstructor(Type.EmptyTypes) != null && t != typeof(string); }

    static bool Placeable(Type t)
    {
        if (t == typeof(Sprite) || t == typeof(AudioClip) || t == typeof(AnimationClip) || t == typeof(Material) || t == typeof(GameObject)) return true;
        return typeof(Component).IsAssignableFrom(t) && (t.Assembly != typeof(GameManager).Assembly || t.Name.StartsWith("Localized"));
    }

    static object Placeholder(Type t, string name, Transform under)
    {
        if (t == typeof(Sprite)) return Art(name);
        if (t == typeof(AudioClip)) return new AudioClip { name = name, length = 0.5f };
        if (t == typeof(AnimationClip)) return Clip(name);
        if (t == typeof(Material)) return new Material { name = name };
        if (t == typeof(GameObject)) { GameObject g = Obj(name, under); g.AddComponent<Image>(); return g; }
        if (t == typeof(Button)) return Btn(name, under);
        if (t == typeof(Transform) || t == typeof(RectTransform)) return Obj(name, under).transform;
        if (t == typeof(Collider)) t = typeof(BoxCollider);
        GameObject o = Obj(name, under);
        if (t.Name.StartsWith("Localized")) o.AddComponent<Text>();
        if (t == typeof(LocalizedTextMesh)) o.AddComponent<TextMesh>();
        return o.AddComponent(t);
    }

    // ---------------------------------------------------------------- the element prefabs (ElementsStore)

    public static readonly ELEMENT_TYPE[] ArrowTypes = { ELEMENT_TYPE.ARROW_DEFAULT, ELEMENT_TYPE.ARROW_FIRE, ELEMENT_TYPE.ARROW_ELECTRIC, ELEMENT_TYPE.ARROW_ICE_RADIOUS, ELEMENT_TYPE.ARROW_POISON_MULTIPLE };
    public static readonly ELEMENT_TYPE[] BowTypes = { ELEMENT_TYPE.BOW_BONE, ELEMENT_TYPE.BOW_HUNTER, ELEMENT_TYPE.BOW_DARK_IRON };
    public static readonly ELEMENT_TYPE[] BracerTypes = { ELEMENT_TYPE.BRACER_SOFT_LEATHER, ELEMENT_TYPE.BRACER_GOBLIN, ELEMENT_TYPE.BRACER_ELVEN, ELEMENT_TYPE.BRACER_MITHRIL };
    /// <summary>The skill of each of BracerTypes (the soft leather bracer has none; Bracer.UpdatePower names the others).</summary>
    public static readonly Type[] BracerSkills = { null, typeof(SkillImproveTowerDamage), typeof(SkillImproveArrowDamage), typeof(SkillRainMeteors) };
    public static readonly ELEMENT_TYPE[] TowerTypes = { ELEMENT_TYPE.TOWER_ELECTRIC1, ELEMENT_TYPE.TOWER_EXPLOSIVE1, ELEMENT_TYPE.TOWER_FIRE1, ELEMENT_TYPE.TOWER_ICE1, ELEMENT_TYPE.TOWER_POISON1, ELEMENT_TYPE.TOWER_STUN1 };
    public static readonly ELEMENT_TYPE[] StrategicTypes = { ELEMENT_TYPE.STRATEGIC_BARRICADE, ELEMENT_TYPE.STRATEGIC_EXPLOSIVE, ELEMENT_TYPE.STRATEGIC_MUSHROOM };
    public static readonly ELEMENT_TYPE[] EnemyTypes = Enum.GetValues(typeof(ELEMENT_TYPE)).Cast<ELEMENT_TYPE>().Where(t => t.ToString().StartsWith("ENEMY_")).ToArray();

    static string Camel(string s) { return string.Concat(s.Split('_').Select(w => w.Substring(0, 1) + w.Substring(1).ToLower())); }
    static Damage.DAMAGE_TYPE DamageOf(ELEMENT_TYPE t)
    {
        foreach (Damage.DAMAGE_TYPE d in Enum.GetValues(typeof(Damage.DAMAGE_TYPE))) if (t.ToString().Contains(d.ToString())) return d;
        return Damage.DAMAGE_TYPE.NORMAL;
    }

    /// <summary>The parts every element prefab has: an inactive-holder child with its card (ItemInfo, GachaItem).</summary>
    static GameObject Element(ELEMENT_TYPE type, Type upgrade, int cards, params Type[] scripts)
    {
        GameObject g = Obj(type.ToString(), Prefabs);
        foreach (Type s in scripts) Add(g, s);
        ItemInfo info = Add<ItemInfo>(g);
        info.previewElementType = type; info.objectName = type + "_NAME"; info.description = type + "_DESCRIPTION";
        info.objectPassive = type + "_PASSIVE"; info.objectAbility = type + "_ABILITY";
        if (upgrade != null && cards >= 0)
        {
            GachaItem card = (GachaItem)Add(g, upgrade);
            card.level = GachaManager.LEVELS.LVL1;
            card.amountInfo = new GachaManager.CardAmountInfo { amount = cards, amountNeeded = 2 };
        }
        return g;
    }

    /// <summary>An arrow of that type (ArrowRadius for _RADIOUS, ArrowMultiple with its secondary for _MULTIPLE).</summary>
    public static Arrow ArrowPrefab(ELEMENT_TYPE type, int cards)
    {
        string n = type.ToString();
        Type script = n.EndsWith("RADIOUS") ? typeof(ArrowRadius) : n.EndsWith("MULTIPLE") ? typeof(ArrowMultiple) : typeof(Arrow);
        Arrow a = ArrowBody(Element(type, typeof(ArrowUpgrade), cards, script), script);
        a.arrowType = script == typeof(ArrowRadius) ? Arrow.ARROW_TYPES.RADIUS : script == typeof(ArrowMultiple) ? Arrow.ARROW_TYPES.MULTIPLE : Arrow.ARROW_TYPES.ELEMENTAL;
        if (a is ArrowMultiple m)
        {
            m.arrow = (ArrowMultipleSecondary)ArrowBody(Obj(n + "_SECONDARY", Prefabs), typeof(ArrowMultipleSecondary));
            m.arrow.type = type; m.arrow.damage.damageType = a.damage.damageType;
        }
        return a;
    }

    static Arrow ArrowBody(GameObject g, Type script)
    {
        g.tag = "Arrow";
        g.layer = ArrowLayer;
        Add<CapsuleCollider>(g).isTrigger = true;
        Make<TrailRenderer>("TrailRenderer", g.transform);
        Obj("ImpactPos", g.transform);
        Make<MeshRenderer>("Model", g.transform).material = new Material();
        Arrow a = (Arrow)(g.GetComponent(script) ?? g.AddComponent(script));
        a.body = Add<Rigidbody>(g);
        a.body.isKinematic = true; a.body.useGravity = false;
        Fill(a);
        a.type = g.GetComponent<ItemInfo>()?.previewElementType ?? ELEMENT_TYPE.ARROW_DEFAULT;
        a.damage.damageType = DamageOf(a.type);
        a.damage.originDamage = Damage.ORIGIN_DAMAGE.ARROW;
        return a;
    }

    public static Bow BowPrefab(ELEMENT_TYPE type, int cards)
    {
        GameObject g = Element(type, typeof(BowUpgrade), cards);
        Bow b = Add<Bow>(g);
        b.type = type;
        Clips(g.AddComponent<Animation>(), b);
        return b;
    }

    public static Bracer BracerPrefab(ELEMENT_TYPE type, int cards, Type skill)
    {
        GameObject g = Element(type, typeof(BracerUpgrade), cards);
        Bracer b = Add<Bracer>(g);
        b.type = type; b.reloadTimeSkill = 20f; b.power = 10;
        if (skill == null) return b;
        Skill s = (Skill)Add(g, skill);
        s.bracer = b;
        if (s is SkillRainMeteors rain) // its meteors wait at the pool until launched and fly straight, through one another
        {
            rain.meteorPrefab = Bullet("Meteor", typeof(MeteorHitBehavior));
            rain.meteorPrefab.layer = MeteorLayer;
            Add<Rigidbody>(rain.meteorPrefab).useGravity = false;
        }
        if (s is SkillWave wave)
        {
            wave.poisonWaveEffect = Add<PoisonWave>(Obj("PoisonWave", Prefabs)).gameObject;
            for (int i = 0; i < 4; i++)
            {
                GameObject mini = Obj("MiniWave" + i, wave.poisonWaveEffect.transform);
                mini.AddComponent<ParticleSystem>(); Add<SphereCollider>(mini).isTrigger = true; Add<Rigidbody>(mini).isKinematic = true;
                Add<PoisonMiniWave>(mini);
            }
        }
        return b;
    }

    /// <summary>
    /// Layers of the project's that the scripts do not name: the meteors' (it does not collide with itself), and the
    /// archer's and his arrows' (which do not collide with each other).
    /// </summary>
    public const int MeteorLayer = 16, ArcherLayer = 17, ArrowLayer = 18;

    static GameObject Detector(GameObject g, string layer)
    {
        GameObject d = Obj("Detector", g.transform);
        d.layer = LayerMask.NameToLayer(layer);
        Add<BoxCollider>(d);
        return d;
    }

    static Animation Model(GameObject g, params string[] clips)
    {
        return Anim(Obj("Model", g.transform), clips);
    }

    static GameObject Bullet(string name, Type mover)
    {
        GameObject b = Obj(name, Prefabs);
        Make<ParticleSystem>("Particles", b.transform);
        Add<ParticleSystemManager>(b); Add<SphereCollider>(b).isTrigger = true;
        Add(b, mover); Add<BulletColliderManager>(b);
        return b;
    }

    /// <summary>A tower of the kind of type (TOWER_x1..4, each level leading to the next up to level).</summary>
    public static Towers TowerPrefab(ELEMENT_TYPE type, int cards, int levels = 2)
    {
        string kind = type.ToString().TrimEnd('1', '2', '3', '4');
        GameObject g = Element(type, typeof(TowerUpgrade), cards, typeof(SphereCollider));
        g.tag = "Tower";
        g.GetComponent<SphereCollider>().isTrigger = true;
        Detector(g, "TowerDetector");
        Towers t = Add<Towers>(g);
        t.type = type; t.prize = 20 + 10 * (int)(type - Enum.Parse<ELEMENT_TYPE>(kind + "1"));
        Animation model = Model(g, "Attack_Tower_Fire", "Right_Tower_Fire", "Left_Tower_Fire", "Ataque_Canon_Bomber", "TowerStunAttack");
        TowerAttack attack;
        switch (kind)
        {
            case "TOWER_ELECTRIC":
                TowerAnimationElectric ray = Add<TowerAnimationElectric>(g);
                TowerAttackElectric electric = Add<TowerAttackElectric>(g);
                electric.towerAnimationElectric = ray;
                attack = electric;
                break;
            case "TOWER_EXPLOSIVE":
                TowerAttackBullet bomber = Add<TowerAttackBullet>(g);
                bomber.bulletPrefab = Bullet("Bomb", typeof(ParabolicMove));
                attack = bomber;
                break;
            case "TOWER_FIRE":
                model.gameObject.AddComponent<AnimationEventController>();
                model["Attack_Tower_Fire"].clip.length = 1f; // the ball, thrown at 0.22 s, lands before the catapult reloads it
                Add<TowerAnimationFire>(g);
                TowerAttackFire fire = Add<TowerAttackFire>(g);
                fire.fireBall = Bullet("FireBall", typeof(ParabolicMove));
                fire.fireBall.GetComponent<ParabolicMove>().duration = 0.4f; // lands on a walking enemy
                attack = fire;
                break;
            case "TOWER_POISON":
                Anim(model.gameObject, "Idle_Tower_Poison", "Attack_Tower_Poison");
                model.gameObject.AddComponent<AnimationEventController>();
                Add<TowerAnimationPoison>(g);
                TowerAttackPoison poison = Add<TowerAttackPoison>(g);
                poison.bulletPrefab = Bullet("PoisonBall", typeof(LinearMove));
                poison.bulletPrefab.GetComponent<LinearMove>().speed = 20; // crosses the tower's range before the enemy walks out of its way
                attack = poison;
                break;
            case "TOWER_STUN":
                TowerAttackStun stun = Add<TowerAttackStun>(g);
                GameObject wave = Obj("WaveStun", g.transform);
                Add<ParticleSystem>(wave); Add<SphereCollider>(wave).isTrigger = true; Add<Rigidbody>(wave).isKinematic = true;
                stun.waveStun = Add<WaveStun>(wave);
                stun.animationModel = model;
                stun.distanceWave = 10; stun.speedWave = 10;
                attack = stun;
                break;
            default:
                attack = Add<TowerAttackIce>(g);
                break;
        }
        attack.damage.damageType = DamageOf(type);
        attack.damage.damage = 10;
        if (levels > 1) t.levelUpObject = TowerPrefab(type + 1, cards, levels - 1);
        return t;
    }

    public static StrategicObject StrategicPrefab(ELEMENT_TYPE type, int cards)
    {
        GameObject g = Element(type, typeof(StrategicUpgrade), cards, typeof(SphereCollider));
        g.tag = "Strategic";
        Detector(g, "StrategicDetector");
        StrategicObject s = Add<StrategicObject>(g);
        s.type = type; s.prize = 15;
        if (type == ELEMENT_TYPE.STRATEGIC_BARRICADE)
        {
            Make<ParticleSystem>("Polvo", g.transform);
            Make<EjectParts>("TrozosBarricada", g.transform);
            Transform models = Obj("Model", g.transform).transform;
            for (int i = 0; i < 3; i++) Make<MeshRenderer>("Damage" + i, models);
            Add<BarricadeLogic>(g).resistance = 30;
        }
        else if (type == ELEMENT_TYPE.STRATEGIC_EXPLOSIVE)
        {
            ExplosiveBarrelLogic barrel = Add<ExplosiveBarrelLogic>(g);
            barrel.parts = Make<EjectParts>("Parts", g.transform);
            barrel.damage.damage = 50; barrel.damage.damageType = Damage.DAMAGE_TYPE.EXPLOSIVE;
            GameObject listener = Obj("Listener", g.transform);
            Add<BoxCollider>(listener).isTrigger = true;
            Add<ExplosiveListener>(listener).explosiveBarrel = barrel;
        }
        else
        {
            MushroomLogic mushroom = Add<MushroomLogic>(g);
            mushroom.animationMushroom = Model(g, "Fade_Seta", "Iddle_Seta", "Attack_Seta");
            mushroom.damage.damage = 10; mushroom.damage.damageType = Damage.DAMAGE_TYPE.POISON;
        }
        g.GetComponent<SphereCollider>().isTrigger = true;
        return s;
    }

    static VisorEject Visor(GameObject head)
    {
        GameObject visor = Obj("Visor", head.transform);
        Add<Rigidbody>(visor).useGravity = false;
        return Add<VisorEject>(visor);
    }

    /// <summary>What a thrower throws: ThrowableObject (tag "ThrowableObject", touched to knock it away) with its indicator and model.</summary>
    static GameObject Throwable(Transform enemy)
    {
        GameObject t = Obj("Throwable", enemy);
        t.tag = "ThrowableObject";
        Add<SphereCollider>(t).isTrigger = true; Add<Rigidbody>(t).isKinematic = true;
        ThrowableObject o = t.AddComponent<ThrowableObject>();
        o.indicator = Make<MeshFilter>("Indicator", t.transform).gameObject;
        Add<IndicatorAnimation>(o.indicator);
        o.model = Make<MoveThrowable>("Model", t.transform).gameObject;
        o.speedMove = 10;
        Fill(o);
        return t;
    }

    /// <summary>An enemy of that type with its controller (EscuderoController for ENEMY_ESCUDERO...; ENEMY_ASESINO has none: MedievalController).</summary>
    public static EnemyController EnemyPrefab(ELEMENT_TYPE type)
    {
        string n = type.ToString().Substring(6);
        Type script = typeof(EnemyController).Assembly.GetType(Camel(n) + "Controller") ?? typeof(EnemyController).Assembly.GetType(Camel(n.Split('_')[0]) + "Controller") ?? typeof(MedievalController);
        GameObject g = Element(type, null, 0, typeof(Rigidbody), typeof(CapsuleCollider));
        g.GetComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        g.tag = "Enemy"; g.layer = LayerMask.NameToLayer("HitNormal");
        g.transform.position = new Vector3(0, 0, 500);
        g.transform.rotation = Quaternion.Euler(0, 180, 0);   // facing down the path, towards the archer
        Rigidbody body = g.GetComponent<Rigidbody>(); body.isKinematic = true; body.useGravity = false;
        Anim(Obj("Model", g.transform));
        GameObject head = Obj("Head", g.transform);
        head.layer = LayerMask.NameToLayer("HitCritical");
        Add<SphereCollider>(head).center = new Vector3(0, 1.8f, 0);
        GameObject bar = Obj("HealthBar", g.transform);
        Make<Image>("Front", bar.transform);
        EnemyAnimationController animation = Add<EnemyAnimationController>(g);
        Clips(g.GetComponentInChildren<Animation>(true), animation);
        EnemyController e = (EnemyController)Add(g, script);
        e.type = type; e.headShot = head; e.healthBar = Add<HealthBar>(bar);
        e.healthLevel = Enumerable.Range(1, 20).Select(i => 30 * i).ToArray();
        e.speedMoving = 2f;
        if (e is MedievalController knight)
        {
            GameObject shield = Obj("Shield", g.transform);
            Make<MeshRenderer>("Part", shield.transform);
            knight.shieldEjectScript = Add<EjectParts>(shield);
            knight.shieldCollider.gameObject.layer = LayerMask.NameToLayer("HitShield");
            knight.shieldCollider.transform.localPosition = new Vector3(0, 1, -0.6f);
            knight.visorScript = Visor(head);
            knight.shieldHealth = knight.visorHealth = 10;
        }
        if (e is GladiadorPesadoController heavy) { heavy.visorScript = Visor(head); heavy.visorHealth = 10; }
        if (e is HerejeController heretic) heretic.explosionDamageLevel = Enumerable.Range(1, 20).Select(i => 10 * i).ToArray();
        if (e is GaloController galo) { galo.throwable = Throwable(g.transform); galo.staticThrowable = Obj("StaticThrowable", g.transform); }
        if (e is GladiadorMedianoController gladiator) { gladiator.throwable = Throwable(g.transform); gladiator.staticThrowable = Obj("StaticThrowable", g.transform); }
        return e;
    }

    // ---------------------------------------------------------------- persistent managers and the menu canvas

    /// <summary>A root object built inactive (so nothing wakes before its references are set); Wake activates it.</summary>
    static T Root<T>(string name) where T : Component { return Obj(name, null, false).AddComponent<T>(); }
    static T Wake<T>(T c) where T : Component { Fill(c); c.gameObject.SetActive(true); return c; }

    static StoreElement[] Store<T>(IEnumerable<T> prefabs, int unlocked) where T : Component
    {
        return prefabs.Select((p, i) => new StoreElement { element = p.gameObject, state = i < unlocked ? ELEMENT_STATE.UNLOCKED : ELEMENT_STATE.LOCKED }).ToArray();
    }

    static T[] Table<T>(Func<GachaManager.LEVELS, T> row) { return Enumerable.Range(1, 10).Select(l => row((GachaManager.LEVELS)l)).ToArray(); }

    static GachaManager.RewardTable Rewards(int gold, int gems, int cards)
    {
        return new GachaManager.RewardTable
        {
            amount = new[] { cards, cards / 2, cards / 4 }, goldMin = gold, goldMax = gold * 2, gemsMin = gems, gemsMax = gems * 2,
            slots = new[] { new GachaManager.SlotsRange { min = 1, max = 2 }, new GachaManager.SlotsRange { min = 1, max = 2 }, new GachaManager.SlotsRange { min = 1, max = 1 } },
            extraTowerAmount = 2, extraBowAmount = 1, extraBracerAmount = 1, extraTowerPerc = 0.4f, extraBowPerc = 0.3f, extraBracerPerc = 0.3f
        };
    }

    /// <summary>
    /// Everything made once at start and kept across scenes, in the order their Awakes need: PersistentDataObject,
    /// SoundManager, GameManager, AdsManager, UserManager, ElementsStore (with the element prefabs), GachaManager, the
    /// menu canvas (GUIManagerMenu with every panel and the world map), LevelManager (18 levels on the map),
    /// QuestManager, SkullsChestManager and TutorialManager (with the first tutorial battle). Reach them through their
    /// instance fields.
    /// </summary>
    public static void BuildPersistentManagers()
    {
        Physics.IgnoreLayerCollision(MeteorLayer, MeteorLayer); // the project's physics settings: a rain's meteors, launched together, pass through one another
        Physics.IgnoreLayerCollision(ArrowLayer, ArcherLayer); // and the arrow held on the bow does not touch the archer
        Wake(Root<PersistentDataObject>("PersistentDataObject"));
        GameObject sound = Obj("SoundManager", null, false);
        sound.AddComponent<AudioSource>();
        Wake(Add<SoundManager>(sound));
        Wake(Root<GameManager>("GameManager"));
        Wake(Root<AdsManager>("AdsManager"));

        // Elements: index 0 of arrows, bows and bracers is the default one, without cards; enemies have no cards. The
        // player starts with the default items, the electric, ice and poison arrows, the hunter bow and goblin bracer
        // (index 1, the ones the equipment tutorial picks), the electric tower and the barricade; the tutorial chest
        // brings the fire arrow (store index 1, the one the menu tutorial upgrades). Chests draw from what is not
        // locked, past the default: at least one bow and one bracer must be open, or the draw never ends.
        ElementsStore store = Root<ElementsStore>("ElementsStore");
        Func<int, ELEMENT_STATE> owned = i => i == 1 ? ELEMENT_STATE.LOCKED : ELEMENT_STATE.UNLOCKED;
        store.arrows = ArrowTypes.Select((t, i) => new StoreElement { element = ArrowPrefab(t, i == 0 ? -1 : i == 1 ? 0 : 1).gameObject, state = owned(i) }).ToArray();
        store.bows = Store(BowTypes.Select((t, i) => BowPrefab(t, i == 0 ? -1 : i == 1 ? 1 : 0)), 2);
        store.bracers = Store(BracerTypes.Select((t, i) => BracerPrefab(t, i == 0 ? -1 : i == 1 ? 1 : 0, BracerSkills[i])), 2);
        store.towers = Store(TowerTypes.Select((t, i) => TowerPrefab(t, i == 0 ? 1 : 0)), 1);
        store.strategics = Store(StrategicTypes.Select((t, i) => StrategicPrefab(t, i == 0 ? 1 : 0)), 1);
        store.enemies = Store(EnemyTypes.Select(EnemyPrefab), EnemyTypes.Length);

        // The player: every item in button order, the arrows owned, the first battle's quiver and five player levels.
        UserManager user = Root<UserManager>("UserManager");
        user.towers = store.towers.Select(e => e.element.GetComponent<Towers>()).ToList();
        user.strategics = store.strategics.Select(e => e.element.GetComponent<StrategicObject>()).ToList();
        user.bows = store.bows.Select(e => e.element.GetComponent<Bow>()).ToList();
        user.bracers = store.bracers.Select(e => e.element.GetComponent<Bracer>()).ToList();
        Func<int, int, UserManager.ArrowAmount> arrow = (i, n) => new UserManager.ArrowAmount { arrow = store.arrows[i].element.GetComponent<Arrow>(), amount = n };
        user.arrows = new List<UserManager.ArrowAmount> { arrow(0, 0), arrow(2, 5), arrow(3, 5), arrow(4, 5) };
        user.selectedArrows = new List<UserManager.ArrowAmount> { arrow(0, 0), arrow(2, 5) };
        user.starLevels = new[] { 3, 8, 15, 25, 40 };
        user.playerLevels = Enumerable.Range(0, 5).Select(l => new UserManager.PlayerLevelInfo
        {
            energy = 12 + 2 * l,
            items = new List<UserManager.PlayerLevelItem> { new UserManager.PlayerLevelItem { type = new[] { ELEMENT_TYPE.TOWER_EXPLOSIVE1, ELEMENT_TYPE.STRATEGIC_EXPLOSIVE, ELEMENT_TYPE.BOW_DARK_IRON, ELEMENT_TYPE.BRACER_ELVEN, ELEMENT_TYPE.TOWER_ICE1 }[l], stars = 2 + l } }
        }).ToArray();
        Wake(user);
        Wake(store);

        GachaManager gacha = Root<GachaManager>("GachaManager");
        gacha.commonCardsInfo = Table(l => new GachaManager.CardsInfo { level = l, amountNeeded = 2 * (int)l, goldNeeded = 50 * (int)l });
        gacha.rareCardsInfo = Table(l => new GachaManager.CardsInfo { level = l, amountNeeded = 2 * (int)l, goldNeeded = 100 * (int)l });
        gacha.epicCardsInfo = Table(l => new GachaManager.CardsInfo { level = l, amountNeeded = (int)l, goldNeeded = 200 * (int)l });
        gacha.arrowLevelsInfo = Table(l => new GachaManager.ArrowLevelsInfo { level = l, damage = 10 + 5 * (int)l, amount = 5 * (int)l });
        gacha.areaLevelsInfo = gacha.arrowLevelsInfo; gacha.multipleLevelsInfo = gacha.arrowLevelsInfo;
        gacha.bowLevelsInfo = Table(l => new GachaManager.BowLevelsInfo { level = l, damagePercentage = 5 * (int)l });
        gacha.goblinBracerLevelsInfo = Table(l => new GachaManager.BracerLevelsInfo { level = l, power = 10 * (int)l });
        gacha.elvenBracerLevelsInfo = gacha.darkElvenBracerLevelsInfo = gacha.adamantiumBracerLevelsInfo = gacha.mithrilBracerLevelsInfo =
            gacha.dragonBracerLevelsInfo = gacha.voodooBracerLevelsInfo = gacha.goblinBracerLevelsInfo;
        gacha.fireTowerLevelsInfo = Table(l => new GachaManager.TowerLevelsInfo { level = l, damage = 10 * (int)l });
        gacha.explosiveTowerLevelsInfo = gacha.electricTowerLevelsInfo = gacha.iceTowerLevelsInfo = gacha.poisonTowerLevelsInfo = gacha.stunTowerLevelsInfo = gacha.fireTowerLevelsInfo;
        gacha.barricadeLevelsInfo = Table(l => new GachaManager.BarricadeLevelsInfo { level = l, resistance = 30 * (int)l });
        gacha.explosiveBarrelLevelsInfo = Table(l => new GachaManager.ExplosiveBarrelLevelsInfo { level = l, damage = 50 * (int)l });
        gacha.mushroomLevelsInfo = Table(l => new GachaManager.MushroomLevelsInfo { level = l, damage = 10 * (int)l });
        gacha.freeChestRewards = Rewards(20, 2, 8); gacha.skullsChestRewards = Rewards(50, 5, 12); gacha.woodenChestRewards = Rewards(40, 0, 10);
        gacha.epicChestRewards = Rewards(100, 0, 20); gacha.evilChestRewards = Rewards(150, 0, 24); gacha.magicChestRewards = Rewards(200, 0, 30);
        Wake(gacha);

        BuildMenu();
        BuildLevelManager();

        QuestManager quests = Root<QuestManager>("QuestManager");
        // The quests chest wakes first: its Awake clears the list that QuestManager's Awake fills from the save.
        quests.allQuests = Wake(Root<AllQuestsQuest>("AllQuests"));
        quests.allQuests.transform.SetParent(quests.transform, false);
        quests.quests = new[] { typeof(ArrowsQuest), typeof(BowsQuest), typeof(TowersQuest), typeof(BracersQuest) }.Select((t, i) =>
        {
            Quest q = (Quest)Add(Obj(t.Name, Prefabs), t);
            q.questType = (QuestManager.QUEST_TYPES)i;
            q.questProgression = Enumerable.Range(1, 20).Select(l => new Quest.QuestProgression { target = 5 * l, gold = 50 * l, gems = l }).ToList();
            return q;
        }).ToList();
        Wake(quests);

        Wake(Make<SkullsChestManager>("SkullsChestManager", GUIManagerMenu.instance.mainPanel.transform, false));
        BuildTutorialManager();
    }

    /// <summary>A listener as the inspector sets one on a button.</summary>
    public static Button On(Button b, UnityEngine.Events.UnityAction call) { b.onClick.AddListener(call); return b; }

    static T Panel<T>(Transform parent, bool active = false, int count = 6) where T : Component { return Make<T>(typeof(T).Name, parent, active, count); }

    /// <summary>The persistent menu canvas: GUIManagerMenu, its camera, the main panel (map, top bar, skull chest) and every panel.</summary>
    static void BuildMenu()
    {
        GUIManagerMenu menu = Root<GUIManagerMenu>("GUIManagerMenu");
        Transform m = menu.transform;
        menu.menuCamera = Make<Camera>("MenuCamera", m).gameObject;
        menu.menuCamera.tag = "MainCamera";
        menu.mainPanel = Make<Canvas>("MainPanel", m).gameObject;
        menu.playerInfoPanelScript = Panel<PlayerInfoPanel>(menu.mainPanel.transform, true);
        menu.inventoryPanelScript = Panel<InventoryPanel>(m, false, 10);
        EquipmentPanel equipment = menu.equipmentPanelScript = Panel<EquipmentPanel>(m);
        Anim(equipment.anim.gameObject, "ShowBow", "Idle");
        for (int i = 0; i < equipment.quiverButtons.Count; i++) equipment.quiverButtons[i].gameObject.AddComponent<QuiverButton>().index = i; // arrowButton set by the panel
        Func<ELEMENT_TYPE, Transform, PreviewElement> preview = (t, under) => { PreviewElement p = Make<PreviewElement>(t.ToString(), under, false); p.type = t; return p; };
        equipment.bowPreviews = BowTypes.Select(t => preview(t, equipment.bowParent)).ToList();
        equipment.bracerPreviews = BracerTypes.Select(t => preview(t, equipment.bracerParent)).ToList();
        menu.questPanelScript = Panel<QuestPanel>(m, false, 4);
        menu.questPanelScript.questNamesTexts = menu.questPanelScript.questNames.Select(n => n.GetComponent<Text>()).ToList();
        menu.levelSelectedPanelScript = Panel<LevelSelectedPanel>(m);
        menu.levelSelectedPanel = menu.levelSelectedPanelScript.gameObject;
        menu.levelUnlockPanelScript = Panel<LevelUnlockPanel>(m);
        menu.levelUnlockPanelScript.items = Enumerable.Range(0, 12).Select(i => Make<LevelUnlockContainer>("Item" + i, menu.levelUnlockPanelScript.transform)).ToList();
        ChestPanel chests = menu.chestPanelScript = Panel<ChestPanel>(m);
        GameObject chest = Obj("Chest", Prefabs);
        ChestModel model = Add<ChestModel>(chest);
        Anim(model.chestAnim.gameObject, "open_chest");
        Make<MeshRenderer>("Light", chest.transform).material = new Material();
        model.lightAnimation = Add<LightAnimation>(chest.transform.Find("Light").gameObject);
        model.ejectParts = Make<EjectParts>("Parts", chest.transform);
        Make<MeshRenderer>("Part", model.ejectParts.transform);
        chests.chestPrefab = chest;
        menu.shopPanelScript = Panel<ShopPanel>(m);
        menu.buyMorePanelScript = Panel<BuyMorePanel>(m);
        menu.settingsPanel = Panel<SettingsPanel>(m).gameObject;
        Obj("PanelDown", menu.settingsPanel.transform);
        menu.loadingScreen = Panel<LoadingScreen>(m);
        menu.fadeBlack = Make<Image>("FadeBlack", m).gameObject.AddComponent<FadeBlack>();
        menu.fadeBlack.GetComponent<Image>().enabled = false;
        Fill(menu);
        menu.rateUsPanel.SetActive(false);

        // What the scene's inspector wires: the main panel's buttons and the panels' own buttons.
        Transform main = menu.mainPanel.transform;
        On(Btn("InventoryButton", main), menu.OpenInventoryPanel);
        On(Btn("QuestsButton", main), menu.OpenQuestsPanel);
        On(Btn("SettingsButton", main), menu.OpenSettingsPanel);
        On(Btn("LevelUnlockButton", main), menu.OpenLevelUnlockPanel);
        On(Btn("ShopButton", main), () => menu.OpenShopPanel(ShopPanel.ZONE.GEMS));
        On(Btn("CloseButton", menu.rateUsPanel.transform), menu.CloseRateUs);
        InventoryPanel inventory = menu.inventoryPanelScript;
        Button[] tabs = { inventory.arrowsButton, inventory.towersButton, inventory.bowsButton, inventory.bracersButton };
        for (int i = 0; i < tabs.Length; i++) { int tab = i; On(tabs[i], () => inventory.ChangeTabAction(tab)); }
        On(Btn("CloseButton", inventory.selectedArrowPanel.transform), () => inventory.CloseSelectedArrow());
        On(Btn("CloseButton", inventory.selectedTowerPanel.transform), () => inventory.CloseSelectedTower());
        On(Btn("CloseButton", inventory.selectedBowPanel.transform), () => inventory.CloseSelectedBow());
        On(Btn("CloseButton", inventory.selectedBracerPanel.transform), () => inventory.CloseSelectedBracer());
        tabs = new[] { equipment.arrowsButton, equipment.bowsButton, equipment.bracersButton };
        for (int i = 0; i < tabs.Length; i++) { int tab = i; On(tabs[i], () => equipment.ChangeTabAction(tab)); }
        foreach (Button b in equipment.quiverButtons) On(b, b.GetComponent<QuiverButton>().OnClickButton);
        SettingsPanel settings = menu.settingsPanel.GetComponent<SettingsPanel>();
        On(settings.musicOnButton, () => settings.SetMusic(true));
        On(settings.musicOffButton, () => settings.SetMusic(false));
        On(settings.soundsOnButton, () => settings.SetSounds(true));
        On(settings.soundsOffButton, () => settings.SetSounds(false));
        On(settings.privacySettingsButton, settings.ShowPrivacySettings);
        On(settings.creditsButton, settings.ShowCredits);
        QuestPanel quests = menu.questPanelScript;
        for (int i = 0; i < quests.claimButtons.Count; i++) { int q = i; On(quests.claimButtons[i], () => quests.ClaimReward(q)); On(quests.refreshButtons[i], () => QuestManager.instance.RefreshQuest(q)); }
        Wake(menu);
    }

    /// <summary>18 levels (the save is written only with 18) on the world map, with chests; level 1 open.</summary>
    static void BuildLevelManager()
    {
        LevelManager levels = Root<LevelManager>("LevelManager");
        Transform map = Obj("Map", GUIManagerMenu.instance.mainPanel.transform).transform;
        GameObject stage = StagePrefab("Stage", Wave(30, 3, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_ESCUDERO), Wave(20, 3, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_GALO));
        GameObject scenario = Obj("Scenario", Prefabs), spots = BaseElementsPrefab(true), position = CharacterPositionPrefab();
        levels.levels = new List<LevelManager.LevelInfo>();
        levels.chests = new List<MapChestButton>();
        for (int i = 0; i < 18; i++)
        {
            MapElementButton button = Make<MapElementButton>("Level" + (i + 1), map, false);
            GameObject chest = Obj("Chest" + (i + 1), map, false);
            chest.AddComponent<Image>(); chest.AddComponent<Button>();
            levels.chests.Add(Add<MapChestButton>(chest));
            ELEMENT_TYPE reward = ArrowTypes[1 + i % 4];
            levels.levels.Add(Fill(new LevelManager.LevelInfo
            {
                lvlButton = button, stageInfo = stage, scenario = scenario, baseElements = spots, characterPosition = position.GetComponent<CharacterPosition>(),
                levelInfoData = new LevelManager.LevelInfoData { levelName = (LevelManager.LEVEL_NAME)i, levelState = i == 0 ? LevelManager.LEVEL_STATE.UNCOMPLETED : LevelManager.LEVEL_STATE.LOCKED },
                coinsReward = new LevelManager.CoinsLevels { easy = 50, medium = 75, hard = 100 },
                itemsReward = new LevelManager.ItemLevels { easy = new LevelManager.ItemReward { item = reward, amount = 5 }, medium = new LevelManager.ItemReward { item = reward, amount = 10 }, hard = new LevelManager.ItemReward { item = reward, amount = 15 } },
                energyNeeded = new LevelManager.EnergyLevels { easy = 4, medium = 5, hard = 6 },
                enemies = new List<LevelManager.EnemyInfo> { new LevelManager.EnemyInfo { enemy = ELEMENT_TYPE.ENEMY_MEDIEVAL }, new LevelManager.EnemyInfo { enemy = ELEMENT_TYPE.ENEMY_ESCUDERO } },
                chestType = i % 3 == 2 ? GachaManager.CHEST_TYPES.WOODEN_CHEST : GachaManager.CHEST_TYPES.NO_CHEST,
            }));
            Wake(button); Wake(levels.chests[i]);
        }
        Wake(levels);
    }

    /// <summary>The tutorial: its battle (two tower spots, three small waves, a freezing waypoint), chest, blockers and hand.</summary>
    static void BuildTutorialManager()
    {
        TutorialManager tutorial = Root<TutorialManager>("TutorialManager");
        tutorial.tutorial = Fill(new TutorialManager.TutorialInfo
        {
            stageInfo = StagePrefab("TutorialStage", true, Wave(20, 2, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_MEDIEVAL),
                Wave(30, 8, ELEMENT_TYPE.ENEMY_MEDIEVAL, ELEMENT_TYPE.ENEMY_ESCUDERO), Wave(30, 8, ELEMENT_TYPE.ENEMY_ESCUDERO, ELEMENT_TYPE.ENEMY_MEDIEVAL)),
            scenario = Obj("Scenario", Prefabs), baseElements = BaseElementsPrefab(), characterPosition = CharacterPositionPrefab().GetComponent<CharacterPosition>(), coinsReward = 100,
            itemsReward = new[] { new LevelManager.ItemReward { item = ELEMENT_TYPE.ARROW_FIRE, amount = 3 }, new LevelManager.ItemReward { item = ELEMENT_TYPE.BOW_HUNTER, amount = 1 },
                new LevelManager.ItemReward { item = ELEMENT_TYPE.BRACER_GOBLIN, amount = 1 } },
            enemies = new List<TutorialManager.EnemyInfo> { new TutorialManager.EnemyInfo { enemy = ELEMENT_TYPE.ENEMY_MEDIEVAL } },
        });
        tutorial.blockers = Enumerable.Range(0, 3).Select(i => Fill(new TutorialManager.Blockers(), tutorial.transform)).ToList();
        Fill(tutorial);
        Transform[] hand = Enumerable.Range(0, 41).Select(i => Obj("HandPos" + i, tutorial.transform).transform).ToArray();
        tutorial.handPositionsPhone = tutorial.handPositionsTablet = tutorial.handPositionsLargePhone = hand;
        tutorial.tutorialCamera.AddComponent<Camera>();
        tutorial.hand.SetActive(false); tutorial.tutorialCamera.SetActive(false);
        foreach (TutorialManager.Blockers b in tutorial.blockers)
            foreach (FieldInfo f in typeof(TutorialManager.Blockers).GetFields()) ((GameObject)f.GetValue(b)).SetActive(false);
        Wake(tutorial);
    }

    // ---------------------------------------------------------------- the title scene ("0_Init")

    /// <summary>
    /// The first scene: the persistent managers (when not yet made), then InitDirector with its logo and blinking
    /// "touch to start", FadeBlack and the (inactive) LoadingScreenInit. Returns the InitDirector.
    /// </summary>
    public static InitDirector BuildTitleScene()
    {
        Host.SetScene("0_Init");
        if (GameManager.instance == null) BuildPersistentManagers();
        GameObject canvas = Obj("Canvas", null, false);
        canvas.AddComponent<Canvas>();
        Make<Camera>("Camera", canvas.transform).tag = "MainCamera";
        FadeBlack fade = Make<Image>("FadeBlack", canvas.transform).gameObject.AddComponent<FadeBlack>();
        fade.GetComponent<Image>().enabled = false;
        LoadingScreenInit loading = Make<LoadingScreenInit>("LoadingScreenInit", null, false);
        InitDirector director = Add<InitDirector>(canvas);
        director.loadingScreen = loading; director.fadeBlack = fade; director.tutorialManager = TutorialManager.instance;
        return Wake(director);
    }

    // ---------------------------------------------------------------- level prefabs (what LevelSettings instantiates)

    /// <summary>A wave: its ectoplasm, then its enemies launched on path 0 one second after the start and every `gap` seconds.</summary>
    public static StageInfo.Wave Wave(int ectoplasm, float gap, params ELEMENT_TYPE[] enemies)
    {
        return new StageInfo.Wave { ectoplasm = ectoplasm, enemyList = enemies.Select((e, i) => new StageInfo.EnemyInfo { enemy = e, time = 1 + i * gap }).ToList() };
    }

    /// <summary>
    /// A stage: StageInfo with the waves and one path of waypoints from z=60 to z=4 in front of the archer (who stands
    /// at the origin looking along +z); the last waypoint finishes the enemy (it reaches the archer).
    /// </summary>
    public static GameObject StagePrefab(string name, params StageInfo.Wave[] waves) { return StagePrefab(name, false, waves); }

    /// <summary>tutorial: the waypoint at z=20 freezes the tutorial's enemy (TUTORIAL_FROZEN) for the aimed shots.</summary>
    public static GameObject StagePrefab(string name, bool tutorial, params StageInfo.Wave[] waves)
    {
        GameObject g = Obj(name, Prefabs);
        PathLogic path = Make<PathLogic>("Path", g.transform);
        path.wayPointsInit = new[] { 60f, 40f, 20f, 4f }.Select((z, i) =>
        {
            GameObject wp = Obj("WayPoint" + i, path.transform);
            wp.tag = "WayPoint";
            wp.transform.localPosition = new Vector3(0, 0, z);
            Add<SphereCollider>(wp).isTrigger = true;
            Add<WayPointLogic>(wp).exitState = z < 5 ? ENEMY_STATE.FINISH : tutorial && z == 20f ? ENEMY_STATE.TUTORIAL_FROZEN : ENEMY_STATE.MOVING;
            return wp.transform;
        }).ToArray();
        StageInfo stage = Add<StageInfo>(g);
        stage.paths = new[] { path };
        stage.waves = waves;
        return g;
    }

    /// <summary>Build spots: two for towers (x = -6 and 6, z = 25) and, when strategic, one for a strategic item on the path (z = 30).</summary>
    public static GameObject BaseElementsPrefab(bool strategic = false)
    {
        GameObject g = Obj("BaseElements", Prefabs);
        var spots = new List<(Vector3, BaseElementPanel.BASE_TYPE)> { (new Vector3(-6, 0, 25), BaseElementPanel.BASE_TYPE.TOWER), (new Vector3(6, 0, 25), BaseElementPanel.BASE_TYPE.TOWER) };
        if (strategic) spots.Add((new Vector3(0, 0, 30), BaseElementPanel.BASE_TYPE.STRATEGIC));
        for (int i = 0; i < spots.Count; i++)
        {
            GameObject spot = Obj("BaseElement" + i, g.transform);
            spot.tag = "BaseElement";
            spot.transform.localPosition = spots[i].Item1;
            Add<BoxCollider>(spot).size = new Vector3(3, 1, 3);
            Obj("TowerModel", spot.transform); Obj("StrategicModel", spot.transform);
            BaseElement b = Add<BaseElement>(spot);
            b.baseType = spots[i].Item2; b.panelUp = i == 1;
        }
        return g;
    }

    /// <summary>Where the archer stands (origin, looking along +z) and where the camera goes in the construction phase.</summary>
    public static GameObject CharacterPositionPrefab()
    {
        CharacterPosition p = Make<CharacterPosition>("CharacterPosition", Prefabs);
        p.iphonePos.localPosition = p.ipadPos.localPosition = new Vector3(0, 2, 0);
        p.iphoneConstructionPos.localPosition = p.ipadConstructionPos.localPosition = new Vector3(0, 20, -10);
        p.iphoneConstructionPos.localEulerAngles = p.ipadConstructionPos.localEulerAngles = new Vector3(45, 0, 0);
        return p.gameObject;
    }

    // ---------------------------------------------------------------- the scenes the game loads

    /// <summary>Builds the objects of a scene the game has just loaded (hook it to SceneManager.sceneLoaded).</summary>
    public static void BuildScene(string name)
    {
        if (name == "1_MainMenu") BuildMainMenuScene();
        else if (name == "2_Level") BuildLevelScene();
    }

    /// <summary>
    /// "1_MainMenu": the menu is the persistent GUIManagerMenu canvas, so the scene itself holds nothing more; this
    /// makes the persistent managers when a test starts here. Returns GUIManagerMenu.
    /// </summary>
    public static GUIManagerMenu BuildMainMenuScene()
    {
        if (GameManager.instance == null) BuildPersistentManagers();
        if (ActiveScene() == null) Host.SetScene("1_MainMenu");
        return GUIManagerMenu.instance;
    }

    static GameObject[] effects;

    static string ActiveScene() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

    /// <summary>
    /// "2_Level": LevelSettings (which instantiates the chosen level's or the tutorial's stage, scenario, build spots
    /// and character position), the game and GUI cameras, the HUD (GUIManager with its build, upgrade, delete, pause,
    /// victory and game-over panels, reticle and quiver buttons), FXManager with one pooled effect per FX_TYPE,
    /// MessageManager with its message templates, and the archer (CharacterController, its animations, InputManager).
    /// Returns LevelSettings; the rest hangs from it (characterController, guiManager, stageInfo, baseElements...).
    /// A stage given (see StagePrefab) replaces the selected level's, or the tutorial's while it is not done.
    /// </summary>
    public static LevelSettings BuildLevelScene(GameObject stage = null)
    {
        if (GameManager.instance == null) BuildPersistentManagers();
        if (ActiveScene() == null) Host.SetScene("2_Level");
        if (stage != null && GameManager.instance.tutorialDone) LevelManager.instance.levels[LevelManager.instance.levelSelected].stageInfo = stage;
        else if (stage != null) TutorialManager.instance.tutorial.stageInfo = stage;
        LevelSettings level = Root<LevelSettings>("Level");
        Transform root = level.transform;
        level.gameCamera = Make<Camera>("GameCamera", root);
        level.gameCamera.tag = "MainCamera";
        level.guiCamera = Make<Camera>("GUICamera", root);

        GameObject hud = Obj("GUI", root);
        ((RectTransform)hud.transform).sizeDelta = new Vector2(1920, 1080);
        hud.AddComponent<Canvas>();
        GUIManager gui = level.guiManager = hud.AddComponent<GUIManager>();
        BaseElementPanel Build(string name, BaseElementPanel.BASE_TYPE type)
        {
            BaseElementPanel p = Make<BaseElementPanel>(name, hud.transform, false);
            p.baseType = type;
            return p;
        }
        gui.buildTowerDown = Build("BuildTowerDown", BaseElementPanel.BASE_TYPE.TOWER).gameObject;
        gui.buildTowerUp = Build("BuildTowerUp", BaseElementPanel.BASE_TYPE.TOWER).gameObject;
        gui.buildStrategicDown = Build("BuildStrategicDown", BaseElementPanel.BASE_TYPE.STRATEGIC).gameObject;
        gui.buildStrategicUp = Build("BuildStrategicUp", BaseElementPanel.BASE_TYPE.STRATEGIC).gameObject;
        gui.upgradeTower = Make<UpgradeTowerPanel>("UpgradeTower", hud.transform, false).gameObject;
        gui.deleteStrategic = Make<DeleteStrategicPanel>("DeleteStrategic", hud.transform, false).gameObject;
        gui.popUpQuest = Make<PopUpQuest>("PopUpQuest", hud.transform).gameObject;
        GameObject reticle = Obj("Reticle", hud.transform);
        Make<RawImage>("Image", reticle.transform);
        gui.characterReticle = Add<CharacterReticleController>(reticle);
        gui.characterReticle.canvasRect = (RectTransform)hud.transform;
        Fill(gui);
        foreach (GameObject shut in new[] { gui.victory, gui.gameOver, gui.pause, gui.videoPanel, gui.backgroundChest, gui.sureStartBattlePanel, gui.buildYourTowers,
            gui.easyStar.gameObject, gui.mediumStar.gameObject, gui.hardStar.gameObject, gui.gameOverParticles.gameObject }) shut.SetActive(false);
        gui.buildYourTowers.transform.localPosition = new Vector3(0, 300, 0);   // the banner's place, in the upper HUD
        On(Btn("ResumeButton", gui.pause.transform), gui.PauseUnpauseGame);
        On(Btn("AbandonButton", gui.pause.transform), gui.AbandonGame);
        On(Btn("ConfirmButton", gui.sureStartBattlePanel.transform), gui.ConfirmStartBattle);
        On(Btn("CancelButton", gui.sureStartBattlePanel.transform), gui.CancelStartBattle);

        FXManager fx = level.fxManager = Make<FXManager>("FXManager", root);
        if (effects == null || effects[0] == null) effects = Enum.GetValues(typeof(FX_TYPE)).Cast<FX_TYPE>().Select(t =>
        {
            GameObject e = Obj(t.ToString(), Prefabs);
            e.AddComponent<ParticleSystem>();
            Add<FXSettings>(e).type = t;
            if (t == FX_TYPE.SKULL_EXPLODE_SMALL) { Make<MeshRenderer>("Part", e.transform); e.AddComponent<EjectParts>(); e.AddComponent<SkullExplosion>(); } else e.AddComponent<FX>();
            return e;
        }).ToArray();
        fx.effectList = effects;

        MessageManager messages = level.messageManager = root.gameObject.AddComponent<MessageManager>();
        messages.generalMessage = Make<Image>("GeneralMessage", hud.transform).gameObject.AddComponent<Message>();
        messages.skullShotMessage = Make<Image>("SkullShotMessage", hud.transform).gameObject.AddComponent<Message>();
        messages.damageMessage = Make<Text>("DamageMessage", hud.transform).gameObject.AddComponent<MessageText>();
        Fill(messages);

        // The archer: thrown objects hit the collider named "Character"; his tag is none his own arrows stop at.
        GameObject archer = Obj("Character", root);
        archer.tag = "Player";
        archer.layer = ArcherLayer;
        Add<SphereCollider>(archer);
        CharacterController character = level.characterController = archer.AddComponent<CharacterController>();
        CharacterAnimationController animations = character.animationController = Add<CharacterAnimationController>(archer);
        foreach (AnimationClip c in new[] { animations.idle, animations.aimIdle, animations.tensing, animations.tensingIdle }) c.wrapMode = WrapMode.Loop;
        Clips(Anim(Obj("Model", archer.transform)), animations);
        Fill(character);
        InputManager input = Add<InputManager>(archer);
        // The reticle moves (drag px) x speed-up x deltaTime x sensitivity: at 60 fps it follows the finger when
        // sensitivity x speed-up = 60. A drag across half the screen in a second is 11 to 16 px a frame (speed-up 1.5)
        // on screens up to 1210 high, 21 px or more (speed-up 2) above.
        input.sensivityRange = new[] { 40f, 40f, 40f, 30f };

        level.goldChest = Make<DropClick>("GoldChest", root);
        return Wake(level);
    }
}
