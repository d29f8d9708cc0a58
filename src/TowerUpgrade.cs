using UnityEngine;

/// <summary>
/// Applies card upgrades to a tower: the level-scaled damage from GachaManager goes onto its
/// TowerAttack.
/// </summary>
[RequireComponent(typeof(Towers))]
public class TowerUpgrade : GachaItem {
	private Towers towerScript;
	private ItemInfo itemInfo;
	private TowerAttack towerAttack;

	void Awake() {
		GetScripts();
	}

	/// <summary>
	/// Fetched again where used, because this may run before Awake, for example on an inactive
	/// object.
	/// </summary>
	void GetScripts() {
		if (towerScript == null) {
			towerScript = GetComponent<Towers>();
		}
		if (itemInfo == null) {
			itemInfo = GetComponent<ItemInfo>();
		}
		if (towerAttack == null) {
			towerAttack = GetComponent<TowerAttack>();
		}
	}

	public override void AddCards(int amount) {
		GetScripts();
		// The first card unlocks the tower in the store.
		if (amountInfo.amount == 0) {
			ElementsStore.instance.UnlockElement(towerScript.type);
		}

		// Counted once, on the addition that crosses amountNeeded.
		if (amountInfo.amount < amountInfo.amountNeeded && amountInfo.amount + amount >= amountInfo.amountNeeded) {
			GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.TOWERS);
		}

		base.AddCards(amount);
	}

	public override void UpgradeItem(GachaManager.LEVELS lvl) {
		GetScripts();

		PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "TORRE");
		// Uses level before it is overwritten below, so the stored name carries the previous level.
		PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, level.ToString() + "-" + towerAttack.damage.damageType);

		base.UpgradeItem(lvl);

		towerAttack.damage.damage = GachaManager.instance.GetTowerUpgrade(lvl, itemInfo);
		level = lvl;

		RemoveCards();
		amountInfo.amountNeeded = GachaManager.instance.GetCardAmountNeeded(this);
		if (amountInfo.amount < amountInfo.amountNeeded) {
			GachaManager.instance.RemoveUpgradeableCard(GachaManager.ITEM_TYPES.TOWERS);
		}
	}

	public override void SetValues(GameData.ItemGacha itemGacha) {
		base.SetValues(itemGacha);

		if (amountInfo.amount >= amountInfo.amountNeeded) {
			GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.TOWERS);
		}

		GetScripts();
		towerAttack.damage.damage = GachaManager.instance.GetTowerUpgrade(itemGacha.level, itemInfo);
	}
}
