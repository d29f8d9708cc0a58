/*
 * Drives a four-tab item screen for arrows, towers, bows and bracers, with a detail panel for each
 * tab that can buy upgrades. Awake wires the back button and calls LinkObjects, which caches the
 * child widgets of every item button in per-tab arrays indexed like the buttons; those caches must
 * exist before any tab is drawn. OnEnable closes all detail panels and draws tab 0. Each tab
 * change hides every item button, restyles the tab buttons and rebuilds itemsStore from
 * ElementsStore, so click handlers can look items up by index. Opening a detail panel fills it
 * from the item's components and GachaManager data and binds an upgrade button, whose handler
 * spends gold or gems, redraws the tab and refreshes the panel in place.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Every handler here goes through singleton instances (SoundManager, GUIManagerMenu,
/// TutorialManager, ElementsStore, UserManager, GachaManager, PersistentDataObject,
/// AnalyticsManager), so those must be set up before this component's Awake and OnEnable run.
/// </summary>
public class InventoryPanel : MonoBehaviour {

	/// <summary>
	/// Used as the disabled tint of item buttons in CANUNLOCK state, while lockedColor below tints
	/// LOCKED buttons. Both only show because GetItems makes those buttons non-interactable, so
	/// Unity draws them with the disabled colour.
	/// </summary>
	public Color notFoundColor;
	public Color lockedColor;

	[Header("Tabs")]
	public Button arrowsButton;
	public GameObject canUpgradeArrows;
	public Text amountUpgradesArrows;
	public Button towersButton;
	public GameObject canUpgradeTowers;
	public Text amountUpgradesTowers;
	public Button bowsButton;
	public GameObject canUpgradeBows;
	public Text amountUpgradesBows;
	public Button bracersButton;
	public GameObject canUpgradeBracers;
	public Text amountUpgradesBracers;
	/// <summary>
	/// Each tab label has a Normal and a Down anchor. UpdateButtons copies the Down anchor's world
	/// position onto the selected tab's label and the Normal position onto the others.
	/// </summary>
	public Transform arrowsText;
	public Transform arrowsNormal;
	public Transform arrowsDown;
	public Transform towersText;
	public Transform towersNormal;
	public Transform towersDown;
	public Transform bowsText;
	public Transform bowsNormal;
	public Transform bowsDown;
	public Transform bracersText;
	public Transform bracersNormal;
	public Transform bracersDown;

	[Header("")]
	public Button[] arrowsButtons;
	public Button[] towersButtons;
	public Button[] bowsButtons;
	public Button[] bracersButtons;
	/// <summary>
	/// Widget caches filled by LinkObjects from each button's children. Every cache has the same
	/// length and index order as its button array, so index i of any cache belongs to button i.
	/// </summary>
	private Text[] arrowsLevel;
	private Text[] towersLevel;
	private Text[] bowsLevel;
	private Text[] bracersLevel;
	private GameObject[] arrowsLocked;
	private GameObject[] towersLocked;
	private GameObject[] bowsLocked;
	private GameObject[] bracersLocked;
	private GameObject[] arrowsProgress;
	private GameObject[] towersProgress;
	private GameObject[] bowsProgress;
	private GameObject[] bracersProgress;
	private Image[] arrowsFill;
	private Image[] towersFill;
	private Image[] bowsFill;
	private Image[] bracersFill;
	private Image[] arrowsUpdate;
	private Image[] towersUpdate;
	private Image[] bowsUpdate;
	private Image[] bracersUpdate;
	private LocalizedAsset[] arrowsGachaInfo;
	private LocalizedAsset[] towersGachaInfo;
	private LocalizedAsset[] bowsGachaInfo;
	private LocalizedAsset[] bracersGachaInfo;
	private Text[] arrowsGachaText;
	private Text[] towersGachaText;
	private Text[] bowsGachaText;
	private Text[] bracersGachaText;

	[Header("")]
	public Button backButton;
	/// <summary>
	/// fullSprite and notFullSprite skin the progress fill bars, in the grid and in the detail
	/// panels. canUpgradeSprite and cannotUpgradeSprite go on the detail panels' upgrade buttons.
	/// </summary>
	public Sprite fullSprite;
	public Sprite notFullSprite;
	public Sprite canUpgradeSprite;
	public Sprite cannotUpgradeSprite;

	[Header("Selected Arrow Panel")]
	public GameObject selectedArrowPanel;
	public Image selectedArrowIcon;
	public GameObject selectedArrowProgress;
	public Image selectedArrowFillProgress;
	public Text selectedArrowGachaInfo;
	public Button selectedArrowUpgradeButton;
	public Text selectedArrowCost;
	public LocalizedAsset selectedArrowName;
	public Text selectedArrowLevel;
	public GameObject selectedArrowDamageTimePanel;
	public Text selectedArrowAmount;
	public Text selectedArrowAmountImprove;
	public LocalizedAsset selectedArrowDamageText;
	public Text selectedArrowDamage;
	public Text selectedArrowDamageImprove;
	public Text selectedArrowDamageTime;
	public Text selectedArrowDamageTimeImprove;

	[Header("Selected Tower Panel")]
	public GameObject selectedTowerPanel;
	public Image selectedTowerIcon;
	public Image selectedTowerFillProgress;
	public Text selectedTowerGachaInfo;
	public Button selectedTowerUpgradeButton;
	public Text selectedTowerCost;
	public LocalizedAsset selectedTowerName;
	public Text selectedTowerLevel;
	public GameObject selectedTowerDamageTimePanel;
	public LocalizedAsset selectedTowerDamageLabel;
	public Text selectedTowerDamage;
	public Text selectedTowerDamageImprove;
	public Text selectedTowerDamageTime;
	public Text selectedTowerDamageTimeImprove;

	[Header("Selected Bow Panel")]
	public GameObject selectedBowPanel;
	public Image selectedBowIcon;
	public GameObject selectedBowProgress;
	public Image selectedBowFillProgress;
	public Text selectedBowGachaInfo;
	public Button selectedBowUpgradeButton;
	public Text selectedBowCost;
	public LocalizedAsset selectedBowName;
	public Text selectedBowLevel;
	public Text selectedBowDamage;
	public Text selectedBowDamageImprove;
	public LocalizedAsset selectedBowPassive;

	[Header("Selected Bracer Panel")]
	public GameObject selectedBracerPanel;
	public Image selectedBracerIcon;
	public GameObject selectedBracerProgress;
	public Image selectedBracerFillProgress;
	public Text selectedBracerGachaInfo;
	public Button selectedBracerUpgradeButton;
	public Text selectedBracerCost;
	public LocalizedAsset selectedBracerName;
	public Text selectedBracerLevel;
	public LocalizedAsset selectedBracerPowerLabel;
	public Text selectedBracerPower;
	public Text selectedBracerPowerImprove;
	public LocalizedAsset selectedBracerAbility;

	/// <summary>
	/// Entries of the tab currently shown, rebuilt by GetItems. Click handlers capture an index
	/// into this list rather than the element, so they read the list as it is when clicked; it must
	/// match the visible tab at that time.
	/// </summary>
	private List<StoreElement> itemsStore;

	[Header("Transitions")]
	public Transform normalPos;
	public Transform downPos;

	[Header("Sounds")]
	public AudioClip selectItemSound;
	public AudioClip changeTabSound;
	public AudioClip upgradeItemSound;

	void Awake () {
		// Added once here, since Awake runs once per object. Besides returning to the main panel,
		// it advances the tutorial from STEP25 to STEP26, recording an FTUE step and an analytics
		// event first.
		backButton.onClick.AddListener(delegate { 
			SoundManager.instance.PlayClip(GUIManagerMenu.instance.backSound);
			GUIManagerMenu.instance.OpenMainPanel(true);
			GUIManagerMenu.instance.HideInventoryPanel();

			if(TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP25)){
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBack_2);
				AnalyticsManager.instance.FtueStepEvent();
				TutorialManager.instance.FinishStep();
				TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP26);
			}

		});
		// Must exist before OnEnable, which for an object active at load runs right after Awake
		// and draws a tab through GetItems.
		itemsStore = new List<StoreElement>();
		LinkObjects();
	}

	/// <summary>
	/// Expects every item button to have children named LevelFrame (holding Text), Progress
	/// (holding Fill, UpdateIcon and GachaInfo) and Locked. Transform.Find returns null for a
	/// missing child, so the chained calls throw on a button laid out differently.
	/// </summary>
	public void LinkObjects(){
		arrowsLevel = new Text[arrowsButtons.Length];
		arrowsProgress = new GameObject[arrowsButtons.Length];
		arrowsFill = new Image[arrowsButtons.Length];
		arrowsUpdate = new Image[arrowsButtons.Length];
		arrowsGachaInfo = new LocalizedAsset[arrowsButtons.Length];
		arrowsGachaText = new Text[arrowsButtons.Length];
		arrowsLocked = new GameObject[arrowsButtons.Length];
		for (int i = 0; i < arrowsButtons.Length; i++) {
			// LevelFrame is the text's parent; GetItems toggles it through transform.parent to
			// show or hide the whole level badge.
			arrowsLevel[i] = arrowsButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
			arrowsProgress[i] = arrowsButtons[i].transform.Find("Progress").gameObject;
			arrowsFill[i] = arrowsProgress[i].transform.Find("Fill").GetComponent<Image>();
			arrowsUpdate[i] = arrowsProgress[i].transform.Find("UpdateIcon").GetComponent<Image>();
			arrowsGachaInfo[i] = arrowsProgress[i].transform.Find("GachaInfo").GetComponent<LocalizedAsset>();
			// GachaInfo must carry both a LocalizedAsset and a Text; GetItems writes the
			// "amount/needed" count straight into this Text.
			arrowsGachaText[i] = arrowsGachaInfo[i].GetComponent<Text>();
			arrowsLocked[i] = arrowsButtons[i].transform.Find("Locked").gameObject;
		}
		towersLevel = new Text[towersButtons.Length];
		towersProgress = new GameObject[towersButtons.Length];
		towersFill = new Image[towersButtons.Length];
		towersUpdate = new Image[towersButtons.Length];
		towersGachaInfo = new LocalizedAsset[towersButtons.Length];
		towersGachaText = new Text[towersButtons.Length];
		towersLocked = new GameObject[towersButtons.Length];
		for (int i = 0; i < towersButtons.Length; i++) {
			towersLevel[i] = towersButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
			towersProgress[i] = towersButtons[i].transform.Find("Progress").gameObject;
			towersFill[i] = towersProgress[i].transform.Find("Fill").GetComponent<Image>();
			towersUpdate[i] = towersProgress[i].transform.Find("UpdateIcon").GetComponent<Image>();
			towersGachaInfo[i] = towersProgress[i].transform.Find("GachaInfo").GetComponent<LocalizedAsset>();
			towersGachaText[i] = towersGachaInfo[i].GetComponent<Text>();
			towersLocked[i] = towersButtons[i].transform.Find("Locked").gameObject;
		}
		bowsLevel = new Text[bowsButtons.Length];
		bowsProgress = new GameObject[bowsButtons.Length];
		bowsFill = new Image[bowsButtons.Length];
		bowsUpdate = new Image[bowsButtons.Length];
		bowsGachaInfo = new LocalizedAsset[bowsButtons.Length];
		bowsGachaText = new Text[bowsButtons.Length];
		bowsLocked = new GameObject[bowsButtons.Length];
		// bowsLevel was just sized from bowsButtons, so this bound equals bowsButtons.Length, as
		// in the other loops.
		for (int i = 0; i < bowsLevel.Length; i++) {
			bowsLevel[i] = bowsButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
			bowsProgress[i] = bowsButtons[i].transform.Find("Progress").gameObject;
			bowsFill[i] = bowsProgress[i].transform.Find("Fill").GetComponent<Image>();
			bowsUpdate[i] = bowsProgress[i].transform.Find("UpdateIcon").GetComponent<Image>();
			bowsGachaInfo[i] = bowsProgress[i].transform.Find("GachaInfo").GetComponent<LocalizedAsset>();
			bowsGachaText[i] = bowsGachaInfo[i].GetComponent<Text>();
			bowsLocked[i] = bowsButtons[i].transform.Find("Locked").gameObject;
		}
		bracersLevel = new Text[bracersButtons.Length];
		bracersProgress = new GameObject[bracersButtons.Length];
		bracersFill = new Image[bracersButtons.Length];
		bracersUpdate = new Image[bracersButtons.Length];
		bracersGachaInfo = new LocalizedAsset[bracersButtons.Length];
		bracersGachaText = new Text[bracersButtons.Length];
		bracersLocked = new GameObject[bracersButtons.Length];
		for (int i = 0; i < bracersLevel.Length; i++) {
			bracersLevel[i] = bracersButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
			bracersProgress[i] = bracersButtons[i].transform.Find("Progress").gameObject;
			bracersFill[i] = bracersProgress[i].transform.Find("Fill").GetComponent<Image>();
			bracersUpdate[i] = bracersProgress[i].transform.Find("UpdateIcon").GetComponent<Image>();
			bracersGachaInfo[i] = bracersProgress[i].transform.Find("GachaInfo").GetComponent<LocalizedAsset>();
			bracersGachaText[i] = bracersGachaInfo[i].GetComponent<Text>();
			bracersLocked[i] = bracersButtons[i].transform.Find("Locked").gameObject;
		}
	}

	/// <summary>
	/// Closes every detail panel without sound before showing the arrows tab. Each close starts a
	/// slide to downPos and deactivates the panel when the slide ends. Because CloseSelectedArrow
	/// checks the tutorial, enabling this screen while on STEP24 also advances it to STEP25.
	/// </summary>
	void OnEnable(){
		CloseSelectedArrow(false);
		CloseSelectedTower(false);
		CloseSelectedBow(false);
		CloseSelectedBracer(false);
		ChangeTab(0);
	}

	/// <summary>
	/// Entry point for the tab buttons. It stores a per-tab GUI interaction string and reports it
	/// through AnalyticsManager.UseGUI before switching. Any index other than 0, 1 or 2 is logged
	/// as the bracers tab. OnEnable calls ChangeTab directly, so opening the screen is not logged.
	/// </summary>
	public void ChangeTabAction(int index){
		if(index == 0){
			PersistentDataObject.instance.SetString (STRING_PARAMS.guiInteractor, "cambia_inventario_flecha");
		}else if(index == 1){
			PersistentDataObject.instance.SetString (STRING_PARAMS.guiInteractor, "cambia_inventario_torre");
		}else if(index == 2){
			PersistentDataObject.instance.SetString (STRING_PARAMS.guiInteractor, "cambia_inventario_arco");
		}else{
			PersistentDataObject.instance.SetString (STRING_PARAMS.guiInteractor, "cambia_inventario_brazal");
		}
		AnalyticsManager.instance.UseGUI ();
		ChangeTab(index);
	}

	/// <summary>
	/// ResetItems must run before GetItems: it hides every tab's buttons, and GetItems then
	/// reactivates only the chosen tab's, so no button from the previous tab stays visible.
	/// </summary>
	private void ChangeTab(int index){
		ResetItems();
		SoundManager.instance.PlayClip(changeTabSound);
		UpdateButtons (index);
		GetItems (index);
	}

	/// <summary>
	/// All four tabs are first reset to interactable and Normal position. Then only the selected
	/// one is disabled and lowered. Any index above 2 falls to bracers, matching the else branch of
	/// GetItems.
	/// </summary>
	private void UpdateButtons(int index){
		arrowsButton.interactable = true;
		towersButton.interactable = true;
		bowsButton.interactable = true;
		bracersButton.interactable = true;
		arrowsText.position = arrowsNormal.position;
		towersText.position = towersNormal.position;
		bowsText.position = bowsNormal.position;
		bracersText.position = bracersNormal.position;
		if (index == 0) {
			arrowsButton.interactable = false;
			arrowsText.position = arrowsDown.position;
		} else if(index == 1){
			towersButton.interactable = false;
			towersText.position = towersDown.position;
		} else if(index == 2){
			bowsButton.interactable = false;
			bowsText.position = bowsDown.position;
		} else {
			bracersButton.interactable = false;
			bracersText.position = bracersDown.position;
		}
	}

	private void ResetItems(){
		for (int i = 0; i < arrowsButtons.Length; i++) {
			arrowsButtons[i].gameObject.SetActive (false);
		}
		for (int i = 0; i < towersButtons.Length; i++) {
			towersButtons[i].gameObject.SetActive (false);
		}
		for (int i = 0; i < bowsButtons.Length; i++) {
			bowsButtons[i].gameObject.SetActive (false);
		}
		for (int i = 0; i < bracersButtons.Length; i++) {
			bracersButtons[i].gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Index 0 draws arrows, 1 towers, 2 bows and anything else bracers. For arrows, bows and
	/// bracers, entry 0 is a default item with no level that opens its panel with isDefault; towers
	/// have no such entry. Other entries branch on state: LOCKED and CANUNLOCK disable the button
	/// and hide the progress, with a lock overlay only for LOCKED. Any other state gets a click
	/// handler, a fill bar and a level badge.
	/// </summary>
	private void GetItems(int index){
		// Cleared so that itemsStore[i] lines up with button i of the newly drawn tab.
		itemsStore.Clear ();
		if(index == 0){
			// ARROWS
			for (int i = 0; i < ElementsStore.instance.arrows.Length; i++) {
				arrowsButtons[i].gameObject.SetActive(true);
				itemsStore.Add(ElementsStore.instance.arrows[i]);
				arrowsButtons[i].image.sprite = itemsStore[i].element.GetComponent<ItemInfo>().gameIcon;
				// GetItems runs again after every upgrade. Without this, each redraw would add
				// another listener and one click would open the panel several times.
				arrowsButtons [i].onClick.RemoveAllListeners ();
				arrowsLocked [i].SetActive (false);
				// Reset before the state check, because buttons keep their overlay and
				// interactable state from the previous draw.
				arrowsButtons [i].interactable = true;
				if (i > 0) {
					GachaItem auxGachaItem = itemsStore [i].element.GetComponent<GachaItem> ();
					arrowsLevel [i].text = auxGachaItem.level.ToString();
					arrowsProgress [i].SetActive (true);
					if (itemsStore [i].state.Equals (ELEMENT_STATE.LOCKED)) {
						// ColorBlock is a struct, so the copy is edited and then assigned back;
						// editing colors in place would not compile.
						ColorBlock auxCb = arrowsButtons[i].colors;
						auxCb.disabledColor = lockedColor;
						arrowsButtons[i].colors = auxCb;
						arrowsLocked [i].SetActive (true);
						arrowsButtons [i].interactable = false;
						arrowsUpdate [i].gameObject.SetActive (false);
						arrowsFill [i].gameObject.SetActive (false);
						arrowsLevel [i].transform.parent.gameObject.SetActive (false);
						arrowsProgress [i].SetActive (false);
					} else if (itemsStore [i].state.Equals (ELEMENT_STATE.CANUNLOCK)) {
						ColorBlock auxCb = arrowsButtons[i].colors;
						auxCb.disabledColor = notFoundColor;
						arrowsButtons[i].colors = auxCb;
						arrowsLocked [i].SetActive (false);
						arrowsButtons [i].interactable = false;
						arrowsUpdate [i].gameObject.SetActive (false);
						arrowsFill [i].gameObject.SetActive (false);
						arrowsLevel [i].transform.parent.gameObject.SetActive (false);
						arrowsProgress [i].SetActive (false);
					} else {
						// A copy of the loop variable for the closure. A for loop has a single i
						// shared by all iterations, so handlers capturing i would all see its
						// final value.
						int itemIndex = i;
						arrowsButtons [i].onClick.AddListener (
							delegate {
								// Before the tutorial is done, a click opens the panel only for
								// item 1 while on STEP22. It first records two FTUE steps and
								// moves the tutorial to STEP23. Every other case during the
								// tutorial only logs or does nothing.
								if (!GameManager.instance.tutorialDone) {
									if(itemIndex == 1 && !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP24)){
										Utils.Log("FLECHA FUEGO");
										if(TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP22)){
											PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaObjeto);
											AnalyticsManager.instance.FtueStepEvent();
											PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CargaPantallaUpgrade);
											AnalyticsManager.instance.FtueStepEvent();
											TutorialManager.instance.FinishStep();
											TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP23);
											OpenSelectedArrow (itemsStore [itemIndex]);
										}
									}else{
										Utils.Log("OTRA FLECHA");
									}
								} else {
									OpenSelectedArrow (itemsStore [itemIndex]);
								}
							}
						);
						arrowsUpdate [i].gameObject.SetActive (true);
						arrowsFill [i].gameObject.SetActive (true);
						// Casting to float avoids integer division; for example, 3 of 10 gives 0.3
						// instead of 0. Image clamps fillAmount to 0..1, so 12 of 10 shows a full
						// bar.
						arrowsFill [i].fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
						// The grid picks the sprite through GachaItem.CanUpgrade, while the detail
						// panels compare amount with amountNeeded directly.
						if (auxGachaItem.CanUpgrade ()) {
							arrowsFill [i].sprite = fullSprite;
						} else {
							arrowsFill [i].sprite = notFullSprite;
						}
						arrowsGachaText [i].text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
						arrowsLevel [i].transform.parent.gameObject.SetActive (true);
					}
				} else {
					// The default arrow has an empty level. Its click opens the panel in isDefault
					// mode only once the tutorial is done; before that the click is ignored.
					arrowsLevel [i].text = string.Empty;
					int itemIndex = i;
					arrowsButtons [i].onClick.AddListener (
						delegate {
							if (GameManager.instance.tutorialDone) {
								OpenSelectedArrow (itemsStore [itemIndex], true);
							}
						}
					);
				}
			}
		}else if(index == 1){
			// TOWERS
			for (int i = 0; i < ElementsStore.instance.towersStrategics.Length; i++) {
				towersButtons [i].gameObject.SetActive (true);
				itemsStore.Add (ElementsStore.instance.towersStrategics [i]);
				towersButtons [i].image.sprite = itemsStore [i].element.GetComponent<ItemInfo> ().gameIcon;
				towersButtons [i].onClick.RemoveAllListeners ();
				towersLocked [i].SetActive (false);
				// Unlike the other tabs, every tower entry, including index 0, is read as a
				// GachaItem. Progress is activated before the state check and then hidden again
				// for LOCKED and CANUNLOCK.
				towersProgress [i].SetActive (true);
				towersButtons [i].interactable = true;

				GachaItem auxGachaItem = itemsStore [i].element.GetComponent<GachaItem> ();
				towersLevel [i].text = auxGachaItem.level.ToString ();
				if (itemsStore [i].state.Equals (ELEMENT_STATE.LOCKED)) {
					ColorBlock auxCb = towersButtons[i].colors;
					auxCb.disabledColor = lockedColor;
					towersButtons[i].colors = auxCb;
					towersLocked [i].SetActive (true);
					towersButtons [i].interactable = false;
					towersUpdate [i].gameObject.SetActive (false);
					towersFill [i].gameObject.SetActive (false);
					towersLevel [i].transform.parent.gameObject.SetActive (false);
					towersProgress [i].SetActive (false);
				} else if (itemsStore [i].state.Equals (ELEMENT_STATE.CANUNLOCK)) {
					ColorBlock auxCb = towersButtons[i].colors;
					auxCb.disabledColor = notFoundColor;
					towersButtons[i].colors = auxCb;
					towersLocked [i].SetActive (false);
					towersButtons [i].interactable = false;
					towersUpdate [i].gameObject.SetActive (false);
					towersFill [i].gameObject.SetActive (false);
					towersLevel [i].transform.parent.gameObject.SetActive (false);
					towersProgress [i].SetActive (false);
				} else {
					int itemIndex = i;
					towersButtons [i].onClick.AddListener (
						delegate {
							OpenSelectedTower (itemsStore [itemIndex]);
						}
					);
					towersUpdate [i].gameObject.SetActive (true);
					towersFill [i].gameObject.SetActive (true);
					towersFill [i].fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
					if (auxGachaItem.CanUpgrade ()) {
						towersFill [i].sprite = fullSprite;
					} else {
						towersFill [i].sprite = notFullSprite;
					}
					towersGachaText [i].text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
					towersLevel [i].transform.parent.gameObject.SetActive (true);
				}
			}
		}else if(index == 2){
			// BOWS
			for (int i = 0; i < ElementsStore.instance.bows.Length; i++) {
				bowsButtons [i].gameObject.SetActive (true);
				itemsStore.Add (ElementsStore.instance.bows [i]);
				bowsButtons [i].image.sprite = itemsStore [i].element.GetComponent<ItemInfo> ().gameIcon;
				bowsButtons [i].onClick.RemoveAllListeners ();
				bowsLocked [i].SetActive (false);
				bowsButtons [i].interactable = true;
				if (i > 0) {
					GachaItem auxGachaItem = itemsStore [i].element.GetComponent<GachaItem> ();
					bowsLevel [i].text = auxGachaItem.level.ToString();
					bowsProgress [i].SetActive (true);
					if (itemsStore [i].state.Equals (ELEMENT_STATE.LOCKED)) {
						ColorBlock auxCb = bowsButtons[i].colors;
						auxCb.disabledColor = lockedColor;
						bowsButtons[i].colors = auxCb;
						bowsLocked [i].SetActive (true);
						bowsButtons [i].interactable = false;
						bowsUpdate [i].gameObject.SetActive (false);
						bowsFill [i].gameObject.SetActive (false);
						bowsLevel [i].transform.parent.gameObject.SetActive (false);
						bowsProgress [i].SetActive (false);
					} else if (itemsStore [i].state.Equals (ELEMENT_STATE.CANUNLOCK)) {
						ColorBlock auxCb = bowsButtons[i].colors;
						auxCb.disabledColor = notFoundColor;
						bowsButtons[i].colors = auxCb;
						bowsLocked [i].SetActive (false);
						bowsButtons [i].interactable = false;
						bowsUpdate [i].gameObject.SetActive (false);
						bowsFill [i].gameObject.SetActive (false);
						bowsLevel [i].transform.parent.gameObject.SetActive (false);
						bowsProgress [i].SetActive (false);
					} else {
						int itemIndex = i;
						bowsButtons [i].onClick.AddListener (
							delegate {
								OpenSelectedBow (itemsStore [itemIndex]);
							}
						);
						bowsUpdate [i].gameObject.SetActive (true);
						bowsFill [i].gameObject.SetActive (true);
						bowsFill [i].fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
						if (auxGachaItem.CanUpgrade ()) {
							bowsFill [i].sprite = fullSprite;
						} else {
							bowsFill [i].sprite = notFullSprite;
						}
						bowsGachaText [i].text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
						bowsLevel [i].transform.parent.gameObject.SetActive (true);
					}
				} else {
					bowsLevel [i].text = string.Empty;
					int itemIndex = i;
					bowsButtons [i].onClick.AddListener (
						delegate {
							// Unlike the default arrow, the default bow opens whether or not the
							// tutorial is done.
							OpenSelectedBow (itemsStore [itemIndex], true);
						}
					);
				}
			}
		}else{
			// BRACER
			for (int i = 0; i < ElementsStore.instance.bracers.Length; i++) {
				bracersButtons [i].gameObject.SetActive (true);
				itemsStore.Add (ElementsStore.instance.bracers [i]);
				bracersButtons [i].image.sprite = itemsStore [i].element.GetComponent<ItemInfo> ().gameIcon;
				bracersButtons [i].onClick.RemoveAllListeners ();
				bracersLocked [i].SetActive (false);
				bracersButtons [i].interactable = true;
				if (i > 0) {
					GachaItem auxGachaItem = itemsStore [i].element.GetComponent<GachaItem> ();
					bracersLevel [i].text = auxGachaItem.level.ToString();
					bracersProgress [i].SetActive (true);
					if (itemsStore [i].state.Equals (ELEMENT_STATE.LOCKED)) {
						ColorBlock auxCb = bracersButtons[i].colors;
						auxCb.disabledColor = lockedColor;
						bracersButtons[i].colors = auxCb;
						bracersLocked [i].SetActive (true);
						bracersButtons [i].interactable = false;
						bracersUpdate [i].gameObject.SetActive (false);
						bracersFill [i].gameObject.SetActive (false);
						bracersLevel [i].transform.parent.gameObject.SetActive (false);
						bracersProgress [i].SetActive (false);
					} else if (itemsStore [i].state.Equals (ELEMENT_STATE.CANUNLOCK)) {
						ColorBlock auxCb = bracersButtons[i].colors;
						auxCb.disabledColor = notFoundColor;
						bracersButtons[i].colors = auxCb;
						bracersLocked [i].SetActive (false);
						bracersButtons [i].interactable = false;
						bracersUpdate [i].gameObject.SetActive (false);
						bracersFill [i].gameObject.SetActive (false);
						bracersLevel [i].transform.parent.gameObject.SetActive (false);
						bracersProgress [i].SetActive (false);
					} else {
						int itemIndex = i;
						bracersButtons [i].onClick.AddListener (
							delegate {
								OpenSelectedBracer (itemsStore [itemIndex]);
							}
						);
						bracersUpdate [i].gameObject.SetActive (true);
						bracersFill [i].gameObject.SetActive (true);
						bracersFill [i].fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
						if (auxGachaItem.CanUpgrade ()) {
							bracersFill [i].sprite = fullSprite;
						} else {
							bracersFill [i].sprite = notFullSprite;
						}
						bracersGachaText [i].text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
						bracersLevel [i].transform.parent.gameObject.SetActive (true);
					}
				} else {
					bracersLevel [i].text = string.Empty;
					int itemIndex = i;
					bracersButtons [i].onClick.AddListener (
						delegate {
							OpenSelectedBracer (itemsStore [itemIndex], true);
						}
					);
				}
			}
		}
	}

	/// <summary>
	/// isDefault shows the default arrow: infinite amount, a level based on the player's level, no
	/// upgrade controls and a cost of 0. isUpgrade redraws after a purchase without the slide-in,
	/// so the panel stays in place. Otherwise the panel shows gacha progress and binds the upgrade
	/// button by gold state.
	/// </summary>
	private void OpenSelectedArrow(StoreElement element, bool isDefault = false, bool isUpgrade = false){
		ItemInfo itemInfo = element.element.GetComponent<ItemInfo>();
		GachaItem auxGachaItem = element.element.GetComponent<GachaItem>();
		Arrow auxArrow = element.element.GetComponent<Arrow> ();
		// The player's stock of this arrow type. It fills the amount field and is the base for the
		// amount improvement shown when an upgrade is available.
		int arrowAmount = UserManager.instance.GetArrowAmount(itemInfo.previewElementType);
		SoundManager.instance.PlayClip(selectItemSound);
		// The poison sub-panel is reused across arrows, so it is hidden first and shown again only
		// for poison arrows, with the damage value in its time field.
		selectedArrowDamageTimePanel.SetActive (false);
		if (auxArrow.IsPoison) {
			selectedArrowDamageTimePanel.SetActive (true);
			selectedArrowDamageTime.text = auxArrow.damage.damage.ToString ();
		}
		if(!isUpgrade){
			// Snaps to downPos, then tweens to normalPos over 0.3 seconds with an OutBack ease,
			// which overshoots slightly before settling.
			selectedArrowPanel.transform.position = downPos.position;
			selectedArrowPanel.transform.DOMove (normalPos.position, 0.3f).SetEase (Ease.OutBack);
		}
		selectedArrowPanel.SetActive(true);
		selectedArrowName.localizedKey = itemInfo.objectName;
		selectedArrowName.UpdateText();
		selectedArrowDamage.text = auxArrow.damage.damage.ToString();
		selectedArrowAmount.text = arrowAmount.ToString();
		selectedArrowIcon.sprite = itemInfo.gameIcon;
		// Elemental arrows use DAMAGE_LABEL, multiple arrows use DAMAGE_ARROW_LABEL, and every
		// other type uses DAMAGE_ENEMY_LABEL. UpdateText refreshes the shown text from the new
		// key.
		if(auxArrow.arrowType.Equals(Arrow.ARROW_TYPES.ELEMENTAL)){
			selectedArrowDamageText.localizedKey = "DAMAGE_LABEL";
		}else if(auxArrow.arrowType.Equals(Arrow.ARROW_TYPES.MULTIPLE)){
			selectedArrowDamageText.localizedKey = "DAMAGE_ARROW_LABEL";
		}else{
			selectedArrowDamageText.localizedKey = "DAMAGE_ENEMY_LABEL";
		}
		selectedArrowDamageText.UpdateText();

		// Stays 0 for the default arrow, so the cost text at the end shows 0.
		int cost = 0;
		if(!isDefault){
			selectedArrowLevel.text = auxGachaItem.level.ToString();
			selectedArrowGachaInfo.text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
			selectedArrowFillProgress.fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
			if (auxGachaItem.amountInfo.amount >= auxGachaItem.amountInfo.amountNeeded) {
				selectedArrowFillProgress.sprite = fullSprite;
			} else {
				selectedArrowFillProgress.sprite = notFullSprite;
			}
			cost = GachaManager.instance.GetUpgradeCost (auxGachaItem);
			selectedArrowUpgradeButton.gameObject.SetActive(true);
			selectedArrowProgress.SetActive (true);
		}
		// Cleared on every fill, so handlers bound for a previous arrow, or before an upgrade,
		// cannot fire. Each branch below adds at most one listener.
		selectedArrowUpgradeButton.onClick.RemoveAllListeners ();
		if(isDefault){
			// Shows "LVL" followed by the player's level plus one; a player level of 4 shows LVL5.
			selectedArrowLevel.text = "LVL" + (UserManager.instance.level + 1).ToString();
			selectedArrowUpgradeButton.gameObject.SetActive(false);
			selectedArrowProgress.SetActive (false);
			selectedArrowDamageImprove.text = string.Empty;
			selectedArrowAmountImprove.text = string.Empty;
			selectedArrowAmount.text = "∞";
		}else if(auxGachaItem.amountInfo.amount < auxGachaItem.amountInfo.amountNeeded){
			selectedArrowUpgradeButton.image.sprite = cannotUpgradeSprite;
			selectedArrowCost.color = Color.white;
			selectedArrowDamageImprove.text = string.Empty;
			selectedArrowAmountImprove.text = string.Empty;
			if (auxArrow.IsPoison) {
				selectedArrowDamageTimeImprove.text = string.Empty;
			}
		}else{
			// Improvements are next-level stats minus current ones; for example, next damage 12
			// against current 10 shows +2. The amount improvement subtracts the player's current
			// stock, not an item stat.
			GachaManager.ArrowUpgradeInfo nextUpgrade = GachaManager.instance.GetArrowUpgrade (auxGachaItem.level + 1, auxArrow.arrowType);
			selectedArrowDamageImprove.text = "+" + (nextUpgrade.damage - auxArrow.damage.damage).ToString();
			selectedArrowAmountImprove.text = "+" + (nextUpgrade.amount - arrowAmount).ToString();
			if (auxArrow.IsPoison) {
				selectedArrowDamageTimeImprove.text = "+" + (nextUpgrade.damage - auxArrow.damage.damage).ToString ();
			}
			// goldLeft is the gold left after paying. If it is negative, its absolute value is
			// the missing gold offered for gems. Example: gold 80, cost 100 gives -20, so the
			// dialog asks for 20 gold.
			int goldLeft = UserManager.instance.GetGold() - cost;
			if(goldLeft >= 0){
				selectedArrowUpgradeButton.image.sprite = canUpgradeSprite;
				selectedArrowCost.color = Color.white;
				// cost and goldLeft are captured when the panel is filled. After a purchase the
				// handler redraws the arrows grid, which also rebinds the grid buttons, and
				// refills this panel with isUpgrade, which recomputes both values and rebinds this
				// button. A purchase during STEP23 advances the tutorial to STEP24.
				selectedArrowUpgradeButton.onClick.AddListener (
					delegate{
						AdsManager.showInterAd2();
						SoundManager.instance.PlayClip(upgradeItemSound);
						auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
						UserManager.instance.ModifyGold(-cost);
						GetItems(0);
						OpenSelectedArrow(element, false, true);
						if(TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP23)){
							PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaUpgrade);
							AnalyticsManager.instance.FtueStepEvent();
							TutorialManager.instance.FinishStep();
							TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP24);
						}
					}
				);
			}else{
				// When gold is short, the button keeps the upgrade sprite but the cost turns red.
				// A tap opens a buy-more dialog for the missing amount instead of upgrading.
				selectedArrowUpgradeButton.image.sprite = canUpgradeSprite;
				selectedArrowCost.color = Color.red;
				selectedArrowUpgradeButton.onClick.AddListener (
					delegate{
						GUIManagerMenu.instance.buyMorePanelScript.OpenBuyMore("NOT_ENOUGH_GOLD_LABEL", "BUY_MORE_QUESTION_LABEL", -goldLeft);
						GUIManagerMenu.instance.buyMorePanelScript.AddAction(
							delegate{
								// The gem price of the missing gold is asked for when the player
								// confirms. If the player has enough gems, they are spent and gold
								// is set to 0, since the player's gold plus the bought gold
								// exactly covers the cost; for example, gold 45 with a cost of 60
								// buys 15 gold. Otherwise the dialog closes and the gems shop
								// opens.
								int gemsAmount = UserManager.instance.GetGemsPerGold(-goldLeft);
								if(gemsAmount <= UserManager.instance.GetGems()){
									AdsManager.showInterAd2();
									GUIManagerMenu.instance.CloseBuyMore();
									UserManager.instance.ModifyGems(-gemsAmount);
									SoundManager.instance.PlayClip(upgradeItemSound);
									auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
									UserManager.instance.SetGold(0);
									GetItems(0);
									OpenSelectedArrow(element, false, true);
								}else{
									GUIManagerMenu.instance.CloseBuyMore();
									GUIManagerMenu.instance.OpenShopPanel(ShopPanel.ZONE.GEMS);
								}
							}
						);
					}
				);
			}
		}
		// Set after every branch, so the default arrow shows 0 and the others show the value from
		// GachaManager.
		selectedArrowCost.text = cost.ToString();
	}

	/// <summary>
	/// Slides the panel to downPos over 0.3 seconds with an InBack ease and deactivates it when the
	/// tween completes. If the tutorial is on STEP24, closing records an FTUE step and advances it
	/// to STEP25, even when called from OnEnable.
	/// </summary>
	public void CloseSelectedArrow(bool hasSound = true){
		if(hasSound){
			SoundManager.instance.PlayClip(GUIManagerMenu.instance.closeSound);
		}
		selectedArrowPanel.transform.DOMove (downPos.position, 0.3f).SetEase (Ease.InBack).OnComplete (
			delegate {
				selectedArrowPanel.SetActive (false);
			}
		);
		if(TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP24)){
			PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaCerrarUpgrade);
			AnalyticsManager.instance.FtueStepEvent();
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP25);
		}
	}

	/// <summary>
	/// Towers have no default entry, so there is no isDefault flag and the gacha data is always
	/// shown. The base value is read from the component that matches the element type: barricade
	/// resistance, explosive or mushroom damage, or TowerAttack damage for any other type. The
	/// element must carry that component.
	/// </summary>
	private void OpenSelectedTower(StoreElement element, bool isUpgrade = false){
		ItemInfo itemInfo = element.element.GetComponent<ItemInfo>();
		GachaItem auxGachaItem = element.element.GetComponent<GachaItem>();
		SoundManager.instance.PlayClip(selectItemSound);
		if(!isUpgrade){
			selectedTowerPanel.transform.position = downPos.position;
			selectedTowerPanel.transform.DOMove (normalPos.position, 0.3f).SetEase (Ease.OutBack);
		}
		selectedTowerPanel.SetActive(true);
		selectedTowerName.localizedKey = itemInfo.objectName;
		selectedTowerName.UpdateText();
		// Hidden first and shown again only for the mushroom and TOWER_POISON1, the two types
		// whose time field is filled below.
		selectedTowerDamageTimePanel.SetActive (false);
		int baseDamage;
		if(itemInfo.previewElementType.Equals(ELEMENT_TYPE.STRATEGIC_BARRICADE)){
			selectedTowerDamageLabel.localizedKey = "RESISTANCE_LABEL";
			baseDamage = element.element.GetComponent<BarricadeLogic>().resistance;
			selectedTowerDamage.text = baseDamage.ToString();
		}else if(itemInfo.previewElementType.Equals(ELEMENT_TYPE.STRATEGIC_EXPLOSIVE)){
			selectedTowerDamageLabel.localizedKey = "DAMAGE_ENEMY_LABEL";
			baseDamage = element.element.GetComponent<ExplosiveBarrelLogic>().damage.damage;
			selectedTowerDamage.text = baseDamage.ToString();
		}else if(itemInfo.previewElementType.Equals(ELEMENT_TYPE.STRATEGIC_MUSHROOM)){
			selectedTowerDamageLabel.localizedKey = "DAMAGE_ENEMY_LABEL";
			baseDamage = element.element.GetComponent<MushroomLogic>().damage.damage;
			selectedTowerDamage.text = baseDamage.ToString();
			selectedTowerDamageTimePanel.SetActive (true);
			selectedTowerDamageTime.text = baseDamage.ToString ();
		}else{
			selectedTowerDamageLabel.localizedKey = "DAMAGE_ENEMY_LABEL";
			baseDamage = element.element.GetComponent<TowerAttack>().damage.damage;
			if (itemInfo.previewElementType.Equals(ELEMENT_TYPE.TOWER_POISON1)) {
				selectedTowerDamageTimePanel.SetActive (true);
				selectedTowerDamageTime.text = baseDamage.ToString ();
			}
			selectedTowerDamage.text = baseDamage.ToString();
		}
		selectedTowerDamageLabel.UpdateText();
		selectedTowerIcon.sprite = itemInfo.gameIcon;
		int cost = GachaManager.instance.GetUpgradeCost(auxGachaItem);
		selectedTowerLevel.text = auxGachaItem.level.ToString();
		selectedTowerGachaInfo.text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
		selectedTowerFillProgress.fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
		if (auxGachaItem.amountInfo.amount >= auxGachaItem.amountInfo.amountNeeded) {
			selectedTowerFillProgress.sprite = fullSprite;
		} else {
			selectedTowerFillProgress.sprite = notFullSprite;
		}
		selectedTowerUpgradeButton.onClick.RemoveAllListeners ();
		if(auxGachaItem.amountInfo.amount < auxGachaItem.amountInfo.amountNeeded){
			selectedTowerUpgradeButton.image.sprite = cannotUpgradeSprite;
			selectedTowerCost.color = Color.white;
			selectedTowerDamageImprove.text = string.Empty;
			// Only the types that show the time panel get their time improvement cleared or set,
			// matching the visibility chosen above.
			if (itemInfo.previewElementType.Equals (ELEMENT_TYPE.TOWER_POISON1) || itemInfo.previewElementType.Equals (ELEMENT_TYPE.STRATEGIC_MUSHROOM)) {
				selectedTowerDamageTimeImprove.text = string.Empty;
			}
		}else{
			// The next-level value is compared with the base value read above, so for barricades
			// the shown +N is in resistance, under the RESISTANCE_LABEL.
			int auxDmg = GachaManager.instance.GetTowerUpgrade(auxGachaItem.level + 1, itemInfo);
			selectedTowerDamageImprove.text = "+" + (auxDmg - baseDamage).ToString();
			if (itemInfo.previewElementType.Equals (ELEMENT_TYPE.TOWER_POISON1) || itemInfo.previewElementType.Equals (ELEMENT_TYPE.STRATEGIC_MUSHROOM)) {
				selectedTowerDamageTimeImprove.text = "+" + (auxDmg - baseDamage).ToString ();
			}
			int goldLeft = UserManager.instance.GetGold() - cost;
			if(goldLeft >= 0){
				selectedTowerUpgradeButton.image.sprite = canUpgradeSprite;
				selectedTowerCost.color = Color.white;
				selectedTowerUpgradeButton.onClick.AddListener (
					delegate{
						AdsManager.showInterAd2();
						SoundManager.instance.PlayClip(upgradeItemSound);
						auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
						UserManager.instance.ModifyGold(-cost);
						// Redraws the towers grid so its fill and level match the upgraded item
						// before the panel refreshes in place.
						GetItems(1);
						OpenSelectedTower(element, true);
					}
				);
			}else{
				selectedTowerUpgradeButton.image.sprite = canUpgradeSprite;
				selectedTowerCost.color = Color.red;
				selectedTowerUpgradeButton.onClick.AddListener (
					delegate{
						GUIManagerMenu.instance.buyMorePanelScript.OpenBuyMore("NOT_ENOUGH_GOLD_LABEL", "BUY_MORE_QUESTION_LABEL", -goldLeft);
						GUIManagerMenu.instance.buyMorePanelScript.AddAction(
							delegate{
								int gemsAmount = UserManager.instance.GetGemsPerGold(-goldLeft);
								Utils.Log("gemsAmount:" + gemsAmount);
								if(gemsAmount <= UserManager.instance.GetGems()){
									AdsManager.showInterAd2();
									GUIManagerMenu.instance.CloseBuyMore();
									UserManager.instance.ModifyGems(-gemsAmount);
									SoundManager.instance.PlayClip(upgradeItemSound);
									auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
									UserManager.instance.SetGold(0);
									GetItems(1);
									OpenSelectedTower(element, true);
								}else{
									GUIManagerMenu.instance.CloseBuyMore();
									GUIManagerMenu.instance.OpenShopPanel(ShopPanel.ZONE.GEMS);
								}
							}
						);
					}
				);
			}
		}
		selectedTowerCost.text = cost.ToString();
	}

	public void CloseSelectedTower(bool hasSound = true){
		if(hasSound){
			SoundManager.instance.PlayClip(GUIManagerMenu.instance.closeSound);
		}
		selectedTowerPanel.transform.DOMove (downPos.position, 0.3f).SetEase (Ease.InBack).OnComplete (
			delegate {
				selectedTowerPanel.SetActive (false);
			}
		);
	}

	/// <summary>
	/// Works like OpenSelectedArrow, with the bow's damage bonus shown as a percentage and its
	/// passive text. isDefault shows the first level by enum name, hides the upgrade controls and
	/// leaves the cost at 0.
	/// </summary>
	private void OpenSelectedBow(StoreElement element, bool isDefault = false, bool isUpgrade = false){
		ItemInfo itemInfo = element.element.GetComponent<ItemInfo>();
		GachaItem auxGachaItem = element.element.GetComponent<GachaItem>();
		Bow auxBow = element.element.GetComponent<Bow>();
		SoundManager.instance.PlayClip(selectItemSound);
		if(!isUpgrade){
			selectedBowPanel.transform.position = downPos.position;
			selectedBowPanel.transform.DOMove (normalPos.position, 0.3f).SetEase (Ease.OutBack);
		}
		selectedBowPanel.SetActive(true);
		selectedBowName.localizedKey = itemInfo.objectName;
		selectedBowName.UpdateText();
		selectedBowDamage.text = "+" + auxBow.damageImprove.ToString () + "%";
		selectedBowPassive.localizedKey = itemInfo.objectPassive;
		selectedBowPassive.UpdateText();
		selectedBowIcon.sprite = itemInfo.gameIcon;
		int cost = 0;
		if(!isDefault){
			selectedBowLevel.text = auxGachaItem.level.ToString();
			selectedBowGachaInfo.text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
			selectedBowFillProgress.fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
			if (auxGachaItem.amountInfo.amount >= auxGachaItem.amountInfo.amountNeeded) {
				selectedBowFillProgress.sprite = fullSprite;
			} else {
				selectedBowFillProgress.sprite = notFullSprite;
			}
			cost = GachaManager.instance.GetUpgradeCost(auxGachaItem);
			selectedBowUpgradeButton.gameObject.SetActive(true);
			selectedBowProgress.SetActive (true);
		}
		selectedBowUpgradeButton.onClick.RemoveAllListeners ();
		if(isDefault){
			selectedBowLevel.text = GachaManager.LEVELS.LVL1.ToString();
			selectedBowUpgradeButton.gameObject.SetActive(false);
			selectedBowProgress.SetActive (false);
			selectedBowDamageImprove.text = string.Empty;
			selectedBowPassive.localizedKey = itemInfo.objectPassive;
			selectedBowPassive.UpdateText();
		}else if(auxGachaItem.amountInfo.amount < auxGachaItem.amountInfo.amountNeeded){
			selectedBowUpgradeButton.image.sprite = cannotUpgradeSprite;
			selectedBowCost.color = Color.white;
			selectedBowDamageImprove.text = string.Empty;
		}else{
			// The difference is in percentage points: the next level's bonus minus the current
			// damageImprove. For example, 15 against 10 shows +5%.
			selectedBowDamageImprove.text = "+" + (GachaManager.instance.GetBowUpgrade(auxGachaItem.level + 1) - auxBow.damageImprove).ToString() + "%";
			int goldLeft = UserManager.instance.GetGold() - cost;
			if(goldLeft >= 0){
				selectedBowUpgradeButton.image.sprite = canUpgradeSprite;
				selectedBowCost.color = Color.white;
				selectedBowUpgradeButton.onClick.AddListener (
					delegate{
						AdsManager.showInterAd2();
						SoundManager.instance.PlayClip(upgradeItemSound);
						auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
						UserManager.instance.ModifyGold(-cost);
						// Tab index 2 redraws the bows grid before the panel refreshes with
						// isUpgrade.
						GetItems(2);
						OpenSelectedBow(element, false, true);
					}
				);
			}else{
				selectedBowUpgradeButton.image.sprite = canUpgradeSprite;
				selectedBowCost.color = Color.red;
				selectedBowUpgradeButton.onClick.AddListener (
					delegate{
						GUIManagerMenu.instance.buyMorePanelScript.OpenBuyMore("NOT_ENOUGH_GOLD_LABEL", "BUY_MORE_QUESTION_LABEL", -goldLeft);
						GUIManagerMenu.instance.buyMorePanelScript.AddAction(
							delegate{
								int gemsAmount = UserManager.instance.GetGemsPerGold(-goldLeft);
								if(gemsAmount <= UserManager.instance.GetGems()){
									AdsManager.showInterAd2();
									GUIManagerMenu.instance.CloseBuyMore();
									UserManager.instance.ModifyGems(-gemsAmount);
									SoundManager.instance.PlayClip(upgradeItemSound);
									auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
									UserManager.instance.SetGold(0);
									GetItems(2);
									OpenSelectedBow(element, false, true);
								}else{
									GUIManagerMenu.instance.CloseBuyMore();
									GUIManagerMenu.instance.OpenShopPanel(ShopPanel.ZONE.GEMS);
								}
							}
						);
					}
				);
			}
		}
		selectedBowCost.text = cost.ToString();
	}

	public void CloseSelectedBow(bool hasSound = true){
		if(hasSound){
			SoundManager.instance.PlayClip(GUIManagerMenu.instance.closeSound);
		}
		selectedBowPanel.transform.DOMove (downPos.position, 0.3f).SetEase (Ease.InBack).OnComplete (
			delegate {
				selectedBowPanel.SetActive (false);
			}
		);
	}

	/// <summary>
	/// Works like OpenSelectedBow, showing power and ability instead of damage and passive. A
	/// damage bracer shows raw power under DAMAGE_LABEL, and a percentage bracer adds a percent
	/// sign under POWER_LABEL.
	/// </summary>
	private void OpenSelectedBracer(StoreElement element, bool isDefault = false, bool isUpgrade = false){
		ItemInfo itemInfo = element.element.GetComponent<ItemInfo>();
		GachaItem auxGachaItem = element.element.GetComponent<GachaItem>();
		Bracer auxBracer = element.element.GetComponent<Bracer>();
		SoundManager.instance.PlayClip(selectItemSound);
		if(!isUpgrade){
			selectedBracerPanel.transform.position = downPos.position;
			selectedBracerPanel.transform.DOMove (normalPos.position, 0.3f).SetEase (Ease.OutBack);
		}
		selectedBracerPanel.SetActive(true);
		selectedBracerName.localizedKey = itemInfo.objectName;
		selectedBracerName.UpdateText();
		if(auxBracer.IsDamageBracer()){
			selectedBracerPowerLabel.localizedKey = "DAMAGE_LABEL";
			selectedBracerPower.text = auxBracer.power.ToString();
		}else if(auxBracer.IsPercentageBracer()){
			selectedBracerPowerLabel.localizedKey = "POWER_LABEL";
			selectedBracerPower.text = auxBracer.power.ToString() + "%";
		}
		selectedBracerPowerLabel.UpdateText();
		selectedBracerAbility.localizedKey = itemInfo.objectAbility;
		selectedBracerAbility.UpdateText();
		selectedBracerIcon.sprite = itemInfo.gameIcon;
		int cost = 0;
		if(!isDefault){
			selectedBracerLevel.text = auxGachaItem.level.ToString();
			selectedBracerGachaInfo.text = auxGachaItem.amountInfo.amount + "/" + auxGachaItem.amountInfo.amountNeeded;
			selectedBracerFillProgress.fillAmount = (float)auxGachaItem.amountInfo.amount / (float)auxGachaItem.amountInfo.amountNeeded;
			if (auxGachaItem.amountInfo.amount >= auxGachaItem.amountInfo.amountNeeded) {
				selectedBracerFillProgress.sprite = fullSprite;
			} else {
				selectedBracerFillProgress.sprite = notFullSprite;
			}
			cost = GachaManager.instance.GetUpgradeCost(auxGachaItem);
			selectedBracerUpgradeButton.gameObject.SetActive(true);
			selectedBracerProgress.SetActive (true);
		}
		selectedBracerUpgradeButton.onClick.RemoveAllListeners ();
		if(isDefault){
			selectedBracerLevel.text = GachaManager.LEVELS.LVL1.ToString();
			selectedBracerUpgradeButton.gameObject.SetActive(false);
			selectedBracerProgress.SetActive (false);
			selectedBracerPowerImprove.text = string.Empty;
			selectedBracerAbility.localizedKey = itemInfo.objectAbility;
			selectedBracerAbility.UpdateText();
		}else if(auxGachaItem.amountInfo.amount < auxGachaItem.amountInfo.amountNeeded){
			selectedBracerUpgradeButton.image.sprite = cannotUpgradeSprite;
			selectedBracerCost.color = Color.white;
			selectedBracerPowerImprove.text = string.Empty;
		}else{
			// The difference of next-level and current power, shown without a percent sign even
			// for percentage bracers.
			selectedBracerPowerImprove.text = "+" + (GachaManager.instance.GetBracerUpgrade(auxGachaItem.level + 1, itemInfo) - auxBracer.power).ToString();
			int goldLeft = UserManager.instance.GetGold() - cost;
			if(goldLeft >= 0){
				selectedBracerUpgradeButton.image.sprite = canUpgradeSprite;
				selectedBracerCost.color = Color.white;
				selectedBracerUpgradeButton.onClick.AddListener (
					delegate{
						AdsManager.showInterAd2();
						SoundManager.instance.PlayClip(upgradeItemSound);
						auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
						UserManager.instance.ModifyGold(-cost);
						// Tab index 3 falls to the bracers branch of GetItems before the panel
						// refreshes in place.
						GetItems(3);
						OpenSelectedBracer(element, false, true);
					}
				);
			}else{
				selectedBracerUpgradeButton.image.sprite = canUpgradeSprite;
				selectedBracerCost.color = Color.red;
				selectedBracerUpgradeButton.onClick.AddListener (
					delegate{
						GUIManagerMenu.instance.buyMorePanelScript.OpenBuyMore("NOT_ENOUGH_GOLD_LABEL", "BUY_MORE_QUESTION_LABEL", -goldLeft);
						GUIManagerMenu.instance.buyMorePanelScript.AddAction(
							delegate{
								int gemsAmount = UserManager.instance.GetGemsPerGold(-goldLeft);
								if(gemsAmount <= UserManager.instance.GetGems()){
									AdsManager.showInterAd2();
									GUIManagerMenu.instance.CloseBuyMore();
									UserManager.instance.ModifyGems(-gemsAmount);
									SoundManager.instance.PlayClip(upgradeItemSound);
									auxGachaItem.UpgradeItem(auxGachaItem.level + 1);
									UserManager.instance.SetGold(0);
									GetItems(3);
									OpenSelectedBracer(element, false, true);
								}else{
									GUIManagerMenu.instance.CloseBuyMore();
									GUIManagerMenu.instance.OpenShopPanel(ShopPanel.ZONE.GEMS);
								}
							}
						);
					}
				);
			}
		}
		selectedBracerCost.text = cost.ToString();
	}

	/// <summary>
	/// Same slide-out as the other panels, without any tutorial step.
	/// </summary>
	public void CloseSelectedBracer(bool hasSound = true){
		if(hasSound){
			SoundManager.instance.PlayClip(GUIManagerMenu.instance.closeSound);
		}
		selectedBracerPanel.transform.DOMove (downPos.position, 0.3f).SetEase (Ease.InBack).OnComplete (
			delegate {
				selectedBracerPanel.SetActive (false);
			}
		);
	}
}
