/*
 * Ties a strategic placeable object to the gacha card system. Gaining cards unlocks the element on
 * the first card and flags the item as upgradeable when the count crosses the requirement.
 * Upgrading writes the level's stat into barricade resistance, explosive damage or mushroom
 * damage, depending on the object's type, and SetValues reapplies that stat from saved data. Every
 * entry point fetches any missing component reference itself, so none of them depends on Awake
 * having run first. The TOWERS upgradeable counter is raised and lowered so that it follows
 * whether this item holds enough cards.
 */
using UnityEngine;

[RequireComponent (typeof(StrategicObject))]
public class StrategicUpgrade : GachaItem {
	private StrategicObject strategicScript;
	private ItemInfo itemInfo;
	private BarricadeLogic barricadeSettings;
	private ExplosiveBarrelLogic explosiveSettings;
	private MushroomLogic mushroomSettings;

	void Awake() {
		if (strategicScript == null) {
			strategicScript = GetComponent<StrategicObject>();
		}
		if (itemInfo == null) {
			itemInfo = GetComponent<ItemInfo>();
		}
		if (barricadeSettings == null) {
			barricadeSettings = GetComponent<BarricadeLogic>();
		}
		if (explosiveSettings == null) {
			explosiveSettings = GetComponent<ExplosiveBarrelLogic>();
		}
		if (mushroomSettings == null) {
			mushroomSettings = GetComponent<MushroomLogic>();
		}
	}

	public override void AddCards(int amount) {
		if (strategicScript == null) {
			strategicScript = GetComponent<StrategicObject>();
		}
		// A count of zero before adding means this is the first card, so the element is unlocked
		// in the store.
		if (amountInfo.amount == 0) {
			ElementsStore.instance.UnlockElement (strategicScript.type);
		}

		// The counter rises only on the crossing. For example, holding 3 with 5 needed and adding
		// 2 reaches 5 and counts; adding more while already at 5 does not count again.
		if(amountInfo.amount < amountInfo.amountNeeded && amountInfo.amount + amount >= amountInfo.amountNeeded) {
			GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.TOWERS);
		}

		base.AddCards(amount);
	}

	public override void UpgradeItem(GachaManager.LEVELS lvl) {
		if (strategicScript == null) {
			strategicScript = GetComponent<StrategicObject>();
		}
		if (itemInfo == null) {
			itemInfo = GetComponent<ItemInfo>();
		}
		if (barricadeSettings == null) {
			barricadeSettings = GetComponent<BarricadeLogic>();
		}
		if (explosiveSettings == null) {
			explosiveSettings = GetComponent<ExplosiveBarrelLogic>();
		}
		if (mushroomSettings == null) {
			mushroomSettings = GetComponent<MushroomLogic>();
		}
	
		// The name is built from level before the upgrade, because level is assigned lvl only
		// further down.
		PersistentDataObject.instance.SetString(STRING_PARAMS.itemType,"TORRE");
		PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, level.ToString() + '-' + strategicScript.type );

		// The base upgrade runs before the stat is written and receives the new lvl.
		base.UpgradeItem (lvl);

		// Any type other than these three strategic cases leaves every stat unchanged.
		switch (strategicScript.type) {
			case ELEMENT_TYPE.STRATEGIC_BARRICADE:
				barricadeSettings.resistance = GachaManager.instance.GetTowerUpgrade (lvl, itemInfo);
				break;

			case ELEMENT_TYPE.STRATEGIC_EXPLOSIVE:
				explosiveSettings.damage.damage = GachaManager.instance.GetTowerUpgrade (lvl, itemInfo);
				break;

			case ELEMENT_TYPE.STRATEGIC_MUSHROOM:
				mushroomSettings.damage.damage = GachaManager.instance.GetTowerUpgrade (lvl, itemInfo);
				break;
		}

		level = lvl;

		// After the spent cards are removed, the requirement is recomputed for the new level. If
		// the remaining cards fall short, the counter is lowered, mirroring the raise in AddCards.
		RemoveCards ();
		amountInfo.amountNeeded = GachaManager.instance.GetCardAmountNeeded (this);
		if(amountInfo.amount < amountInfo.amountNeeded) {
			GachaManager.instance.RemoveUpgradeableCard(GachaManager.ITEM_TYPES.TOWERS);
		}
	}

	public override void SetValues (GameData.ItemGacha itemGacha) {
		base.SetValues (itemGacha);

		// Checked after base.SetValues so it sees the loaded amount and requirement. It raises the
		// counter whenever the loaded amount already meets the requirement.
		if (amountInfo.amount >= amountInfo.amountNeeded) {
			GachaManager.instance.AddUpgradeableCard (GachaManager.ITEM_TYPES.TOWERS);
		}

		if (strategicScript == null) {
			strategicScript = GetComponent<StrategicObject>();
		}
		if (itemInfo == null) {
			itemInfo = GetComponent<ItemInfo>();
		}
		if (barricadeSettings == null) {
			barricadeSettings = GetComponent<BarricadeLogic>();
		}
		if (explosiveSettings == null) {
			explosiveSettings = GetComponent<ExplosiveBarrelLogic>();
		}
		if (mushroomSettings == null) {
			mushroomSettings = GetComponent<MushroomLogic>();
		}

		// Stats come from the saved level in itemGacha, not from the level field.
		switch (strategicScript.type) {
		case ELEMENT_TYPE.STRATEGIC_BARRICADE:
			barricadeSettings.resistance = GachaManager.instance.GetTowerUpgrade (itemGacha.level, itemInfo);
			break;

		case ELEMENT_TYPE.STRATEGIC_EXPLOSIVE:
			explosiveSettings.damage.damage = GachaManager.instance.GetTowerUpgrade (itemGacha.level, itemInfo);
			break;

		case ELEMENT_TYPE.STRATEGIC_MUSHROOM:
			mushroomSettings.damage.damage = GachaManager.instance.GetTowerUpgrade (itemGacha.level, itemInfo);
			break;
		}
	}
}
