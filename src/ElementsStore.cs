/*
 * Keeps one catalogue of store elements (enemies, bows, bracers, arrows, towers, strategic
 * objects) that lives across scenes, with each category held in an array set in the inspector. On
 * the first Awake it copies saved states from GameManager into those arrays and caches each
 * prefab's component so lookups can compare its type. It also sorts the non-enemy elements into
 * locked and unlocked lists and builds a combined towers-plus-strategics array. Lookups by
 * ELEMENT_TYPE scan the cached components alongside the arrays. Unlock calls move entries between
 * the lists, set analytics strings and ask GameManager to update its info, while random pickers
 * draw distinct non-locked elements.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElementsStore : MonoBehaviour
{
    /// <summary>
    /// One array per category, each StoreElement pairing a prefab (element) with its state; index i
    /// here matches index i in that category's cached script array, which every lookup below relies
    /// on.
    /// </summary>
    public StoreElement[] enemies;
    public StoreElement[] bows;
    public StoreElement[] bracers;
    public StoreElement[] arrows;
    public StoreElement[] towers;
    public StoreElement[] strategics;
    /// <summary>
    /// Built at runtime by JoinTowersStrategics, with towers followed by strategics, and hidden
    /// from the inspector because anything set there would be replaced in Awake.
    /// </summary>
    [HideInInspector]
    public StoreElement[] towersStrategics; 

    /// <summary>
    /// Filled by GetScripts with the component read from each prefab, at the same index as its
    /// StoreElement, so lookups can read .type without calling GetComponent again.
    /// </summary>
    private EnemyController[] enemyScripts;
    private Bow[] bowScripts;
    private Bracer[] bracerScripts;
    private Arrow[] arrowScripts;
    private Towers[] towerScripts;
    private StrategicObject[] strategicScripts;
    /// <summary>
    /// Filled by GetScripts from bows, bracers, arrows, towers and strategics; enemies never enter
    /// either list. A loaded state other than exactly UNLOCKED, including CANUNLOCK, lands in
    /// lockedElements.
    /// </summary>
    private List<ElementType> lockedElements;
    private List<ElementType> unlockedElements;
    /// <summary>
    /// Saved states fetched from GameManager, one list per category, matched to the arrays by
    /// index.
    /// </summary>
    private GameData.ElementsStack elemetsStack;

    public static ElementsStore instance;

    private void Awake()
    {
        // The first instance becomes the singleton and survives scene loads; a later copy, such as
        // one in a reloaded scene, destroys its own GameObject so only one catalogue holds state.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
            unlockedElements = new List<ElementType>();
            lockedElements = new List<ElementType>();
            // Order matters: the lists must exist before GetScripts adds to them, and states must
            // be loaded first because GetScripts sorts elements by the state they hold.
            LoadData();
            GetScripts();
            JoinTowersStrategics();
        }
        else
            Destroy(this.gameObject);
    }

    private void LoadData()
    {
        // Needs GameManager.instance to be set before this Awake runs.
        elemetsStack = GameManager.instance.GetElementsStoreInfo();
        // Saved states are applied only when the saved count equals the array length, checked per
        // category; e.g. 5 saved bow states against 6 bows leave all 6 bows with their inspector
        // states while other categories still load.
        if(elemetsStack.enemies.Count.Equals(enemies.Length))
        {
            for(int i = 0; i < enemies.Length; i++)
            {
                enemies[i].state = elemetsStack.enemies[i];
            }
        }
        if (elemetsStack.bows.Count.Equals(bows.Length))
        {
            for (int i = 0; i < bows.Length; i++)
            {
                bows[i].state = elemetsStack.bows[i];
            }
        }
        if (elemetsStack.bracers.Count.Equals(bracers.Length))
        {
            for (int i = 0; i < bracers.Length; i++)
            {
                bracers[i].state = elemetsStack.bracers[i];
            }
        }

        if (elemetsStack.arrows.Count.Equals(arrows.Length))
        {
            for (int i = 0; i < arrows.Length; i++)
            {
                arrows[i].state = elemetsStack.arrows[i];
            }
        }

        if (elemetsStack.towers.Count.Equals(towers.Length))
        {
            for (int i = 0; i < towers.Length; i++)
            {
                towers[i].state = elemetsStack.towers[i];
            }
        }
        if (elemetsStack.strategics.Count.Equals(strategics.Length))
        {
            for (int i = 0; i < strategics.Length; i++)
            {
                strategics[i].state = elemetsStack.strategics[i];
            }
        }


    }

    private void JoinTowersStrategics()
    {
        // Sized for both arrays: with 6 towers and 3 strategics it has 9 slots, towers at 0 to 5
        // and strategics at 6 to 8.
        towersStrategics = new StoreElement[towers.Length + strategics.Length];
        // Next free slot, carried on from the tower loop into the strategic loop.
        int c = 0;
        for (int i = 0; i < towers.Length; i++)
        {
            towersStrategics[c] = towers[i];
            c++;
        }
        for (int i = 0; i < strategics.Length; i++)
        {
            towersStrategics[c] = strategics[i];
            c++;
        }
    }

    private void GetScripts()
    {
        // Enemies only get their component cached, for GetElement; they are not sorted into the
        // locked or unlocked lists.
        enemyScripts = new EnemyController[enemies.Length];
        for (int i = 0; i < enemies.Length; i++)
        {
            enemyScripts[i] = enemies[i].element.GetComponent<EnemyController>();
        }

        bowScripts = new Bow[bows.Length];
        for (int i = 0; i < bows.Length; i++)
        {
            bowScripts[i] = bows[i].element.GetComponent<Bow>();
            // Both branches fill the entry the same way; only the target list differs, chosen by
            // the state loaded in LoadData.
            ElementType newEType = new ElementType();
            if (bows[i].state.Equals(ELEMENT_STATE.UNLOCKED))
            {
                newEType.element = bows[i];
                newEType.type = bowScripts[i].type;
                unlockedElements.Add(newEType);
            }
            else
            {
                newEType.element = bows[i];
                newEType.type = bowScripts[i].type;
                lockedElements.Add(newEType);
            }
        }

        bracerScripts = new Bracer[bracers.Length];
        for (int i = 0; i < bracers.Length; i++)
        {
            bracerScripts[i] = bracers[i].element.GetComponent<Bracer>();
            ElementType newEType = new ElementType();
            if (bracers[i].state.Equals(ELEMENT_STATE.UNLOCKED))
            {
                newEType.element = bracers[i];
                newEType.type = bracerScripts[i].type;
                unlockedElements.Add(newEType);
            }
            else
            {
                newEType.element = bracers[i];
                newEType.type = bracerScripts[i].type;
                lockedElements.Add(newEType);
            }
        }

        arrowScripts = new Arrow[arrows.Length];
        for (int i = 0; i < arrows.Length; i++)
        {
            arrowScripts[i] = arrows[i].element.GetComponent<Arrow>();
            ElementType newEType = new ElementType();
            if(arrows[i].state.Equals(ELEMENT_STATE.UNLOCKED))
            {
                newEType.element = arrows[i];
                newEType.type = arrowScripts[i].type;
                unlockedElements.Add(newEType);
            }
            else
            {
                newEType.element = arrows[i];
                newEType.type = arrowScripts[i].type;
                lockedElements.Add(newEType);
            }
        }

        towerScripts = new Towers[towers.Length];
        for (int i = 0; i < towers.Length; i++)
        {
            towerScripts[i] = towers[i].element.GetComponent<Towers>();
            ElementType newEType = new ElementType();
            if (towers[i].state.Equals(ELEMENT_STATE.UNLOCKED))
            {
                newEType.element = towers[i];
                newEType.type = towerScripts[i].type;
                unlockedElements.Add(newEType);
            }
            else
            {
                newEType.element = towers[i];
                newEType.type = towerScripts[i].type;
                lockedElements.Add(newEType);
            }
        }

        strategicScripts = new StrategicObject[strategics.Length];
        for (int i = 0; i < strategics.Length; i++)
        {
            strategicScripts[i] = strategics[i].element.GetComponent<StrategicObject>();
            ElementType newEType = new ElementType();
            if (strategics[i].state.Equals(ELEMENT_STATE.UNLOCKED))
            {
                newEType.element = strategics[i];
                newEType.type = strategicScripts[i].type;
                unlockedElements.Add(newEType);
            }
            else
            {
                newEType.element = strategics[i];
                newEType.type = strategicScripts[i].type;
                lockedElements.Add(newEType);
            }
        }
    }


    /// <summary>
    /// Searches in the fixed order enemies, bows, bracers, arrows, towers, strategics and returns
    /// the prefab of the first component whose type matches, or null when none does.
    /// </summary>
    public GameObject GetElement(ELEMENT_TYPE type)
    {
        for (int i = 0; i < enemies.Length; i++)
        {
            if (enemyScripts[i].type.Equals(type))
            {
                return enemies[i].element;
            }
        }
        for (int i = 0; i < bows.Length; i++)
        {
            if (bowScripts[i].type.Equals(type))
            {
                return bows[i].element;
            }
        }
        for (int i = 0; i < bracers.Length; i++)
        {
            if (bracerScripts[i].type.Equals(type))
            {
                return bracers[i].element;
            }
        }
        for (int i = 0; i < arrows.Length; i++)
        {
            if (arrowScripts[i].type.Equals(type))
            {
                return arrows[i].element;
            }
        }
        for (int i = 0; i < towers.Length; i++)
        {
            if (towerScripts[i].type.Equals(type))
            {
                return towers[i].element;
            }
        }
        for (int i = 0; i < strategics.Length; i++)
        {
            if (strategicScripts[i].type.Equals(type))
            {
                return strategics[i].element;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the StoreElement itself rather than its prefab, so the caller can read or change its
    /// state; null when no arrow has that type.
    /// </summary>
    public StoreElement GetArrow(ELEMENT_TYPE type)
    {
        for (int i = 0; i < arrows.Length; i++)
        {
            if (arrowScripts[i].type.Equals(type))
            {
                return arrows[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as GetArrow, over towers and their cached Towers components.
    /// </summary>
    public StoreElement GetTower(ELEMENT_TYPE type)
    {
        for (int i = 0; i < towers.Length; i++)
        {
            if (towerScripts[i].type.Equals(type))
            {
                return towers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search over strategic objects.
    /// </summary>
    public StoreElement GetStrategic(ELEMENT_TYPE type)
    {
        for (int i = 0; i < strategics.Length; i++)
        {
            if (strategicScripts[i].type.Equals(type))
            {
                return strategics[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search over bows.
    /// </summary>
    public StoreElement GetBow(ELEMENT_TYPE type)
    {
        for (int i = 0; i < bows.Length; i++)
        {
            if (bowScripts[i].type.Equals(type))
            {
                return bows[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search over bracers.
    /// </summary>
    public StoreElement GetBracer(ELEMENT_TYPE type)
    {
        for (int i = 0; i < bracers.Length; i++)
        {
            if (bracerScripts[i].type.Equals(type))
            {
                return bracers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Moves a matching locked entry to the unlocked list, marks its StoreElement UNLOCKED and sets
    /// analytics strings for it; GameManager.UpdateGameInfo runs at the end even when no entry
    /// matched.
    /// </summary>
    public void UnlockElement(ELEMENT_TYPE type)
    {
        for (int i = 0; i < lockedElements.Count; i++)
        {
            if (lockedElements[i].type.Equals(type))
            {
                lockedElements[i].element.state = ELEMENT_STATE.UNLOCKED;
                // Added before removal, so the just-unlocked entry is the last item of
                // unlockedElements, which each branch below reads back to get its component.
                unlockedElements.Add(lockedElements[i]);
                lockedElements.RemoveAt(i);

                // Each branch sets a category label and a name starting with
                // GachaManager.LEVELS.LVL1 and a dash; for an arrow the name is that level, the
                // arrow type and the damage type, joined by dashes.
                if(IsArrow(type))
                {
                    Arrow instrument = unlockedElements[unlockedElements.Count - 1].element.element.GetComponent<Arrow>();
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "MUNICION");
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, GachaManager.LEVELS.LVL1 + "-" + instrument.arrowType + "-" + instrument.damage.damageType);
                }
                else if(IsTower(type))
                {
                    // Reads TowerAttack from the prefab, not the Towers component cached in
                    // towerScripts, to get its damage type.
                    TowerAttack instrument = unlockedElements[unlockedElements.Count - 1].element.element.GetComponent<TowerAttack>();
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "TORRE");
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, GachaManager.LEVELS.LVL1 + "-" + instrument.damage.damageType);
                }
                else if (IsStrategic(type))
                {
                    StrategicObject instrument = unlockedElements[unlockedElements.Count - 1].element.element.GetComponent<StrategicObject>();
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "ESTRATEGICO");
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, GachaManager.LEVELS.LVL1 + "-" + instrument.type);
                }
                else if (IsBow(type))
                {
                    Bow instrument = unlockedElements[unlockedElements.Count - 1].element.element.GetComponent<Bow>();
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "ARCO");
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, GachaManager.LEVELS.LVL1 + "-" + instrument.type);
                }
                else if (IsBracer(type))
                {
                    Bracer instrument = unlockedElements[unlockedElements.Count - 1].element.element.GetComponent<Bracer>();
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "BRAZAL");
                    PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, GachaManager.LEVELS.LVL1 + "-" + instrument.type);
                }
                // Fired for each matched entry after both strings are set; a type that fits none
                // of the category checks still reaches this call.
                AnalyticsManager.instance.ItemUnlocked();
            }
        }

        // Runs after the loop, so persisted state reflects every change made above.
        GameManager.instance.UpdateGameInfo();
    }

    /// <summary>
    /// Marks the first locked entry of this type CANUNLOCK and returns its prefab, or null if none.
    /// The entry stays in lockedElements, so UnlockElement can still find it, but IsElementLocked
    /// now reports false for it.
    /// </summary>
    public GameObject CanUnlockElement(ELEMENT_TYPE type)
    {
        for (int i = 0; i < lockedElements.Count; i++)
        {
            if (lockedElements[i].type.Equals(type))
            {
                lockedElements[i].element.state = ELEMENT_STATE.CANUNLOCK;
                return lockedElements[i].element.element;
            }
        }
        return null;
    }


    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so with 4 unlocked entries i is 0 to
    /// 3.
    /// </summary>
    public GameObject GetUnlockedElement()
    {
        int i = Random.Range(0, unlockedElements.Count);
        Utils.Log("Index: " + i);
        Utils.Log(unlockedElements[i].element.element.ToString());
        return unlockedElements[i].element.element;
    }

    /// <summary>
    /// Arrows, bows and bracers pass hasDefault, so index 0 of their array is never offered.
    /// </summary>
    public List<GameObject> GetUnlockableArrows(int number)
    {
        return GetRandomUniqueElements(arrows, number, true);        
    }

    public List<GameObject> GetUnlockableTowers(int number)
    {
        // Towers and strategics are drawn together from the combined array built in Awake,
        // starting at index 0.
        return GetRandomUniqueElements(towersStrategics, number);
    }

    public List<GameObject> GetUnlockableBows(int number)
    {
        return GetRandomUniqueElements(bows, number, true);
    }

    public List<GameObject> GetUnlockableBracers(int number)
    {
        return GetRandomUniqueElements(bracers, number, true);
    }

    /// <summary>
    /// Copies the array into a list so each picked entry can be removed, which keeps results
    /// distinct. Each draw repeats until it lands on an entry whose state is not LOCKED, so
    /// CANUNLOCK and UNLOCKED entries can both be picked. Example: 4 entries, hasDefault true,
    /// number 2: the first draw is in 1 to 3, and after that entry is removed the second draw is in
    /// 1 to 2.
    /// </summary>
    public List<GameObject> GetRandomUniqueElements(StoreElement[] arrayBase, int number, bool hasDefault = false)
    {
        List<GameObject> uniqueElementList = new List<GameObject>();
        List<StoreElement> elementList = new List<StoreElement>();
        for (int i = 0; i < arrayBase.Length; i++)
        {
            elementList.Add(arrayBase[i]);
        }

        int index;
        int startIndex = 0;
        for (int i = 0; i < number; i++)
        {
            // With hasDefault, removals happen only at index 1 or above, so index 0 of the copy
            // stays the array's first entry throughout.
            if (hasDefault)
                startIndex = 1;
            do
            {
                index = Random.Range(startIndex, elementList.Count);
            }
            while (elementList[index].state.Equals(ELEMENT_STATE.LOCKED));
            uniqueElementList.Add(elementList[index].element);
            elementList.RemoveAt(index);
        }
        return uniqueElementList;
    }

    /// <summary>
    /// True only for an entry of this type still in state LOCKED; an entry moved to CANUNLOCK, an
    /// unlocked one and an unknown type all give false.
    /// </summary>
    public bool IsElementLocked(ELEMENT_TYPE type)
    {
        for (int i = 0; i < lockedElements.Count; i++)
        {
            if (lockedElements[i].type.Equals(type) && lockedElements[i].element.state == ELEMENT_STATE.LOCKED)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fixed set of enemy type values compared one by one; a new enemy value in ELEMENT_TYPE is not
    /// recognised unless listed here.
    /// </summary>
    public bool IsEnemy(ELEMENT_TYPE type)
    {
        return type.Equals(ELEMENT_TYPE.ENEMY_ESCUDERO) || type.Equals(ELEMENT_TYPE.ENEMY_MEDIEVAL) ||
               type.Equals(ELEMENT_TYPE.ENEMY_GALO) || type.Equals(ELEMENT_TYPE.ENEMY_GLADIADOR_MEDIANO) ||
               type.Equals(ELEMENT_TYPE.ENEMY_GUERRERO_CELTA) || type.Equals(ELEMENT_TYPE.ENEMY_HEREJE) ||
               type.Equals(ELEMENT_TYPE.ENEMY_GLADIADOR_PESADO) || type.Equals(ELEMENT_TYPE.ENEMY_LEGIONARIO_ROMANO) ||
               type.Equals(ELEMENT_TYPE.ENEMY_FRAILE) || type.Equals(ELEMENT_TYPE.ENEMY_ASESINO) ||
               type.Equals(ELEMENT_TYPE.ENEMY_ESPARTANO) ||  type.Equals(ELEMENT_TYPE.ENEMY_SAMURAI) ||
               type.Equals(ELEMENT_TYPE.ENEMY_VIKINGO) || type.Equals(ELEMENT_TYPE.ENEMY_VIKINGO_GRANDE);
    }

    /// <summary>
    /// UnlockElement uses this check and the four that follow to pick the category label and
    /// component; the order there is arrow, tower, strategic, bow, bracer.
    /// </summary>
    public bool IsArrow(ELEMENT_TYPE type)
    {
        return type.Equals(ELEMENT_TYPE.ARROW_DEFAULT) || type.Equals(ELEMENT_TYPE.ARROW_ELECTRIC) ||
               type.Equals(ELEMENT_TYPE.ARROW_ELECTRIC_MULTIPLE) || type.Equals(ELEMENT_TYPE.ARROW_ELECTRIC_RADIOUS) ||
               type.Equals(ELEMENT_TYPE.ARROW_EXPLOSIVE) || type.Equals(ELEMENT_TYPE.ARROW_EXPLOSIVE_MULTIPLE) ||
               type.Equals(ELEMENT_TYPE.ARROW_EXPLOSIVE_RADIOUS) || type.Equals(ELEMENT_TYPE.ARROW_FIRE) ||
               type.Equals(ELEMENT_TYPE.ARROW_FIRE_MULTIPLE) || type.Equals(ELEMENT_TYPE.ARROW_FIRE_RADIOUS) ||
               type.Equals(ELEMENT_TYPE.ARROW_ICE) || type.Equals(ELEMENT_TYPE.ARROW_ICE_MULTIPLE) ||
               type.Equals(ELEMENT_TYPE.ARROW_ICE_RADIOUS) || type.Equals(ELEMENT_TYPE.ARROW_POISON) ||
               type.Equals(ELEMENT_TYPE.ARROW_POISON_MULTIPLE) || type.Equals(ELEMENT_TYPE.ARROW_POISON_RADIOUS) ||
               type.Equals(ELEMENT_TYPE.ARROW_STUN) || type.Equals(ELEMENT_TYPE.ARROW_STUN_MULTIPLE) ||
               type.Equals(ELEMENT_TYPE.ARROW_STUN_RADIOUS);
    }

    /// <summary>
    /// Only these six tower values count as towers; any other tower type skips the tower branch in
    /// UnlockElement.
    /// </summary>
    public bool IsTower(ELEMENT_TYPE type)
    {
        return type.Equals(ELEMENT_TYPE.TOWER_ELECTRIC1) || type.Equals(ELEMENT_TYPE.TOWER_EXPLOSIVE1) ||
                type.Equals(ELEMENT_TYPE.TOWER_FIRE1) || type.Equals(ELEMENT_TYPE.TOWER_ICE1) ||
                type.Equals(ELEMENT_TYPE.TOWER_POISON1)|| type.Equals(ELEMENT_TYPE.TOWER_STUN1);
    }

    public bool IsStrategic(ELEMENT_TYPE type)
    {
        return type.Equals(ELEMENT_TYPE.STRATEGIC_BARRICADE) || type.Equals(ELEMENT_TYPE.STRATEGIC_EXPLOSIVE) ||
               type.Equals(ELEMENT_TYPE.STRATEGIC_MUSHROOM);
    }

    public bool IsBow(ELEMENT_TYPE type)
    {
        return type.Equals(ELEMENT_TYPE.BOW_BONE) || type.Equals(ELEMENT_TYPE.BOW_BONE_CRUSHER) ||
               type.Equals(ELEMENT_TYPE.BOW_DARK_ELVEN) || type.Equals(ELEMENT_TYPE.BOW_DARK_IRON) ||
               type.Equals(ELEMENT_TYPE.BOW_DRAGON) || type.Equals(ELEMENT_TYPE.BOW_ELVEN) ||
               type.Equals(ELEMENT_TYPE.BOW_GOBLIN) || type.Equals(ELEMENT_TYPE.BOW_GUARDIAN) ||
               type.Equals(ELEMENT_TYPE.BOW_HORUS) || type.Equals(ELEMENT_TYPE.BOW_HUNTER) ||
               type.Equals(ELEMENT_TYPE.BOW_MITHRIL);
    }

    public bool IsBracer(ELEMENT_TYPE type)
    {
        return type.Equals(ELEMENT_TYPE.BRACER_ADAMANTIUM) || type.Equals(ELEMENT_TYPE.BRACER_DARK_ELVEN) ||
               type.Equals(ELEMENT_TYPE.BRACER_DRAGON) || type.Equals(ELEMENT_TYPE.BRACER_ELVEN) ||
               type.Equals(ELEMENT_TYPE.BRACER_GOBLIN) || type.Equals(ELEMENT_TYPE.BRACER_GUARDIAN) ||
               type.Equals(ELEMENT_TYPE.BRACER_HARD_LEATHER) || type.Equals(ELEMENT_TYPE.BRACER_MITHRIL) ||
               type.Equals(ELEMENT_TYPE.BRACER_SOFT_LEATHER) || type.Equals(ELEMENT_TYPE.BRACER_VOODOO);
    }

    /// <summary>
    /// Pairs a StoreElement with the type read from its component, so list searches compare types
    /// without calling GetComponent.
    /// </summary>
    public class ElementType
    {
        public StoreElement element;
        public ELEMENT_TYPE type;
    }
}
