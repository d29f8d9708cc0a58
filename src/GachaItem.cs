/*
 * Card-collection item with a rarity, a level and a card count. Cards accumulate until the count
 * reaches the amount needed for the next upgrade, and subclasses then spend them.
 */
using UnityEngine;
[System.Serializable]
public class GachaItem : MonoBehaviour {

	public GachaManager.RARITY rarity;
	public GachaManager.LEVELS level;
	public GachaManager.CardAmountInfo amountInfo;

	/// <summary>
	/// The base version only reports the upgrade to analytics; subclasses override it to apply the
	/// level change.
	/// </summary>
	public virtual void UpgradeItem(GachaManager.LEVELS lvl) {
		AnalyticsManager.instance.ItemUpgraded ();
	}

	//Public
	public virtual void SetValues(GameData.ItemGacha itemGacha) {
		// Rarity is not taken from saved data; it keeps its serialized value.
		level = itemGacha.level;
		amountInfo = itemGacha.amountInfo;
	}

	public virtual void AddCards(int amount) {
		amountInfo.amount += amount;
	}

	protected void RemoveCards() {
		// Spends one upgrade's cost, e.g. 12 held with 10 needed leaves 2.
		amountInfo.amount -= amountInfo.amountNeeded;
	}

	public bool CanUpgrade() {
		return amountInfo.amount >= amountInfo.amountNeeded;
	}
}
