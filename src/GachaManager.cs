/*
 * Singleton that holds the inspector-set tables for card upgrade costs and per-level item stats,
 * and turns chest, level and tutorial outcomes into rewards. A Generate*Rewards call first sets
 * goldReward and gemsReward. GenerateItemRewards then fills currentRewards, and
 * GenerateExtraReward may fill extraReward. UpdateUserInfo then credits gold, gems and the listed
 * cards straight away. The extra reward is credited only when UpdateExtraReward is called later.
 * Stat lookups index the per-level arrays with (int)level-1. The upgradeable-card counters are
 * mirrored into menu badges each time they change.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaManager : MonoBehaviour {
	public enum CHEST_TYPES{
		FREE_CHEST,
		SKULLS_CHEST,
		WOODEN_CHEST,
		EPIC_CHEST,
		MAGIC_CHEST,
		EVIL_CHEST,
		LEVEL_CHEST,
		NO_CHEST
	};
	public enum ITEM_TYPES{
		ARROWS,
		TOWERS,
		BOWS,
		BRACERS
	};
	public enum RARITY{
		COMMON,
		RARE,
		EPIC
	};
	/// <summary>
	/// LVL1 is pinned to 1, so (int)level-1 turns LVL1 into index 0 and LVL10 into index 9. Any
	/// per-level array read that way needs ten entries to cover every level.
	/// </summary>
	[System.Serializable]
	public enum LEVELS{
		LVL1 = 1,
		LVL2,
		LVL3,
		LVL4,
		LVL5,
		LVL6,
		LVL7,
		LVL8,
		LVL9,
		LVL10
	};
	/// <summary>
	/// One row of a rarity table: the cards and gold needed at one level. Rows are found by
	/// matching level rather than by position, so their order in the array does not matter.
	/// </summary>
	[System.Serializable]
	public class CardsInfo{
		public LEVELS level;
		public int amountNeeded;
		public int goldNeeded;
	}
	/// <summary>
	/// Cards held against cards needed. InitItems stores the GachaItem's own instance by reference,
	/// so changes made through the item show up in GachaElement.amount too.
	/// </summary>
	[System.Serializable]
	public class CardAmountInfo{
		public int amount;
		public int amountNeeded;
	}
	[System.Serializable]
	public class ArrowLevelsInfo{
		public LEVELS level;
		public int damage;
		public int amount;
	}
	[System.Serializable]
	public class TowerLevelsInfo{
		public LEVELS level;
		public int damage;
	}
	[System.Serializable]
	public class BarricadeLevelsInfo{
		public LEVELS level;
		public int resistance;
	}
	[System.Serializable]
	public class ExplosiveBarrelLevelsInfo{
		public LEVELS level;
		public int damage;
	}
	[System.Serializable]
	public class MushroomLevelsInfo{
		public LEVELS level;
		public int damage;
	}
	[System.Serializable]
	public class BowLevelsInfo{
		public LEVELS level;
		public int damagePercentage;
	}
	[System.Serializable]
	public class BracerLevelsInfo{
		public LEVELS level;
		public int power;
	}
	/// <summary>
	/// Built fresh on each GetArrowUpgrade call and not serialized.
	/// </summary>
	public class ArrowUpgradeInfo{
		public int damage;
		public int amount;
	}
	public class GachaElement{
		public StoreElement element;
		public LEVELS level;
		public CardAmountInfo amount;
	}
	/// <summary>
	/// One reward line: the item prefab whose GachaItem receives the cards, and how many cards it
	/// gets.
	/// </summary>
	public class ItemReward{
		public GameObject element;
		public int amount;
	}
	/// <summary>
	/// Both bounds are inclusive, because callers pass max+1 to the integer Random.Range, whose
	/// upper bound is exclusive.
	/// </summary>
	[System.Serializable]
	public class SlotsRange{
		public int min;
		public int max;
	}
	/// <summary>
	/// amount and slots are read by position: 0 is arrows, 1 is towers and 2 is bows or bracers.
	/// Positions past 2 match no case in GenerateItemRewards and are skipped. The extra*Perc values
	/// are fractions from 0 to 1 and are read as cumulative thresholds.
	/// </summary>
	[System.Serializable]
	public class RewardTable{
		public int[] amount;
		public SlotsRange[] slots;
		public int goldMin;
		public int goldMax;
		public int gemsMin;
		public int gemsMax;
		public int extraTowerAmount;
		public int extraBowAmount;
		public int extraBracerAmount;
		public float extraTowerPerc;
		public float extraBowPerc;
		public float extraBracerPerc;
	}

	/// <summary>
	/// Card rows per rarity. GetCardAmountNeeded and GetUpgradeCost search these by level.
	/// </summary>
	[Header ("Cards")]
	public CardsInfo[] commonCardsInfo;
	public CardsInfo[] rareCardsInfo;
	public CardsInfo[] epicCardsInfo;
	[Header ("Arrows")]
	public ArrowLevelsInfo[] arrowLevelsInfo;
	public ArrowLevelsInfo[] areaLevelsInfo;
	public ArrowLevelsInfo[] multipleLevelsInfo;
	[Header ("Bows")]
	public BowLevelsInfo[] bowLevelsInfo;
	[Header ("Bracers")]
	public BracerLevelsInfo[] goblinBracerLevelsInfo;
	public BracerLevelsInfo[] elvenBracerLevelsInfo;
	public BracerLevelsInfo[] darkElvenBracerLevelsInfo;
	public BracerLevelsInfo[] adamantiumBracerLevelsInfo;
	public BracerLevelsInfo[] mithrilBracerLevelsInfo;
	public BracerLevelsInfo[] dragonBracerLevelsInfo;
	public BracerLevelsInfo[] voodooBracerLevelsInfo;
	[Header ("Towers")]
	public TowerLevelsInfo[] fireTowerLevelsInfo;
	public TowerLevelsInfo[] explosiveTowerLevelsInfo;
	public TowerLevelsInfo[] electricTowerLevelsInfo;
	public TowerLevelsInfo[] iceTowerLevelsInfo;
	public TowerLevelsInfo[] poisonTowerLevelsInfo;
	public TowerLevelsInfo[] stunTowerLevelsInfo;
	[Header ("Strategics")]
	public BarricadeLevelsInfo[] barricadeLevelsInfo;
	public ExplosiveBarrelLevelsInfo[] explosiveBarrelLevelsInfo;
	public MushroomLevelsInfo[] mushroomLevelsInfo;

	/// <summary>
	/// Rebuilt in Start from ElementsStore, so any values set in the inspector are replaced.
	/// </summary>
	public GachaElement[] bows;
	public GachaElement[] bracers;
	public GachaElement[] arrows;
	public GachaElement[] towers;
	public GachaElement[] strategics;
	/// <summary>
	/// Created only by the surviving singleton in Awake, and cleared at the start of every reward
	/// generation.
	/// </summary>
	[HideInInspector] public List<ItemReward> currentRewards;
	[HideInInspector] public ItemReward extraReward;
	[HideInInspector] public int goldReward;
	[HideInInspector] public int extraGoldReward;
	[HideInInspector] public int gemsReward;
	[Header ("Chests")]
	public RewardTable freeChestRewards;
	public RewardTable skullsChestRewards;
	public RewardTable woodenChestRewards;
	public RewardTable epicChestRewards;
	public RewardTable evilChestRewards;
	public RewardTable magicChestRewards;
	
	[Header ("Upgradeable Cards")]
	public int upgradeableArrows;
	public int upgradeableTowers;
	public int upgradeableBows;
	public int upgradeableBracers;
	public static GachaManager instance = null;
	
	/// <summary>
	/// The first instance becomes the shared one and survives scene loads. Any later copy destroys
	/// its own GameObject, so only one set of reward state exists.
	/// </summary>
	void Awake () {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (this.gameObject);
			currentRewards = new List<ItemReward> ();
		}else{
			Destroy (gameObject);
		}
	}
	void Start () {
		// InitItems reads ElementsStore.instance, so that store must already exist by the time
		// Start runs.
		InitItems ();
	}
	
	/// <summary>
	/// Wraps each store prefab with its GachaItem's level and card counts. The bows, bracers and
	/// arrows loops begin at 1, so index 0 of those arrays stays null. The towers and strategics
	/// loops fill every index.
	/// </summary>
	private void InitItems(){
		bows = new GachaElement[ElementsStore.instance.bows.Length];
		for(int i=1;i<bows.Length;i++){
			bows[i] = new GachaElement();
			bows[i].element = ElementsStore.instance.bows[i];
			GachaItem elementItem = bows[i].element.element.GetComponent<GachaItem> ();
			bows[i].level = elementItem.level;
			bows[i].amount = elementItem.amountInfo;
		}
		bracers = new GachaElement[ElementsStore.instance.bracers.Length];
		for(int i=1;i<bracers.Length;i++){
			bracers[i] = new GachaElement();
			bracers[i].element = ElementsStore.instance.bracers[i];
			GachaItem elementItem = bracers[i].element.element.GetComponent<GachaItem> ();
			bracers[i].level = elementItem.level;
			bracers[i].amount = elementItem.amountInfo;
		}
		arrows = new GachaElement[ElementsStore.instance.arrows.Length];
		for(int i=1;i<arrows.Length;i++){
			arrows[i] = new GachaElement();
			arrows[i].element = ElementsStore.instance.arrows[i];
			GachaItem elementItem = arrows[i].element.element.GetComponent<GachaItem> ();
			arrows[i].level = elementItem.level;
			arrows[i].amount = elementItem.amountInfo;
		}
		towers = new GachaElement[ElementsStore.instance.towers.Length];
		for(int i=0;i<towers.Length;i++){
			towers[i] = new GachaElement();
			towers[i].element = ElementsStore.instance.towers[i];
			GachaItem elementItem = towers[i].element.element.GetComponent<GachaItem> ();
			towers[i].level = elementItem.level;
			towers[i].amount = elementItem.amountInfo;
		}
		strategics = new GachaElement[ElementsStore.instance.strategics.Length];
		for(int i=0;i<strategics.Length;i++){
			strategics[i] = new GachaElement();
			strategics[i].element = ElementsStore.instance.strategics[i];
			GachaItem elementItem = strategics[i].element.element.GetComponent<GachaItem> ();
			strategics[i].level = elementItem.level;
			strategics[i].amount = elementItem.amountInfo;
		}
	}
	/// <summary>
	/// Asks the element's GachaItem to move one level up; for example LVL3 is passed as LVL4. The
	/// item does the rest of the work.
	/// </summary>
	public void UpgradeItem(ELEMENT_TYPE type){
		GachaItem elementItem = ElementsStore.instance.GetElement (type).GetComponent<GachaItem> ();
		elementItem.UpgradeItem (elementItem.level+1);
	}
	
	/// <summary>
	/// Chooses the table for the item's rarity and returns the first row whose level matches. It
	/// returns -1 when no row matches, so callers must treat a negative value as not found.
	/// </summary>
	public int GetCardAmountNeeded(GachaItem gachaItem){
		RARITY rarity = gachaItem.rarity;
		switch(rarity){
		case RARITY.COMMON:
			for(int i=0;i<commonCardsInfo.Length;i++){
				if(gachaItem.level.Equals(commonCardsInfo[i].level)){
					return commonCardsInfo[i].amountNeeded;
				}
			}
			break;
		case RARITY.RARE:
			for(int i=0;i<rareCardsInfo.Length;i++){
				if(gachaItem.level.Equals(rareCardsInfo[i].level)){
					return rareCardsInfo[i].amountNeeded;
				}
			}
			break;
		case RARITY.EPIC:
			for(int i=0;i<epicCardsInfo.Length;i++){
				if(gachaItem.level.Equals(epicCardsInfo[i].level)){
					return epicCardsInfo[i].amountNeeded;
				}
			}
			break;
		}
		return -1;
	}
	/// <summary>
	/// Reads the row at level-1 for the arrow type; for example LVL3 reads element 2. Any other
	/// arrow type returns an object with damage and amount left at 0.
	/// </summary>
	public ArrowUpgradeInfo GetArrowUpgrade(LEVELS level,Arrow.ARROW_TYPES arrowType){
		ArrowUpgradeInfo arrowUpgradeInfo = new ArrowUpgradeInfo ();
		switch(arrowType){
		case Arrow.ARROW_TYPES.ELEMENTAL:
			arrowUpgradeInfo.amount = arrowLevelsInfo[(int)level-1].amount;
			arrowUpgradeInfo.damage = arrowLevelsInfo[(int)level-1].damage;
			break;
		case Arrow.ARROW_TYPES.RADIUS:
			arrowUpgradeInfo.amount = areaLevelsInfo[(int)level-1].amount;
			arrowUpgradeInfo.damage = areaLevelsInfo[(int)level-1].damage;
			break;
		case Arrow.ARROW_TYPES.MULTIPLE:
			arrowUpgradeInfo.amount = multipleLevelsInfo[(int)level-1].amount;
			arrowUpgradeInfo.damage = multipleLevelsInfo[(int)level-1].damage;
			break;
		}
		return arrowUpgradeInfo;
	}
	/// <summary>
	/// Chooses the table from the item's previewElementType. The barricade returns resistance,
	/// while the others return damage. Any type not listed returns -1.
	/// </summary>
	public int GetTowerUpgrade(LEVELS level,ItemInfo itemInfo){
		switch(itemInfo.previewElementType){
		case ELEMENT_TYPE.TOWER_FIRE1:
			return fireTowerLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.TOWER_EXPLOSIVE1:
			return explosiveTowerLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.TOWER_ELECTRIC1:
			return electricTowerLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.TOWER_ICE1:
			return iceTowerLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.TOWER_POISON1:
			return poisonTowerLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.TOWER_STUN1:
			return stunTowerLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.STRATEGIC_BARRICADE:
			return barricadeLevelsInfo[(int)level-1].resistance;
		case ELEMENT_TYPE.STRATEGIC_EXPLOSIVE:
			return explosiveBarrelLevelsInfo[(int)level-1].damage;
		case ELEMENT_TYPE.STRATEGIC_MUSHROOM:
			return mushroomLevelsInfo[(int)level-1].damage;
		}
		return -1;
	}
	/// <summary>
	/// Every bow shares this single table, so only the level affects the result.
	/// </summary>
	public int GetBowUpgrade(LEVELS level){
		return bowLevelsInfo [(int)level - 1].damagePercentage;
	}
	/// <summary>
	/// Chooses the bracer table from previewElementType and returns its power at level-1. Any other
	/// type returns -1.
	/// </summary>
	public int GetBracerUpgrade(LEVELS level,ItemInfo itemInfo){
		switch(itemInfo.previewElementType){
		case ELEMENT_TYPE.BRACER_DARK_ELVEN:
			return darkElvenBracerLevelsInfo[(int)level-1].power;
		case ELEMENT_TYPE.BRACER_MITHRIL:
			return mithrilBracerLevelsInfo[(int)level-1].power;
		case ELEMENT_TYPE.BRACER_ELVEN:
			return elvenBracerLevelsInfo[(int)level-1].power;
		case ELEMENT_TYPE.BRACER_GOBLIN:
			return goblinBracerLevelsInfo[(int)level-1].power;
		case ELEMENT_TYPE.BRACER_DRAGON:
			return dragonBracerLevelsInfo[(int)level-1].power;
		case ELEMENT_TYPE.BRACER_ADAMANTIUM:
			return adamantiumBracerLevelsInfo[(int)level-1].power;
		case ELEMENT_TYPE.BRACER_VOODOO:
			return voodooBracerLevelsInfo[(int)level-1].power;
		}
		return -1;
	}
	/// <summary>
	/// Uses the same rarity table and level search as GetCardAmountNeeded but returns the gold
	/// cost. It returns -1 when no row matches.
	/// </summary>
	public int GetUpgradeCost(GachaItem gachaItem){
		RARITY rarity = gachaItem.rarity;
		switch(rarity){
		case RARITY.COMMON:
			for(int i=0;i<commonCardsInfo.Length;i++){
				if(gachaItem.level.Equals(commonCardsInfo[i].level)){
					return commonCardsInfo[i].goldNeeded;
				}
			}
			break;
		case RARITY.RARE:
			for(int i=0;i<rareCardsInfo.Length;i++){
				if(gachaItem.level.Equals(rareCardsInfo[i].level)){
					return rareCardsInfo[i].goldNeeded;
				}
			}
			break;
		case RARITY.EPIC:
			for(int i=0;i<epicCardsInfo.Length;i++){
				if(gachaItem.level.Equals(epicCardsInfo[i].level)){
					return epicCardsInfo[i].goldNeeded;
				}
			}
			break;
		}
		return -1;
	}
	
	//-------------------------------------------------------Generate rewards-------------------------------------------------------
	public void GenerateTutorialRewards(){
		// A fixed 100 gold and no gems, plus every item listed in the current tutorial definition.
		// It is credited straight away, and no extra reward is offered.
		goldReward = 100;
		gemsReward = 0;
		currentRewards.Clear ();
		extraReward = null;
		for(int i=0;i<TutorialManager.instance.tutorial.itemsReward.Length;i++){
			ItemReward itemReward = new ItemReward ();
			itemReward.element = ElementsStore.instance.GetElement(TutorialManager.instance.tutorial.itemsReward[i].item);
			itemReward.amount = TutorialManager.instance.tutorial.itemsReward[i].amount;
			currentRewards.Add(itemReward);
		}
		UpdateUserInfo ();
	}
	
	public void GenerateLevelRewards(){
		// Gold comes from the level, and at most one item is added. The level's item reward is
		// then reset to NO_ITEM, so a second call grants only the gold.
		goldReward = LevelManager.instance.currentGoldReward;
		gemsReward = 0;
		currentRewards.Clear ();
		extraReward = null;
		if(!LevelManager.instance.currentItemReward.item.Equals(ELEMENT_TYPE.NO_ITEM)){
			ItemReward itemReward = new ItemReward ();
			itemReward.element = ElementsStore.instance.GetElement(LevelManager.instance.currentItemReward.item);
			itemReward.amount = LevelManager.instance.currentItemReward.amount;
			currentRewards.Add(itemReward);
		}
		LevelManager.instance.currentItemReward.item = ELEMENT_TYPE.NO_ITEM;
		UpdateUserInfo ();
	}
	
	public void GenerateFreeChestRewards(){
		// The +1 makes the table's max reachable; for example gemsMin 2 and gemsMax 5 give 2, 3, 4
		// or 5. Only the free and skulls chests award gems.
		gemsReward = Random.Range (freeChestRewards.gemsMin, freeChestRewards.gemsMax + 1);
		goldReward = Random.Range (freeChestRewards.goldMin, freeChestRewards.goldMax + 1);
		GenerateItemRewards (freeChestRewards);
		GenerateExtraReward (freeChestRewards);
		UpdateUserInfo ();
	}
	public void GenerateSkullsChestRewards(){
		gemsReward = Random.Range (skullsChestRewards.gemsMin, skullsChestRewards.gemsMax + 1);
		goldReward = Random.Range (skullsChestRewards.goldMin, skullsChestRewards.goldMax + 1);
		GenerateItemRewards (skullsChestRewards);
		GenerateExtraReward (skullsChestRewards);
		UpdateUserInfo ();
	}
	public void GenerateWoodenChestRewards(bool shopChest){
		// Gems are always 0 here, whatever the table holds. When shopChest is true no extra reward
		// is rolled, so extraReward stays null from GenerateItemRewards.
		gemsReward = 0;
		goldReward = Random.Range (woodenChestRewards.goldMin, woodenChestRewards.goldMax + 1);
		GenerateItemRewards (woodenChestRewards);
		if(!shopChest){
			GenerateExtraReward (woodenChestRewards);
		}
		UpdateUserInfo ();
	}
	public void GenerateEpicChestRewards(bool shopChest){
		// Same steps as the wooden chest, but reading the epic table.
		gemsReward = 0;
		goldReward = Random.Range (epicChestRewards.goldMin, epicChestRewards.goldMax + 1);
		GenerateItemRewards (epicChestRewards);
		if(!shopChest){
			GenerateExtraReward (epicChestRewards);
		}
		UpdateUserInfo ();
	}
	public void GenerateMagicChestRewards(bool shopChest){
		// Same steps as the wooden chest, but reading the magic table.
		gemsReward = 0;
		goldReward = Random.Range (magicChestRewards.goldMin, magicChestRewards.goldMax + 1);
		GenerateItemRewards (magicChestRewards);
		if(!shopChest){
			GenerateExtraReward (magicChestRewards);
		}
		UpdateUserInfo ();
	}
	public void GenerateEvilChestRewards(bool shopChest){
		// Same steps as the wooden chest, but reading the evil table.
		gemsReward = 0;
		goldReward = Random.Range (evilChestRewards.goldMin, evilChestRewards.goldMax + 1);
		GenerateItemRewards (evilChestRewards);
		if(!shopChest){
			GenerateExtraReward (evilChestRewards);
		}
		UpdateUserInfo ();
	}
	
	/// <summary>
	/// Splits each reward type's total card count across a random number of slots, so the slots add
	/// up to the table total. Each slot amount is the even share plus or minus amountPerSlot/5,
	/// which is about 20 percent.
	/// </summary>
	private void GenerateItemRewards(RewardTable chestRewards){
		int slotCount;
		int variationPerc = 5;
		// Each call replaces the previous rewards. extraReward stays null unless
		// GenerateExtraReward runs next.
		currentRewards.Clear ();
		extraReward = null;
		
		for(int indexRewardType=0;indexRewardType<chestRewards.amount.Length;indexRewardType++){
			int totalAmount = chestRewards.amount[indexRewardType];
			int amountPerSlot = 0;
			int variationLimit = 0;
			switch(indexRewardType){
			case 0:
				// Worked case: amount 100 over 3 slots gives a share of 33 and a swing of 6, so
				// each roll falls in 27..39. Rolls of 39 and 35 leave 26. The last slot rolls 30,
				// which drives the total to -4, so that slot gets 26 and the slots add up to 39 +
				// 35 + 26 = 100.
				slotCount = Random.Range (chestRewards.slots[indexRewardType].min, chestRewards.slots[indexRewardType].max+1);
				amountPerSlot = (chestRewards.amount[indexRewardType]/slotCount);
				variationLimit = amountPerSlot/variationPerc;
				// The list must hold at least slotCount elements, because one element is taken per
				// slot.
				List<GameObject> unlockableArrows = ElementsStore.instance.GetUnlockableArrows(slotCount);
				for(int i=0;i<slotCount;i++){
					ItemReward itemReward = new ItemReward ();
					itemReward.element = unlockableArrows[i];
					// After an earlier slot has overdrawn and the total has been set to 0, each
					// later slot's roll is given back in full, so those slots get 0 cards.
					int amountRewarded = amountPerSlot + Random.Range(-variationLimit,variationLimit+1);
					totalAmount -= amountRewarded;
					// The last slot takes whatever remains, so the slot amounts add up to the
					// table total. A slot that overdraws the total gives back the excess at once,
					// and the total left is then zero.
					if(totalAmount<0 || i==slotCount-1){
						amountRewarded+= totalAmount;
						totalAmount = 0;
					}
					itemReward.amount = amountRewarded;
					currentRewards.Add(itemReward);
				}
				break;
			case 1:
				// Same split as the arrows case, applied to towers.
				slotCount = Random.Range (chestRewards.slots[indexRewardType].min, chestRewards.slots[indexRewardType].max+1);
				amountPerSlot = (chestRewards.amount[indexRewardType]/slotCount);
				variationLimit = amountPerSlot/variationPerc;
				List<GameObject> unlockableTowers = ElementsStore.instance.GetUnlockableTowers(slotCount);
				for(int i=0;i<slotCount;i++){
					ItemReward itemReward = new ItemReward ();
					itemReward.element = unlockableTowers[i];
					int amountRewarded = amountPerSlot + Random.Range(-variationLimit,variationLimit+1);
					totalAmount -= amountRewarded;
					if(totalAmount<0 || i==slotCount-1){
						amountRewarded+= totalAmount;
						totalAmount = 0;
					}
					itemReward.amount = amountRewarded;
					currentRewards.Add(itemReward);
				}
				break;
			case 2:
				// Each slot flips a coin between a bow and a bracer, since Random.Range(0,2)
				// returns 0 or 1. Both lists are fetched with slotCount entries because either one
				// may be read at any index i.
				slotCount = Random.Range (chestRewards.slots[indexRewardType].min, chestRewards.slots[indexRewardType].max+1);
				amountPerSlot = (chestRewards.amount[indexRewardType]/slotCount);
				variationLimit = amountPerSlot/variationPerc;
				List<GameObject> unlockableBows = ElementsStore.instance.GetUnlockableBows(slotCount);
				List<GameObject> unlockableBracers = ElementsStore.instance.GetUnlockableBracers(slotCount);
				for(int i=0;i<slotCount;i++){
					ItemReward itemReward = new ItemReward ();
					int amountRewarded = amountPerSlot + Random.Range(-variationLimit,variationLimit+1);
					totalAmount -= amountRewarded;
					if(totalAmount<0 || i==slotCount-1){
						amountRewarded+= totalAmount;
						totalAmount = 0;
					}
					itemReward.amount = amountRewarded;
					if(Random.Range (0,2).Equals(0)){
						itemReward.element = unlockableBows[i];
					}else{
						itemReward.element = unlockableBracers[i];
					}
					currentRewards.Add(itemReward);
				}
				break;
			}
		}	
	}
	
	private void GenerateExtraReward(RewardTable chestRewards){
		// The float Random.Range can return both 0 and 1. For example, with extraTowerPerc 0.2 and
		// extraBowPerc 0.3, a value up to 0.2 gives a tower and up to 0.5 gives a bow. Anything
		// above 0.5 falls through to a bracer, so that half needs no percentage of its own.
		float randomValue = Random.Range (0f,1f);

		ItemReward itemReward = new ItemReward ();
		if(randomValue<=chestRewards.extraTowerPerc){
			itemReward.element = ElementsStore.instance.GetUnlockableTowers(1)[0];
			itemReward.amount = chestRewards.extraTowerAmount;
			extraReward = itemReward;
		}else if(randomValue<=chestRewards.extraBowPerc + chestRewards.extraTowerPerc){
			itemReward.element = ElementsStore.instance.GetUnlockableBows(1)[0];
			itemReward.amount = chestRewards.extraBowAmount;
			extraReward = itemReward;
		}else{
			itemReward.element = ElementsStore.instance.GetUnlockableBracers(1)[0];
			itemReward.amount = chestRewards.extraBracerAmount;
			extraReward = itemReward;
		}
	}
	
	/// <summary>
	/// Credits gold and gems (either may be 0), adds each listed reward's cards to its GachaItem,
	/// and then refreshes game info. extraReward is not credited here.
	/// </summary>
	private void UpdateUserInfo(){
		UserManager.instance.ModifyGold (goldReward);
		UserManager.instance.ModifyGems (gemsReward);
		for(int i=0;i<currentRewards.Count;i++){
			currentRewards[i].element.GetComponent<GachaItem>().AddCards(currentRewards[i].amount);
		}
		GameManager.instance.UpdateGameInfo ();
	}
	
	/// <summary>
	/// Credits the extra reward on its own. It needs GenerateExtraReward to have run since the last
	/// reset, or extraReward is null.
	/// </summary>
	public void UpdateExtraReward(){
		extraReward.element.GetComponent<GachaItem>().AddCards(extraReward.amount);
		GameManager.instance.UpdateGameInfo ();
	}
	
	/// <summary>
	/// Raises the category counter, shows its badge with the new count, and always shows the total
	/// icon with the sum of all four counters.
	/// </summary>
	public void AddUpgradeableCard(ITEM_TYPES type){
		switch(type){
		case ITEM_TYPES.ARROWS:
			upgradeableArrows++;
			GUIManagerMenu.instance.inventoryPanelScript.canUpgradeArrows.SetActive(true);
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesArrows.text = upgradeableArrows.ToString();
			break;
		case ITEM_TYPES.TOWERS:
			upgradeableTowers++;
			GUIManagerMenu.instance.inventoryPanelScript.canUpgradeTowers.SetActive(true);
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesTowers.text = upgradeableTowers.ToString();
			break;
		case ITEM_TYPES.BOWS:
			upgradeableBows++;
			GUIManagerMenu.instance.inventoryPanelScript.canUpgradeBows.SetActive(true);
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesBows.text = upgradeableBows.ToString();
			break;
		case ITEM_TYPES.BRACERS:
			upgradeableBracers++;
			GUIManagerMenu.instance.inventoryPanelScript.canUpgradeBracers.SetActive(true);
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesBracers.text = upgradeableBracers.ToString();
			break;
		}
		int upgrades = upgradeableArrows + upgradeableTowers + upgradeableBows + upgradeableBracers;
		GUIManagerMenu.instance.canUpgradeIcon.SetActive (true);
		GUIManagerMenu.instance.amountUpgrades.text = upgrades.ToString ();
	}

	/// <summary>
	/// Lowers the category counter but holds it at 0, and hides its badge at 0. The total icon is
	/// hidden once all four counters add up to 0. For example, if towers goes from 1 to 0 and the
	/// others are 0, both badges disappear.
	/// </summary>
	public void RemoveUpgradeableCard(ITEM_TYPES type){
		switch(type){
		case ITEM_TYPES.ARROWS:
			upgradeableArrows--;
			if(upgradeableArrows<=0){
				upgradeableArrows = 0;
				GUIManagerMenu.instance.inventoryPanelScript.canUpgradeArrows.SetActive(false);
			}
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesArrows.text = upgradeableArrows.ToString();
			break;
		case ITEM_TYPES.TOWERS:
			upgradeableTowers--;
			if(upgradeableTowers<=0){
				upgradeableTowers = 0;
				GUIManagerMenu.instance.inventoryPanelScript.canUpgradeTowers.SetActive(false);
			}
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesTowers.text = upgradeableTowers.ToString();
			break;
		case ITEM_TYPES.BOWS:
			upgradeableBows--;
			if(upgradeableBows<=0){
				upgradeableBows = 0;
				GUIManagerMenu.instance.inventoryPanelScript.canUpgradeBows.SetActive(false);
			}
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesBows.text = upgradeableBows.ToString();
			break;
		case ITEM_TYPES.BRACERS:
			upgradeableBracers--;
			if(upgradeableBracers<=0){
				upgradeableBracers = 0;
				GUIManagerMenu.instance.inventoryPanelScript.canUpgradeBracers.SetActive(false);
			}
			GUIManagerMenu.instance.inventoryPanelScript.amountUpgradesBracers.text = upgradeableBracers.ToString();
			break;
		}
		int upgrades = upgradeableArrows + upgradeableTowers + upgradeableBows + upgradeableBracers;
		if(upgrades<=0){
			upgrades = 0;
			GUIManagerMenu.instance.canUpgradeIcon.SetActive (false);
		}
		GUIManagerMenu.instance.amountUpgrades.text = upgrades.ToString ();
	}
}
