/*
 * Drives an equipment screen with three tabs (arrows, bows, bracers). It shows the player's
 * unlocked items as buttons, fills a fixed set of quiver slots with chosen arrows, and switches
 * the equipped bow and bracer along with their preview models. Awake caches child Text and
 * position transforms once; OnEnable then builds the bow and bracer grids, re-applies the saved
 * bow and bracer, and opens the arrows tab. Each tab change that goes through runs ResetItems,
 * UpdateButtons and GetItems, and GetItems wires each visible button to AddArrow, SelectBow or
 * SelectBracer. Until the tutorial is done, tab and item clicks only act at matching tutorial
 * steps and advance them in a fixed chain. Each equip or unequip is stored as a GUI interaction
 * string before analytics is told of it, and ShowUI, HideUI and ShowMessage drive the DOTween
 * entry animations and the floating item name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Manage the tabs
/// </summary>
public class EquipmentPanel : MonoBehaviour
{
    /// <summary>
    /// Tweens started by ShowMessage; each call kills all of them first, so only the newest
    /// message's fade and move are running.
    /// </summary>
    private List<Tweener> tweens = new List<Tweener>();

    [Header("Tabs")]
    public Button arrowsButton;
    public Button bowsButton;
    public Button bracersButton;
    /// <summary>
    /// Each tab's label and two marker transforms, found in Awake; UpdateButtons copies a marker's
    /// world position onto the label to show the tab raised or pressed.
    /// </summary>
    Transform arrowsText;
    Transform arrowsNormal;
    Transform arrowsDown;
    Transform bowsText;
    Transform bowsNormal;
    Transform bowsDown;
    Transform bracersText;
    Transform bracersNormal;
    Transform bracersDown;

    /// <summary>
    /// Sprite put back on a quiver slot when RemoveArrow or ReorderArrows empties it.
    /// </summary>
    [Header("Items")]
    public Sprite emptyItem;
    /// <summary>
    /// Set the first time GetItems builds the arrows tab, so the arrow at index 0 is put into the
    /// quiver only once for this component's lifetime, not on every tab change.
    /// </summary>
    bool defaultArrow = false;

    /// <summary>
    /// Quiver slot buttons, filled left to right; quiverAmounts and quiverButtonsScripts are built
    /// in Awake in the same order, so one slot index addresses all three lists.
    /// </summary>
    [Header("Quiver")]
    public List<Button> quiverButtons;
    List<QuiverButton> quiverButtonsScripts;
    List<Text> quiverAmounts;
    /// <summary>
    /// Number of filled quiver slots and the index of the next free one; AddArrow stops once it
    /// equals quiverButtons.Count, and RemoveArrow lowers it after compacting.
    /// </summary>
    int quiverIndex;

    /// <summary>
    /// Item grids; a button's index matches the index of the item in the matching UserManager list,
    /// so each array needs at least as many buttons as the player can own items.
    /// </summary>
    [Header("")]
    public Button[] arrowsButtons;
    public Button[] bowsButtons;
    public Button[] bracersButtons;
    /// <summary>
    /// Per-button Text children cached in Awake at the same indices as the button arrays.
    /// </summary>
    Text[] arrowsAmount;
    Text[] arrowsLevel;
    Text[] bowsLevel;
    Text[] bracersLevel;

    [Header("")]
    public Animation anim;
    public Transform bowParent;
    public Transform bracerParent;

    [Header("")]
    public Button goToBattleButton;
    public Button backButton;

    /// <summary>
    /// Floating label for the name of the clicked or equipped item; click handlers move it onto the
    /// button and set its localization key before ShowMessage.
    /// </summary>
    public LocalizedAsset itemLocalized;
    public Text itemText;

    /// <summary>
    /// The index of a preview is also used as the bow or bracer index, so these lists must be in
    /// the same order as UserManager.bows and UserManager.bracers.
    /// </summary>
    [Header("Previews")]
    public List<PreviewElement> bowPreviews;
    public List<PreviewElement> bracerPreviews;
    /// <summary>
    /// Preview index of the equipped bow, starting at 0; SelectBow also uses it as a button index
    /// to re-enable the previous bow's button.
    /// </summary>
    int selectedBow;
    int selectedBracer;

    /// <summary>
    /// Each panel is snapped to its off-screen transform by ShowUI and tweened back to its rest
    /// transform.
    /// </summary>
    [Header("Transitions")]
    public GameObject quiverPanel;
    public Transform quiverPos;
    public Transform quiverLeftPos;
    public Transform backPos;
    public Transform backLeftPos;
    public GameObject goToBattlePanel;
    public Transform goToBattlePos;
    public Transform goToBattleRightPos;
    public GameObject inventoryPanel;
    public Transform inventoryPos;
    public Transform inventoryUpPos;
    public Transform playerPos;
    public Transform playerDownPos;

    [Header("Sounds")]
    public AudioClip equipSound;
    public AudioClip discardSound;

    /// <summary>
    /// Initialize all the arrows, bows, bracers
    /// </summary>
	void Awake()
    {
        // Find returns null when no child has that name, and the .transform after it would then
        // throw, so each tab button needs children named Text, NormalPos and DownPos.
        arrowsText = arrowsButton.transform.Find("Text");
        arrowsNormal = arrowsButton.transform.Find("NormalPos").transform;
        arrowsDown = arrowsButton.transform.Find("DownPos").transform;
        bowsText = bowsButton.transform.Find("Text");
        bowsNormal = bowsButton.transform.Find("NormalPos").transform;
        bowsDown = bowsButton.transform.Find("DownPos").transform;
        bracersText = bracersButton.transform.Find("Text");
        bracersNormal = bracersButton.transform.Find("NormalPos").transform;
        bracersDown = bracersButton.transform.Find("DownPos").transform;

        quiverAmounts = new List<Text>();
        quiverButtonsScripts = new List<QuiverButton>();
        // One Amount text and one QuiverButton per slot, kept at the slot's index.
        for (int i = 0; i<quiverButtons.Count; i++)
        {
            quiverAmounts.Add(quiverButtons[i].transform.Find("Amount").GetComponent<Text>());
            quiverButtonsScripts.Add(quiverButtons[i].GetComponent<QuiverButton>());
        }

        // Arrow buttons need a Text child for the amount and a LevelFrame/Text child for the
        // level; bow and bracer buttons only need the level text.
        arrowsAmount = new Text[arrowsButtons.Length];
        arrowsLevel = new Text[arrowsButtons.Length];
        for (int i = 0; i < arrowsAmount.Length; i++)
        {
            arrowsAmount[i] = arrowsButtons[i].transform.Find("Text").GetComponent<Text>();
            arrowsLevel[i] = arrowsButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
        }

        bowsLevel = new Text[bowsButtons.Length];
        for (int i = 0; i < bowsLevel.Length; i++)
        {
            bowsLevel[i] = bowsButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
        }

        bracersLevel = new Text[bracersButtons.Length];
        for (int i = 0; i < bracersLevel.Length; i++)
        {
            bracersLevel[i] = bracersButtons[i].transform.Find("LevelFrame").transform.Find("Text").GetComponent<Text>();
        }
    }

    /// <summary>
    /// Get the items
    /// </summary>
    private void OnEnable()
    {
        // The bow and bracer grids are built before their selection is re-applied, with init true
        // so no item name pops up; ChangeTab(0) below, when it runs, hides them again through
        // ResetItems until their tab is opened.
        GetItems(1);
        SelectBow(UserManager.instance.GetSelectedBow(), true);

        GetItems(2);
        SelectBracer(UserManager.instance.GetSelectedBracer(), true);

        // This runs before ChangeTab(0), so an index-0 arrow added by that tab's first build lands
        // in the emptied list.
        if(!GameManager.instance.tutorialDone)
        {
            UserManager.instance.selectedArrows.Clear();
        }

        ChangeTab(0);
    }

    private void OnDisable()
    {
    }

    private void LoadPreviews()
    {
        foreach (Transform t in bowParent.transform)
        {
            bowPreviews.Add(t.GetComponent<PreviewElement>());
        }

        foreach (Transform t in bracerParent.transform)
        {
            bracerPreviews.Add(t.GetComponent<PreviewElement>());
        }
    }

    /// <summary>
    /// Button entry point for the tabs: 0 is arrows, 1 is bows and any other value bracers. The
    /// sound and the analytics record happen before ChangeTab, so they fire even when the tutorial
    /// makes ChangeTab ignore the tap.
    /// </summary>
    public void ChangeTabAction(int index)
    {
        SoundManager.instance.PlayClip(equipSound, false);

        if (index == 0)
        {
            PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "cambia_armeria_flecha");
        }
        else if (index == 1)
        {
            PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "cambia_armeria_arco");
        }
        else
        {
            PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "cambia_armeria_brazal");
        }

        AnalyticsManager.instance.UseGUI();

        ChangeTab(index);
    }

    /// <summary>
    /// After the tutorial any tab rebuilds. During it, only tab 0 at STEP28, tab 1 at STEP30 or tab
    /// 2 at STEP32 is accepted, and the last two also advance the step. With the item clicks this
    /// gives the chain: arrows tab at 28, arrow 1 to 29, arrow 4 to 30, bows tab to 31, bow 1 to
    /// 32, bracers tab to 33, bracer 1 to 34.
    /// </summary>
    private void ChangeTab(int index)
    {
        if (GameManager.instance.tutorialDone)
        {
            ResetItems();
            UpdateButtons(index);
            GetItems(index);
        }
        else if ((index == 0 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP28)) ||
            (index == 1 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP30)) ||
            (index == 2 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP32)))
        {
            // STEP28 has no branch here: the arrows tab opens without advancing, and the step
            // moves on only when arrow button 1 is clicked.
            if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP30))
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBows);
                AnalyticsManager.instance.FtueStepEvent(false, false, false);
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP31);
            }
            else if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP32))
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBracers);
                AnalyticsManager.instance.FtueStepEvent(false, false, false);
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP33);
            }

            // Order matters: ResetItems hides all grids first, so GetItems then shows only the
            // unlocked items of the chosen tab.
            ResetItems();
            UpdateButtons(index);
            GetItems(index);
        }
    }

    private void UpdateButtons(int index)
    {
        // All three tabs are re-enabled with their labels raised, then the chosen tab is disabled
        // so it cannot be pressed again and its label dropped; any index other than 0 or 1 is
        // treated as bracers.
        arrowsButton.interactable = true;
        bowsButton.interactable = true;
        bracersButton.interactable = true;

        arrowsText.position = arrowsNormal.position;
        bowsText.position = bowsNormal.position;
        bracersText.position = bracersNormal.position;

        if (index == 0)
        {
            arrowsButton.interactable = false;
            arrowsText.position = arrowsDown.position;
        }
        else if (index == 1)
        {
            bowsButton.interactable = false;
            bowsText.position = bowsDown.position;
        }
        else
        {
            bracersButton.interactable = false;
            bracersText.position = bracersDown.position;
        }
    }

    /// <summary>
    /// Disable all the buttons
    /// </summary>
    private void ResetItems()
    {
        // Hiding every button is needed because GetItems only ever activates buttons; a locked
        // item keeps its button hidden, leaving a gap at that index.
        for (int i = 0; i < arrowsButtons.Length; i++)
        {
            arrowsButtons[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < bowsButtons.Length; i++)
        {
            bowsButtons[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < bracersButtons.Length; i++)
        {
            bracersButtons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Get the correct item
    /// </summary>
    /// <param name="index"></param>
    private void GetItems(int index)
    {
        // For each owned item whose store entry is UNLOCKED, the button at the same index gets the
        // item's icon and level; index 0 shows a fixed text instead of a GachaItem level.
        if (index == 0)
        {
            for (int i = 0; i < UserManager.instance.arrows.Count; i++)
            {
                if (ElementsStore.instance.GetArrow(UserManager.instance.arrows[i].arrow.type).state.Equals(ELEMENT_STATE.UNLOCKED))
                {
                    arrowsButtons[i].gameObject.SetActive(true);
                    ItemInfo arrowItem = UserManager.instance.arrows[i].arrow.GetComponent<ItemInfo>();
                    arrowsButtons[i].image.sprite = arrowItem.gameIcon;

                    if (i > 0)
                    {
                        arrowsLevel[i].text = UserManager.instance.arrows[i].arrow.GetComponent<GachaItem>().level.ToString();
                    }
                    else
                    {
                        arrowsLevel[i].text = "Player Lvl";
                    }

                    // For example an amount of 12 shows as x12; AddArrow later copies this text
                    // into the quiver slot.
                    arrowsAmount[i].text = "x" + UserManager.instance.arrows[i].amount.ToString();

                    // The index-0 arrow is never offered as a button: on the first build it goes
                    // straight into quiver slot 0, and its button is hidden again on every build.
                    if (i == 0)
                    {
                        if (!defaultArrow)
                        {
                            defaultArrow = true;
                            AddArrow(i);
                        }

                        arrowsButtons[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        // j copies i because the lambda would otherwise capture the single loop
                        // variable and see its final value when clicked; RemoveAllListeners stops
                        // handlers from stacking, since GetItems reruns on every tab change.
                        int j = i;
                        arrowsButtons[i].onClick.RemoveAllListeners();
                        arrowsButtons[i].onClick.AddListener(() =>
                        {
                            // During the tutorial only button 1 at STEP28 and button 4 at STEP29
                            // add an arrow; other clicks add nothing but still show the item name
                            // below.
                            if (GameManager.instance.tutorialDone)
                            {
                                AddArrow(j);
                            }
                            else if (j == 1 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP28))
                            {
                                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaLevel1x0);
                                AnalyticsManager.instance.FtueStepEvent(false, false, false);
                                
                                Utils.Log("AddArrow 1: " + TutorialManager.instance.currentStep);
                                TutorialManager.instance.FinishStep();
                                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP29);
                                AddArrow(j);
                            }
                            else if (j == 4 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP29))
                            {
                                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaLevel2x12);
                                AnalyticsManager.instance.FtueStepEvent(false, false, false);
                                Utils.Log("AddArrow 2: " + TutorialManager.instance.currentStep);
                                TutorialManager.instance.FinishStep();
                                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP30);
                                AddArrow(j);
                            }

                            // The name label is placed over the clicked button for every click,
                            // including those the tutorial ignores.
                            itemLocalized.transform.position = arrowsButtons[j].transform.position;
                            itemLocalized.localizedKey = arrowItem.objectName;
                            itemLocalized.UpdateText();

                            ShowMessage();
                        });
                    }
                }
            }
        }
        else if (index == 1)
        {
            // Same build as arrows, except index 0 stays visible and selectable, and clicks equip
            // the bow instead of filling a slot.
            for (int i = 0; i < UserManager.instance.bows.Count; i++)
            {
                if (ElementsStore.instance.GetBow(UserManager.instance.bows[i].type).state.Equals(ELEMENT_STATE.UNLOCKED))
                {
                    bowsButtons[i].gameObject.SetActive(true);

                    ItemInfo bowItem = UserManager.instance.bows[i].GetComponent<ItemInfo>();
                    bowsButtons[i].image.sprite = bowItem.gameIcon;

                    if (i > 0)
                    {
                        bowsLevel[i].text = UserManager.instance.bows[i].GetComponent<GachaItem>().level.ToString();
                    }
                    else
                    {
                        bowsLevel[i].text = "Player Lvl";
                    }

                    int j = i;
                    bowsButtons[i].onClick.RemoveAllListeners();
                    bowsButtons[i].onClick.AddListener(() =>
                    {
                        // After the tutorial any bow equips; during it only bow 1 at STEP31 does,
                        // advancing to STEP32.
                        if (GameManager.instance.tutorialDone)
                        {
                            SelectBow(j);
                        }
                        else if (j == 1 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP31))
                        {
                            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBowsLevel1);
                            AnalyticsManager.instance.FtueStepEvent(false, false, false);
                            TutorialManager.instance.FinishStep();
                            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP32);
                            SelectBow(j);
                        }

                        itemLocalized.transform.position = bowsButtons[j].transform.position;
                        itemLocalized.localizedKey = bowItem.objectName;
                        itemLocalized.UpdateText();

                        ShowMessage();
                    });
                }
            }
        }
        else
        {
            // Bracers mirror bows; during the tutorial only bracer 1 at STEP33 equips, advancing
            // to STEP34.
            for (int i = 0; i < UserManager.instance.bracers.Count; i++)
            {
                if (ElementsStore.instance.GetBracer(UserManager.instance.bracers[i].type).state.Equals(ELEMENT_STATE.UNLOCKED))
                {
                    bracersButtons[i].gameObject.SetActive(true);

                    ItemInfo bracerItem = UserManager.instance.bracers[i].GetComponent<ItemInfo>();
                    bracersButtons[i].image.sprite = bracerItem.gameIcon;

                    if (i > 0)
                    {
                        bracersLevel[i].text = UserManager.instance.bracers[i].GetComponent<GachaItem>().level.ToString();
                    }
                    else
                    {
                        bracersLevel[i].text = "Player Lvl";
                    }

                    int j = i;
                    bracersButtons[i].onClick.RemoveAllListeners();
                    bracersButtons[i].onClick.AddListener(() =>
                    {
                        if (GameManager.instance.tutorialDone)
                        {
                            SelectBracer(j);
                        }
                        else if (j == 1 && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP33))
                        {
                            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBracersLevel1);
                            AnalyticsManager.instance.FtueStepEvent(false, false, false);
                            TutorialManager.instance.FinishStep();
                            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP34);
                            SelectBracer(j);
                        }

                        itemLocalized.transform.position = bracersButtons[j].transform.position;
                        itemLocalized.localizedKey = bracerItem.objectName;
                        itemLocalized.UpdateText();

                        ShowMessage();
                    });
                }
            }
        }
    }

    /// <summary>
    /// Adds an arrow to the quiver
    /// </summary>
    /// <param name="index"></param>
    void AddArrow(int index, bool init = false)
    {
        // A full quiver ignores the call. Otherwise slot quiverIndex gets the button's icon and
        // amount text, the button is disabled so the same arrow cannot be added twice, and a new
        // ArrowAmount copy is appended to selectedArrows; slot and list indices stay aligned while
        // both grow together, which RemoveArrow relies on.
        if (quiverIndex < quiverButtons.Count)
        {
            Utils.Log("QuiverIndex: " + quiverIndex);
            Utils.Log("AddArrow: " + index);

            quiverButtons[quiverIndex].image.sprite = arrowsButtons[index].image.sprite;
            quiverAmounts[quiverIndex].text = arrowsAmount[index].text;
            arrowsButtons[index].interactable = false;

            UserManager.ArrowAmount arrowAmount = new UserManager.ArrowAmount();
            arrowAmount.arrow = UserManager.instance.arrows[index].arrow;
            arrowAmount.amount = UserManager.instance.arrows[index].amount;
            UserManager.instance.selectedArrows.Add(arrowAmount);

            // Slot 0 holds the automatic default arrow, so it gets no analytics record, no sound
            // and no link to its grid button.
            if (quiverIndex > 0)
            {
                PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                    "equipa_MUNICION_" + arrowAmount.arrow.GetComponent<GachaItem>().level + "_" + arrowAmount.arrow.arrowType + "_" + arrowAmount.arrow.damage.damageType);
                AnalyticsManager.instance.UseGUI();

                quiverButtonsScripts[quiverIndex].arrowButton = arrowsButtons[index];

                SoundManager.instance.PlayClip(equipSound, false);
            }

            // For example with 4 slots and quiverIndex 3, this fills slot 3 and raises quiverIndex
            // to 4, after which further calls do nothing.
            quiverIndex++;
        }
    }

    /// <summary>
    /// Removes an arrow from the quiver
    /// </summary>
    /// <param name="selectedIndex"></param>
    public void RemoveArrow(int selectedIndex)
    {
        // selectedIndex addresses both selectedArrows and the quiver slots; RemoveAt shifts the
        // list down by one, and the slots are shifted the same way below so both stay aligned.
        Utils.Log("QuiverArrow: " + selectedIndex);
        Utils.Log("QuiverIndex: " + quiverIndex);

        UserManager.ArrowAmount arrowAmount = UserManager.instance.selectedArrows[selectedIndex];
        PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
            "desequipa_MUNICION_" + arrowAmount.arrow.GetComponent<GachaItem>().level + "_" + arrowAmount.arrow.arrowType + "_" + arrowAmount.arrow.damage.damageType);
        AnalyticsManager.instance.UseGUI();

        UserManager.instance.selectedArrows.RemoveAt(selectedIndex);
        // Example: slots 0 to 2 filled, quiverIndex 3. Removing 1 runs ReorderArrows(1), moving
        // slot 2 into 1 and emptying 2; removing 2 just empties slot 2. ReorderArrows must run
        // before the decrement because its loop bound uses the old count.
        if (selectedIndex < quiverIndex - 1)
        {
            ReorderArrows(selectedIndex);
        }
        else
        {
            quiverButtons[selectedIndex].image.sprite = emptyItem;
            quiverAmounts[selectedIndex].text = string.Empty;
            quiverButtonsScripts[selectedIndex].arrowButton = null;
        }

        quiverIndex--;
    }

    /// <summary>
    /// Change the order of the arrows
    /// </summary>
    /// <param name="index"></param>
    void ReorderArrows(int index)
    {
        Utils.Log("ReorderArrows: " + index);

        // Each step copies slot i+1 into slot i and empties i+1; the next step refills that slot
        // from the one after, so only the last filled slot ends empty.
        for (int i = index; i < quiverIndex - 1; i++)
        {
            quiverButtons[i].image.sprite = quiverButtons[i + 1].image.sprite;
            quiverButtonsScripts[i].arrowButton = quiverButtonsScripts[i + 1].arrowButton;
            quiverAmounts[i].text = quiverAmounts[i + 1].text;

            quiverButtons[i + 1].image.sprite = emptyItem;
            quiverAmounts[i + 1].text = string.Empty;
            quiverButtonsScripts[i + 1].arrowButton = null;
        }
    }

    /// <summary>
    /// Selecs a bow and equip it
    /// </summary>
    /// <param name="index"></param>
    void SelectBow(int index, bool init = false)
    {
        Utils.Log("Bow: " + index);

        // index is a position in UserManager.bows. Its button is disabled and the previously
        // equipped one re-enabled; when both are the same, the button just stays disabled.
        bowsButtons[index].interactable = false;
        if(selectedBow != index)
        {
            bowsButtons[selectedBow].interactable = true;
        }

        // The preview whose type matches the bow decides the switch, and its index becomes the new
        // selectedBow; if none matches, only the button states above change. The loop does not
        // stop at a match, so each preview of that type repeats the switch.
        for (int i = 0; i < bowPreviews.Count; i++)
        {
            if(bowPreviews[i].type.Equals(UserManager.instance.bows[index].type))
            {
                // Read before SetSelectedBow below, so the unequip record names the bow being
                // replaced; a bow without GachaItem is recorded at LVL1.
                Bow previousBow = UserManager.instance.bows[UserManager.instance.GetSelectedBow()];
                GachaItem previousGachaItem = previousBow.GetComponent<GachaItem>();
                if (previousGachaItem != null)
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "desequipa_ARCO_" + previousGachaItem.level + "_" + previousBow.type);
                }
                else
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "desequipa_ARCO_" + GachaManager.LEVELS.LVL1 + "_" + previousBow.type);
                }
                AnalyticsManager.instance.UseGUI();

                // The sound plays even when init is true; init only suppresses the item-name
                // message.
                SoundManager.instance.PlayClip(equipSound, false);
                // The old preview is hidden before selectedBow changes; starting from 0, the first
                // call hides preview 0 and shows the saved one.
                bowPreviews[selectedBow].gameObject.SetActive(false);
                selectedBow = i;
                bowPreviews[selectedBow].gameObject.SetActive(true);
                UserManager.instance.SetSelectedBow(selectedBow);

                Bow equippedBow = UserManager.instance.bows[UserManager.instance.GetSelectedBow()];
                GachaItem equippedGachaItem = equippedBow.GetComponent<GachaItem>();
                if (equippedGachaItem != null)
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "equipa_ARCO_" + equippedGachaItem.level + "_" + equippedBow.type);
                }
                else
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "equipa_ARCO_" + GachaManager.LEVELS.LVL1 + "_" + equippedBow.type);
                }
                AnalyticsManager.instance.UseGUI();

                // Unlike grid clicks this does not move the label, so the name appears wherever it
                // was last placed.
                if (!init)
                {
                    itemLocalized.localizedKey = equippedBow.GetComponent<ItemInfo>().objectName;
                    itemLocalized.UpdateText();

                    ShowMessage();
                }
            }
        }
    }

    /// <summary>
    /// Selecs a bracer and equip it
    /// </summary>
    /// <param name="index"></param>
    void SelectBracer(int index, bool init = false)
    {
        Utils.Log("Bracer: " + index);

        // Mirrors SelectBow with bracerPreviews, selectedBracer and the bracer records; the same
        // index rules apply.
        bracersButtons[index].interactable = false;
        if (selectedBracer != index)
        {
            bracersButtons[selectedBracer].interactable = true;
        }

        for (int i = 0; i < bracerPreviews.Count; i++)
        {
            if (bracerPreviews[i].type.Equals(UserManager.instance.bracers[index].type))
            {
                // Read before SetSelectedBracer so the unequip record names the bracer being
                // replaced.
                Bracer previousBracer = UserManager.instance.bracers[UserManager.instance.GetSelectedBracer()];
                GachaItem previousGachaItem = previousBracer.GetComponent<GachaItem>();
                if (previousGachaItem != null)
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "desequipa_BRAZAL_" + previousGachaItem.level + "_" + previousBracer.type);
                }
                else
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "desequipa_BRAZAL_" + GachaManager.LEVELS.LVL1 + "_" + previousBracer.type);
                }
                AnalyticsManager.instance.UseGUI();

                SoundManager.instance.PlayClip(equipSound, false);
                bracerPreviews[selectedBracer].gameObject.SetActive(false);
                selectedBracer = i;
                bracerPreviews[selectedBracer].gameObject.SetActive(true);
                UserManager.instance.SetSelectedBracer(selectedBracer);

                Bracer equippedBracer = UserManager.instance.bracers[UserManager.instance.GetSelectedBracer()];
                GachaItem equippedGachaItem = equippedBracer.GetComponent<GachaItem>();
                if (equippedGachaItem != null)
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "equipa_BRAZAL_" + equippedGachaItem.level + "_" + equippedBracer.type);
                }
                else
                {
                    PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor,
                        "equipa_BRAZAL_" + GachaManager.LEVELS.LVL1 + "_" + equippedBracer.type);
                }
                AnalyticsManager.instance.UseGUI();

                if (!init)
                {
                    itemLocalized.localizedKey = equippedBracer.GetComponent<ItemInfo>().objectName;
                    itemLocalized.UpdateText();

                    ShowMessage();
                }
            }
        }
    }

    public void ShowUI()
    {
        // Each panel is snapped to its off-screen transform first, so the tweens always start from
        // there even if the panel was left at rest.
        quiverPanel.transform.position = quiverLeftPos.position;
        backButton.transform.position = backLeftPos.position;
        goToBattlePanel.transform.position = goToBattleRightPos.position;
        inventoryPanel.transform.position = inventoryUpPos.position;

        // All moves take 0.6 s; the quiver and back button start after 0.3 s, the battle panel
        // after 0.4 s and the inventory after 0.5 s, so the inventory lands last at about 1.1 s.
        quiverPanel.transform.DOMove(quiverPos.position, 0.6f).SetDelay(0.3f).SetEase(Ease.OutBack);
        backButton.transform.DOMove(backPos.position, 0.6f).SetDelay(0.3f).SetEase(Ease.OutBack);
        goToBattlePanel.transform.DOMove(goToBattlePos.position, 0.6f).SetDelay(0.4f).SetEase(Ease.OutBack);
        inventoryPanel.transform.DOMove(inventoryPos.position, 0.6f).SetDelay(0.5f).SetEase(Ease.OutBounce);

        // The player model is put at its rest position at once, undoing HideUI's drop, then plays
        // ShowBow and cross-fades to Idle once that clip stops.
        anim.gameObject.transform.position = playerPos.position;
        anim.Play("ShowBow");

        StartCoroutine(WaitForAnimationEnd(anim, () =>
        {
            anim.CrossFade("Idle");
        }));
    }

    public void HideUI()
    {
        // Only the player model drops, in 0.15 s; the panels keep their positions until ShowUI
        // resets them.
        anim.gameObject.transform.DOMove(playerDownPos.position, 0.15f).SetEase(Ease.InBack);
    }

    protected IEnumerator WaitForAnimationEnd(Animation anim, System.Action callback)
    {
        // Polls every 0.1 s, so the callback runs up to about 0.1 s after the clip ends.
        // StartCoroutine runs this up to the first yield, so if nothing is playing the callback
        // runs at once inside ShowUI.
        while (anim.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }

        callback();
    }

    void ShowMessage()
    {
        // itemLocalized's Text starts transparent white, and every earlier tween on itemText is
        // killed so a new message starts fresh instead of blending with an older fade or move.
        itemLocalized.GetComponent<Text>().color = new Color(1, 1, 1, 0);
        for(int i = 0; i < tweens.Count; i++)
        {
            if(tweens[i] != null)
            {
                tweens[i].Kill();
            } 
        }
        // Fades in over 0.5 s and fades out over 1 s after a 1.5 s delay, so the name is gone
        // about 2.5 s after the call; meanwhile it moves to world Y 3 over 2 s.
        tweens.Add(itemText.DOFade(1, 0.5f));
        tweens.Add(itemText.DOFade(0, 1f).SetDelay(1.5f));
        tweens.Add(itemText.transform.DOMoveY(3, 2).SetEase(Ease.OutQuart));
    }
}
