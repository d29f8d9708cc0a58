/*
 * Serializable hit description holding an amount, where it came from and its element type. A
 * stored bow bonus can later be subtracted from the amount.
 */
using UnityEngine;

[System.Serializable]
public class Damage {
	public int damage = 10;

	public enum ORIGIN_DAMAGE { OTHER = 0, ARROW = 1};
	public enum DAMAGE_TYPE { NORMAL = 0, EXPLOSIVE = 1, FIRE = 2, ICE = 3, ELECTRIC = 4, STUN = 5, POISON = 6};

	public ORIGIN_DAMAGE originDamage;
	public DAMAGE_TYPE damageType;

	private int bonusForBow;

	public Damage() {

	}

	/// <summary>
	/// Copies amount, origin and type only, so a copy's bonusForBow stays 0.
	/// </summary>
	public Damage(Damage d) {
		damage = d.damage;
		originDamage = d.originDamage;
		damageType = d.damageType;
	}

	public void SetBonusForBow(int bonus) {
		bonusForBow = bonus;
	}

	public void DesactiveBowBonus() {
		// The stored bonus is not cleared, so each call subtracts it again.
		damage -= bonusForBow;
	}
}
