using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Yes/no dialog for buying what is missing: a title key, a question key and an amount (gold
/// bought with OpenBuyMore, gems paid with OpenBuyItem). The buy button runs the AddAction
/// action and the video button the AddVideoAction one. Each Open resets both buttons.
/// </summary>
public class BuyMorePanel : MonoBehaviour {
	public LocalizedAsset label;
	public LocalizedAsset question;
	public Text amount;
	public Image amountIcon;
	public Sprite goldSprite;
	public Sprite gemsSprite;
	public Button buyButton;
	public Button videoButton;
	public Button closeButton;

	void Awake() {
		closeButton.onClick.AddListener(GUIManagerMenu.instance.CloseBuyMore);
	}

	public void OpenBuyMore(string labelKey, string questionKey, int amount) {
		Open(labelKey, questionKey, amount, goldSprite);
	}

	public void OpenBuyItem(string labelKey, string questionKey, int amount) {
		Open(labelKey, questionKey, amount, gemsSprite);
	}

	void Open(string labelKey, string questionKey, int value, Sprite icon) {
		gameObject.SetActive(true);
		label.localizedKey = labelKey;
		label.UpdateText();
		question.localizedKey = questionKey;
		question.UpdateText();
		amount.text = value.ToString();
		amountIcon.sprite = icon;
		buyButton.onClick.RemoveAllListeners();
		buyButton.gameObject.SetActive(true);
		// The video offer shows only once a caller gives it an action.
		videoButton.onClick.RemoveAllListeners();
		videoButton.gameObject.SetActive(false);
	}

	public void AddAction(Action action) {
		buyButton.onClick.RemoveAllListeners();
		buyButton.onClick.AddListener(() => action());
	}

	/// <summary>
	/// withBuy false leaves the video as the only offer (a quest refresh has nothing to buy).
	/// </summary>
	public void AddVideoAction(Action action, bool withBuy = true) {
		videoButton.onClick.RemoveAllListeners();
		videoButton.onClick.AddListener(() => action());
		videoButton.gameObject.SetActive(true);
		buyButton.gameObject.SetActive(withBuy);
	}
}
