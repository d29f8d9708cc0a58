/*
 * Runs a chest-opening screen and reveals its rewards one at a time. OnEnable spawns and shakes a
 * fresh chest, and UpdateChestType then skins it and has GachaManager generate the rewards, so it
 * relies on the chest OnEnable made. The first tap goes to OnClickChest and later taps to
 * OnClickAgainChest, which picks the next stage from itemIndex, showGold, showGems and extraItem:
 * each card, then gold, then gems, then an optional video-paid extra item. Each reveal chains
 * tweens GetItem → UpdateItem (face swap while edge-on) → FinishItem → PrepareNextItem, which
 * rebinds the chest button. Tutorial steps and first-time analytics are advanced along the way.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SmartLocalization;
using TMPro;

public class ChestPanel : MonoBehaviour
{
	/// <summary>
	/// GetItem sets GET_ITEM when a reveal starts; SkipStep speeds up tweens only while the step is
	/// GET_ITEM.
	/// </summary>
	public enum CHEST_STEPS
	{
		GET_ITEM,
		FINISH_ITEM
	}

	/// <summary>
	/// Gold multiplier drawn in ActivateVideoButton for level chests. UpdateItem shows goldReward
	/// times 2, 3 or 4, and OnVideoSuccess grants the extra share of the level's gold.
	/// </summary>
	public enum GOLD_REWARDS
	{
		NO_MULTIPLY,
		MULTIPLY_X2,
		MULTIPLY_X3,
		MULTIPLY_X4
	}

	[Header("Chest")]
	public GameObject chestPrefab;

	public Button chestButton;

	public Button backButton;

	public ParticleSystem smokeParticles;

	private ChestModel chest;

	/// <summary>
	/// UpdateChestType puts one of these on both the chest model and its chains, chosen by chest
	/// type.
	/// </summary>
	public Material freeChestMaterial;

	public Material skullsChestMaterial;

	public Material woodenChestMaterial;

	public Material epicChestMaterial;

	public Material magicChestMaterial;

	public Material evilChestMaterial;

	[Header("Sounds")]
	public AudioClip openChestSound;

	public AudioClip getCardSound;

	public AudioClip cardPathSound;

	public AudioClip unlockSound;

	[Header("Cards")]
	public Sprite notFullSprite;

	public Sprite fullSprite;

	/// <summary>
	/// Awake copies the world positions of these three transforms into path once, so moving them
	/// later does not change the card's flight.
	/// </summary>
	public Transform initCardPos;

	public Transform midCardPos;

	public Transform finalCardPos;

	public SpriteRenderer questionCard;

	public SpriteRenderer questionMark;

	public LocalizedTextMesh cardName;

	public LocalizedTextMesh unlockedName;

	public TextMeshPro cardAmount;

	public GameObject progress;

	public Image fillProgress;

	public Text gachaInfo;

	/// <summary>
	/// GetQuestionSprite turns on the one matching the card's rarity; GetItem turns on the gray one
	/// for the gold and gems stages.
	/// </summary>
	public ParticleSystem commonParticles;

	public ParticleSystem rareParticles;

	public ParticleSystem epicParticles;

	public ParticleSystem grayParticles;

	/// <summary>
	/// Three waypoints, init → mid → final, that the face-down card follows out of the chest.
	/// </summary>
	private Vector3[] path;

	[Header("Items")]
	public Sprite commonSprite;

	public Sprite rareSprite;

	public Sprite epicSprite;

	[Header("Gold")]
	public Sprite goldQuestionSprite;

	public Sprite goldSprite;

	/// <summary>
	/// Set when the extra-item stage starts; it mutes the card sound on the next tap and makes
	/// UpdateItem show extraReward instead of a regular reward.
	/// </summary>
	private bool extraItem;

	/// <summary>
	/// Index of the next card in currentRewards. PrepareCard advances it when a card face is shown,
	/// so during the gold and gems stages it equals the reward count.
	/// </summary>
	private int itemIndex;

	/// <summary>
	/// Set by OnClickAgainChest once the cards are used up; from then on GetItem shows gold or gems
	/// instead of a card.
	/// </summary>
	private bool showGold;

	/// <summary>
	/// Set true by UpdateItem after gold is revealed and set false by the gems reveal, so the gems
	/// stage runs at most once per chest.
	/// </summary>
	private bool showGems;

	/// <summary>
	/// Progress data of the last card prepared by PrepareCard; FinishItem tweens the bar toward it
	/// and PrepareNextItem writes its final count.
	/// </summary>
	private GachaManager.CardAmountInfo amountInfo;

	[Header("Gems")]
	public Sprite gemsQuestionSprite;

	public Sprite gemsSprite;

	private GachaManager.CHEST_TYPES type;

	[Header("Video")]
	public Text upText;

	public Button videoButton;

	private CHEST_STEPS chestStep;

	private GOLD_REWARDS goldMultiplier;

	/// <summary>
	/// Cumulative thresholds for one roll in [0,1]. With the defaults, a roll ≤ 0.4 gives x2, ≤
	/// 0.75 gives x3, and anything higher gives x4, so quadrupleProb itself is never read.
	/// </summary>
	public float doubleProb = 0.4f;

	public float tripleProb = 0.35f;

	public float quadrupleProb = 0.25f;

	/// <summary>
	/// ActivateVideoButton sets this to one of the four label keys below, depending on the offer
	/// and the rolled multiplier.
	/// </summary>
	public LocalizedAsset buttonText;

	public string multiplyX2Label = "MULTIPLY_X2_LABEL";

	public string multiplyX3Label = "MULTIPLY_X3_LABEL";

	public string multiplyX4Label = "MULTIPLY_X4_LABEL";

	public string spinItLabel = "SPIN_IT_LABEL";

	/// <summary>
	/// Tweens of the reveal in progress, kept so SkipStep can raise their time scale. FinishItem
	/// clears the list, and each skip clears it too.
	/// </summary>
	private List<Tweener> tweenersMovement;

	private List<Tweener> tweenersScale;

	private Tweener shakeTween;

	/// <summary>
	/// Looping pulse sequences on the video button, kept so the next offer can kill them.
	/// </summary>
	private Sequence videoScaleX;

	private Sequence videoScaleY;

	/// <summary>
	/// Blocks repeated skips: it is cleared by a skip and set again after skipTime (0.3 s) by
	/// WaitToEnableSkip.
	/// </summary>
	private bool skipAvailable = true;

	private WaitForSeconds skipTime;

	/// <summary>
	/// Builds the reusable lists, the skip delay and the card path once, before any OnEnable.
	/// </summary>
	private void Awake()
	{
		tweenersMovement = new List<Tweener>();
		tweenersScale = new List<Tweener>();
		skipTime = new WaitForSeconds(0.3f);
		path = new Vector3[3];
		path[0] = initCardPos.position;
		path[1] = midCardPos.position;
		path[2] = finalCardPos.position;
	}

	/// <summary>
	/// Resets the reveal stage and spawns a new chest under this panel, starting an endless shake
	/// that OnClickChest kills. All result widgets are hidden until a reveal shows them.
	/// </summary>
	private void OnEnable()
	{
		itemIndex = 0;
		showGold = false;
		showGems = false;
		extraItem = false;
		chest = UnityEngine.Object.Instantiate(chestPrefab, base.transform).GetComponent<ChestModel>();
		shakeTween = chest.transform.DOShakePosition(1f, Vector3.up * 30f, 1, 180f).SetLoops(-1);
		// Listeners are removed before adding, so re-enabling the panel does not stack several
		// OnClickChest handlers.
		chestButton.onClick.RemoveAllListeners();
		chestButton.onClick.AddListener(delegate
		{
			OnClickChest();
		});
		cardName.gameObject.SetActive(value: false);
		unlockedName.gameObject.SetActive(value: false);
		cardAmount.gameObject.SetActive(value: false);
		progress.SetActive(value: false);
		backButton.onClick.RemoveAllListeners();
		backButton.gameObject.SetActive(value: false);
		videoButton.onClick.RemoveAllListeners();
		videoButton.gameObject.SetActive(value: false);
		upText.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Destroys this opening's chest instance, so the next OnEnable starts from a new prefab copy.
	/// </summary>
	private void OnDisable()
	{
		itemIndex = 0;
		showGold = false;
		showGems = false;
		extraItem = false;
		UnityEngine.Object.Destroy(chest.gameObject);
	}

	/// <summary>
	/// Skins the chest for the given type and has GachaManager generate that type's rewards. Only
	/// the free and skulls chests log analytics, and only the wooden to evil chests pass shopChest.
	/// A type not listed changes only the stored type.
	/// </summary>
	public void UpdateChestType(GachaManager.CHEST_TYPES chestType, bool shopChest)
	{
		type = chestType;
		switch (chestType)
		{
		case GachaManager.CHEST_TYPES.FREE_CHEST:
			chest.model.material = freeChestMaterial;
			chest.UpdateChainsMaterial(freeChestMaterial);
			GachaManager.instance.GenerateFreeChestRewards();
			AnalyticsManager.instance.FreeChest();
			break;
		case GachaManager.CHEST_TYPES.SKULLS_CHEST:
			chest.model.material = skullsChestMaterial;
			chest.UpdateChainsMaterial(skullsChestMaterial);
			GachaManager.instance.GenerateSkullsChestRewards();
			AnalyticsManager.instance.SkullChest();
			break;
		case GachaManager.CHEST_TYPES.WOODEN_CHEST:
			chest.model.material = woodenChestMaterial;
			chest.UpdateChainsMaterial(woodenChestMaterial);
			GachaManager.instance.GenerateWoodenChestRewards(shopChest);
			break;
		case GachaManager.CHEST_TYPES.EPIC_CHEST:
			chest.model.material = epicChestMaterial;
			chest.UpdateChainsMaterial(epicChestMaterial);
			GachaManager.instance.GenerateEpicChestRewards(shopChest);
			break;
		case GachaManager.CHEST_TYPES.MAGIC_CHEST:
			chest.model.material = magicChestMaterial;
			chest.UpdateChainsMaterial(magicChestMaterial);
			GachaManager.instance.GenerateMagicChestRewards(shopChest);
			break;
		case GachaManager.CHEST_TYPES.EVIL_CHEST:
			chest.model.material = evilChestMaterial;
			chest.UpdateChainsMaterial(evilChestMaterial);
			GachaManager.instance.GenerateEvilChestRewards(shopChest);
			break;
		case GachaManager.CHEST_TYPES.LEVEL_CHEST:
			chest.model.material = freeChestMaterial;
			chest.UpdateChainsMaterial(freeChestMaterial);
			{
				// During tutorial step 15 the level chest gets the tutorial rewards and moves the
				// tutorial to step 16; otherwise it gets normal level rewards.
				if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP15))
				{
					GachaManager.instance.GenerateTutorialRewards();
					TutorialManager.instance.FinishStep();
					TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP16);
				}
				else
				{
					GachaManager.instance.GenerateLevelRewards();
				}
				break;
			}
		}
	}

	/// <summary>
	/// First tap. It records tutorial and first-time progress, plays the opening effects and starts
	/// the first reveal. With an empty reward list it jumps to OnClickAgainChest, where itemIndex 0
	/// &lt; 0 fails and showGold is false, so gold is shown first.
	/// </summary>
	public void OnClickChest()
	{
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP16))
		{
			PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaAbrirCofre_1);
			AnalyticsManager.instance.FtueStepEvent(false, false, false);
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP17);
		}
		else if (PersistentDataObject.instance.GetFtueStep() == FTUE_STEP_NAME.PulsaReward_2)
		{
			PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaAbrirCofre_2);
			AnalyticsManager.instance.FtueStepEvent(false, false, false);
		}
		// Drops this handler so another tap cannot replay the opening. Kill with complete set to
		// true ends the shake at its final position.
		chestButton.onClick.RemoveAllListeners();
		SoundManager.instance.PlayClip(openChestSound, false);
		shakeTween.Kill(complete: true);
		chest.chestAnim.Play("open_chest");
		chest.ejectParts.EjectBroken(destroyFlag: false);
		chest.auraParticles.Play();
		smokeParticles.Play();
		chest.lightAnimation.Play();
		if (GachaManager.instance.currentRewards.Count > 0)
		{
			GetItem();
			// Taps skip animations only after the tutorial; during it, the chest button stays
			// silent until PrepareNextItem binds OnClickAgainChest.
			if (GameManager.instance.tutorialDone)
			{
				chestButton.onClick.AddListener(delegate
				{
					SkipStep();
				});
			}
		}
		else
		{
			OnClickAgainChest();
		}
	}

	/// <summary>
	/// Chooses the next stage, in this order: remaining cards, gold (once), gems, the extra-item
	/// offer, and finally the back button alone. Each stage that reveals something returns early
	/// after rebinding the skip listener.
	/// </summary>
	public void OnClickAgainChest()
	{
		Utils.Log("OnClickAgainChest");
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP18))
		{
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP19);
		}
		chestButton.onClick.RemoveAllListeners();
		if (!extraItem)
		{
			SoundManager.instance.PlayClip(getCardSound, false);
		}
		if (itemIndex < GachaManager.instance.currentRewards.Count)
		{
			DeactiveItem();
			GetItem();
			if (GameManager.instance.tutorialDone)
			{
				chestButton.onClick.AddListener(delegate
				{
					SkipStep();
				});
			}
			return;
		}
		if (!showGold)
		{
			showGold = true;
			DeactiveItem();
			GetItem();
			if (GameManager.instance.tutorialDone)
			{
				chestButton.onClick.AddListener(delegate
				{
					SkipStep();
				});
			}
			return;
		}
		// Gems come only after the gold reveal has set showGems, and only when gemsReward is
		// positive; otherwise this stage is skipped.
		if (showGems && GachaManager.instance.gemsReward > 0)
		{
			DeactiveItem();
			GetItem();
			if (GameManager.instance.tutorialDone)
			{
				chestButton.onClick.AddListener(delegate
				{
					SkipStep();
				});
			}
			return;
		}
		// The extra item is offered only after the tutorial, never for level chests, once per
		// chest, when GachaManager has an extra reward and the device is online. Offline it falls
		// through to the closing stage.
		if (GameManager.instance.tutorialDone && !type.Equals(GachaManager.CHEST_TYPES.LEVEL_CHEST) && !extraItem && GachaManager.instance.extraReward != null)
		{
			if (!Application.internetReachability.Equals(NetworkReachability.NotReachable))
			{
				extraItem = true;
				Utils.Log("GetExtraItem");
				DeactiveItem();
				GetExtraItem();
				// The back button here declines the offer. It clears any multiplier, may open the
				// rate-us prompt and closes the panel.
				backButton.gameObject.SetActive(value: true);
				backButton.onClick.RemoveAllListeners();
				backButton.onClick.AddListener(delegate
				{
					goldMultiplier = GOLD_REWARDS.NO_MULTIPLY;
					if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.CogeRecompensa_2_2))
					{
						PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBack_3);
						AnalyticsManager.instance.FtueStepEvent(false, false, false);
						PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.FinFtue);
						AnalyticsManager.instance.FtueStepEvent(false, false, false);
					}
					// The range test relies on the declaration order of CHEST_TYPES, from
					// WOODEN_CHEST to EVIL_CHEST.
					if (!GameManager.instance.rateUsShown && type >= GachaManager.CHEST_TYPES.WOODEN_CHEST && type <= GachaManager.CHEST_TYPES.EVIL_CHEST)
					{
						GameManager.instance.DoRateUs();
						GUIManagerMenu.instance.OpenRateUs();
					}
					SoundManager.instance.PlayClip(GUIManagerMenu.instance.backSound, false);
					DeactiveItem();
					GUIManagerMenu.instance.CloseChestPanel();
				});
				return;
			}
		}
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP19))
		{
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP20);
		}
		// Closing stage: extraItem is cleared, the last card hidden, and only the back button
		// remains. Its handler also finishes tutorial step 20 when that step is current.
		extraItem = false;
		DeactiveItem();
		backButton.gameObject.SetActive(value: true);
		backButton.onClick.RemoveAllListeners();
		backButton.onClick.AddListener(delegate
		{
			goldMultiplier = GOLD_REWARDS.NO_MULTIPLY;
			if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.CogeRecompensa_2_2))
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBack_3);
				AnalyticsManager.instance.FtueStepEvent(false, false, false);
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.FinFtue);
				AnalyticsManager.instance.FtueStepEvent(false, false, false);
			}
			if (!GameManager.instance.rateUsShown && type >= GachaManager.CHEST_TYPES.WOODEN_CHEST && type <= GachaManager.CHEST_TYPES.EVIL_CHEST)
			{
				GameManager.instance.DoRateUs();
				GUIManagerMenu.instance.OpenRateUs();
			}
			SoundManager.instance.PlayClip(GUIManagerMenu.instance.backSound, false);
			DeactiveItem();
			GUIManagerMenu.instance.CloseChestPanel();
			if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP20))
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBack_1);
				AnalyticsManager.instance.FtueStepEvent(false, false, false);
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CargaMenuPrincipal);
				AnalyticsManager.instance.FtueStepEvent(false, false, false);
				TutorialManager.instance.FinishStep();
				TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP21);
			}
		});
		Utils.Log("BackButtonOn");
	}

	/// <summary>
	/// The sprite is picked from the stage: a card while gold is not reached, then gold, then gems.
	/// While showGold is false, itemIndex must be below currentRewards.Count. The tweens are kept in
	/// tweenersMovement so SkipStep can speed them up.
	/// </summary>
	private void GetItem()
	{
		chestStep = CHEST_STEPS.GET_ITEM;
		grayParticles.gameObject.SetActive(value: false);
		if (!showGold)
		{
			questionCard.sprite = GetQuestionSprite(GachaManager.instance.currentRewards[itemIndex].element.GetComponent<GachaItem>().rarity);
		}
		else if (!showGems)
		{
			grayParticles.gameObject.SetActive(value: true);
			questionCard.sprite = goldQuestionSprite;
		}
		else
		{
			grayParticles.gameObject.SetActive(value: true);
			questionCard.sprite = gemsQuestionSprite;
		}
		questionMark.gameObject.SetActive(value: true);
		// The card starts invisible at the chest. Timeline: the chest hops up (0–0.25 s) and
		// bounces down (to 0.75 s), while the card grows (0.25–0.45 s) and flies the path
		// (0.25–0.75 s).
		questionCard.transform.localScale = Vector3.zero;
		questionCard.transform.position = initCardPos.position;
		questionCard.gameObject.SetActive(value: true);
		tweenersMovement.Add(chest.transform.DOMoveY(1f, 0.25f).SetEase(Ease.OutExpo));
		tweenersMovement.Add(chest.transform.DOMoveY(-1f, 0.5f).SetDelay(0.25f).SetEase(Ease.OutBounce));
		tweenersMovement.Add(questionCard.transform.DOScale(100f, 0.2f).SetDelay(0.25f).SetEase(Ease.OutExpo)
			.OnComplete(PlayPathSound));
		tweenersMovement.Add(questionCard.transform.DOPath(path, 0.5f, PathType.CatmullRom, PathMode.Full3D, 20).SetDelay(0.25f).SetEase(Ease.OutExpo));
		// The card squeezes to zero width at 0.75 s, so UpdateItem can swap the face while it is
		// edge-on, and then reopens by 1.25 s.
		tweenersMovement.Add(questionCard.transform.DOScaleX(0f, 0.25f).SetDelay(0.5f).SetEase(Ease.InFlash)
			.OnComplete(UpdateItem));
		// For level chest gold after the tutorial, the flip ends in the gold video offer instead
		// of FinishItem; the gems stage that follows ends in FinishItem. The back button appears at
		// once so the player can leave without watching.
		if (GameManager.instance.tutorialDone && type.Equals(GachaManager.CHEST_TYPES.LEVEL_CHEST) && showGold && !showGems)
		{
			tweenersMovement.Add(questionCard.transform.DOScaleX(100f, 0.5f).SetDelay(0.75f).SetEase(Ease.OutExpo)
				.OnComplete(ActivateVideoButton));
			backButton.gameObject.SetActive(value: true);
			backButton.onClick.RemoveAllListeners();
			backButton.onClick.AddListener(delegate
			{
				if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.CogeRecompensa_2_2))
				{
					PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaBack_3);
					AnalyticsManager.instance.FtueStepEvent(false, false, false);
					PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.FinFtue);
					AnalyticsManager.instance.FtueStepEvent(false, false, false);
				}
				goldMultiplier = GOLD_REWARDS.NO_MULTIPLY;
				SoundManager.instance.PlayClip(GUIManagerMenu.instance.backSound, false);
				DeactiveItem();
				GUIManagerMenu.instance.CloseChestPanel();
			});
		}
		else
		{
			tweenersMovement.Add(questionCard.transform.DOScaleX(100f, 0.5f).SetDelay(0.75f).SetEase(Ease.OutExpo)
				.OnComplete(FinishItem));
		}
		// Before both the tutorial and the first-time flow are done, the reveal is logged with the
		// reward's name. The itemIndex checks come first, so the gold entry is written only when
		// itemIndex is past 2.
		if (!GameManager.instance.tutorialDone && !GameManager.instance.ftueDone)
		{
			if (itemIndex == 0)
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CogeRecompensa_1_1);
				PersistentDataObject.instance.SetString(STRING_PARAMS.nombreRecompensa, GachaManager.instance.currentRewards[itemIndex].element.GetComponent<ItemInfo>().previewElementType.ToString());
				AnalyticsManager.instance.FtueStepEvent(false, true, false);
			}
			else if (itemIndex == 1)
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CogeRecompensa_1_2);
				PersistentDataObject.instance.SetString(STRING_PARAMS.nombreRecompensa, GachaManager.instance.currentRewards[itemIndex].element.GetComponent<ItemInfo>().previewElementType.ToString());
				AnalyticsManager.instance.FtueStepEvent(false, true, false);
			}
			else if (itemIndex == 2)
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CogeRecompensa_1_3);
				PersistentDataObject.instance.SetString(STRING_PARAMS.nombreRecompensa, GachaManager.instance.currentRewards[itemIndex].element.GetComponent<ItemInfo>().previewElementType.ToString());
				AnalyticsManager.instance.FtueStepEvent(false, true, false);
			}
			else if (showGold)
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CogeRecompensa_1_4);
				PersistentDataObject.instance.SetString(STRING_PARAMS.nombreRecompensa, "GOLD_REWARD");
				AnalyticsManager.instance.FtueStepEvent(false, true, false);
			}
		}
		else
		{
			// After the tutorial but before the first-time flow ends, only the first card of the
			// second chest and the gold that follows it are logged, each keyed on the previous
			// recorded step.
			if (!GameManager.instance.tutorialDone || GameManager.instance.ftueDone)
			{
				return;
			}
			if (itemIndex == 0 && PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaAbrirCofre_2))
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CogeRecompensa_2_1);
				PersistentDataObject.instance.SetString(STRING_PARAMS.nombreRecompensa, GachaManager.instance.currentRewards[itemIndex].element.GetComponent<ItemInfo>().previewElementType.ToString());
				AnalyticsManager.instance.FtueStepEvent(false, true, false);
			}
			else if (showGold && PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.CogeRecompensa_2_1))
			{
				PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.CogeRecompensa_2_2);
				PersistentDataObject.instance.SetString(STRING_PARAMS.nombreRecompensa, "GOLD_REWARD");
				AnalyticsManager.instance.FtueStepEvent(false, true, false);
			}
		}
	}

	/// <summary>
	/// Same opening motion as GetItem, but on a linear path and without a flip. It ends in the
	/// video offer, so the card stays face-down until OnVideoSuccess turns it. These tweens are not
	/// in tweenersMovement, so SkipStep leaves them alone.
	/// </summary>
	private void GetExtraItem()
	{
		questionCard.sprite = GetQuestionSprite(GachaManager.instance.extraReward.element.GetComponent<GachaItem>().rarity);
		questionMark.gameObject.SetActive(value: true);
		questionCard.transform.localScale = Vector3.zero;
		questionCard.transform.position = initCardPos.position;
		questionCard.gameObject.SetActive(value: true);
		chest.transform.DOMoveY(1f, 0.25f).SetEase(Ease.OutExpo);
		chest.transform.DOMoveY(-1f, 0.5f).SetDelay(0.25f).SetEase(Ease.OutBounce);
		questionCard.transform.DOScale(100f, 0.2f).SetDelay(0.25f).SetEase(Ease.OutExpo)
			.OnComplete(PlayPathSound);
		questionCard.transform.DOPath(path, 0.5f, PathType.Linear, PathMode.Full3D, 10).SetDelay(0.25f).SetEase(Ease.OutExpo)
			.OnComplete(ActivateVideoButton);
	}

	/// <summary>
	/// Hides the current card and every label; the next reveal or UpdateItem turns back on what it
	/// needs.
	/// </summary>
	public void DeactiveItem()
	{
		questionCard.transform.DOScale(0f, 0.15f).SetEase(Ease.OutExpo);
		questionCard.gameObject.SetActive(value: false);
		cardName.gameObject.SetActive(value: false);
		unlockedName.gameObject.SetActive(value: false);
		cardAmount.gameObject.SetActive(value: false);
		progress.SetActive(value: false);
	}

	/// <summary>
	/// Runs while the card is edge-on and fills in its face. The extra item takes priority, then a
	/// regular card, then gold or gems according to the flags.
	/// </summary>
	private void UpdateItem()
	{
		questionMark.gameObject.SetActive(value: false);
		cardName.gameObject.SetActive(value: true);
		cardAmount.gameObject.SetActive(value: true);
		unlockedName.gameObject.SetActive(value: false);
		if (extraItem)
		{
			PrepareCard(GachaManager.instance.extraReward);
			return;
		}
		if (!showGold)
		{
			PrepareCard(GachaManager.instance.currentRewards[itemIndex]);
			return;
		}
		// A multiplier other than NO_MULTIPLY is drawn when the gold video is offered. After the
		// video succeeded, gold is shown again with the boosted amount instead of moving on to
		// gems, even though showGems is already true; the multiplier is then cleared, so the next
		// stage reveals the gems.
		if (!showGems || !goldMultiplier.Equals(GOLD_REWARDS.NO_MULTIPLY))
		{
			questionCard.sprite = goldSprite;
			cardName.localizedKey = "GOLD_NAME";
			cardName.UpdateText();
			if (goldMultiplier.Equals(GOLD_REWARDS.NO_MULTIPLY))
			{
				// Example: goldReward 50 with MULTIPLY_X3 shows "x150".
				cardAmount.text = "x" + GachaManager.instance.goldReward;
			}
			else if (goldMultiplier.Equals(GOLD_REWARDS.MULTIPLY_X2))
			{
				cardAmount.text = "x" + GachaManager.instance.goldReward * 2;
			}
			else if (goldMultiplier.Equals(GOLD_REWARDS.MULTIPLY_X3))
			{
				cardAmount.text = "x" + GachaManager.instance.goldReward * 3;
			}
			else if (goldMultiplier.Equals(GOLD_REWARDS.MULTIPLY_X4))
			{
				cardAmount.text = "x" + GachaManager.instance.goldReward * 4;
			}
			goldMultiplier = GOLD_REWARDS.NO_MULTIPLY;
			showGems = true;
		}
		else if (GachaManager.instance.gemsReward > 0)
		{
			questionCard.sprite = gemsSprite;
			cardName.localizedKey = "GEMS_NAME";
			cardName.UpdateText();
			cardAmount.text = "x" + GachaManager.instance.gemsReward;
			showGems = false;
		}
	}

	/// <summary>
	/// Shows the card's progress as it was before this reward; FinishItem then animates it up to
	/// the new total. Example: amount 12, reward 5, needed 20 shows "7/20" and fill 0.35, then the
	/// bar tweens to 0.6 and the text becomes "12/20".
	/// </summary>
	private void PrepareCard(GachaManager.ItemReward itemReward)
	{
		ItemInfo itemInfo = itemReward.element.GetComponent<ItemInfo>();
		questionCard.sprite = itemInfo.gameIcon;
		cardName.localizedKey = itemInfo.objectName;
		cardName.UpdateText();
		amountInfo = itemReward.element.GetComponent<GachaItem>().amountInfo;
		gachaInfo.text = (amountInfo.amount - itemReward.amount).ToString() + "/" + amountInfo.amountNeeded;
		fillProgress.fillAmount = (float)(amountInfo.amount - itemReward.amount) / (float)amountInfo.amountNeeded;
		// A zero starting fill means the player had none of this item before, so the unlock sound
		// plays and the unlocked label appears.
		if (fillProgress.fillAmount == 0f)
		{
			SoundManager.instance.PlayClip(unlockSound, false);
			unlockedName.gameObject.SetActive(value: true);
		}
		if (amountInfo.amount >= amountInfo.amountNeeded)
		{
			fillProgress.sprite = fullSprite;
		}
		else
		{
			fillProgress.sprite = notFullSprite;
		}
		progress.SetActive(value: true);
		cardAmount.text = "x" + itemReward.amount;
		// The index advances here, when the face is shown, so the extra item also pushes it past
		// the reward count.
		itemIndex++;
	}

	/// <summary>
	/// Ends a reveal. Its tweens leave the skip list, the chest button goes silent while the
	/// progress bar fills, and PrepareNextItem runs when the fill is done.
	/// </summary>
	private void FinishItem()
	{
		chestButton.onClick.RemoveAllListeners();
		tweenersMovement.Clear();
		tweenersScale.Clear();
		tweenersMovement.Add(fillProgress.DOFillAmount((float)amountInfo.amount / (float)amountInfo.amountNeeded, 0.5f).SetEase(Ease.OutExpo).OnComplete(PrepareNextItem));
		if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP17))
		{
			TutorialManager.instance.FinishStep();
			TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP18);
		}
	}

	/// <summary>
	/// Writes the final count and binds the next tap to OnClickAgainChest, which moves to the
	/// following stage.
	/// </summary>
	private void PrepareNextItem()
	{
		gachaInfo.text = amountInfo.amount + "/" + amountInfo.amountNeeded;
		chestButton.onClick.RemoveAllListeners();
		chestButton.onClick.AddListener(delegate
		{
			OnClickAgainChest();
		});
	}

	/// <summary>
	/// Turns off all four particle systems and then enables only the one for the rarity. An
	/// unlisted rarity gets the common sprite with no particles.
	/// </summary>
	private Sprite GetQuestionSprite(GachaManager.RARITY rarity)
	{
		commonParticles.gameObject.SetActive(value: false);
		rareParticles.gameObject.SetActive(value: false);
		epicParticles.gameObject.SetActive(value: false);
		grayParticles.gameObject.SetActive(value: false);
		switch (rarity)
		{
		case GachaManager.RARITY.COMMON:
			commonParticles.gameObject.SetActive(value: true);
			return commonSprite;
		case GachaManager.RARITY.RARE:
			rareParticles.gameObject.SetActive(value: true);
			return rareSprite;
		case GachaManager.RARITY.EPIC:
			epicParticles.gameObject.SetActive(value: true);
			return epicSprite;
		default:
			return commonSprite;
		}
	}

	private void PlayPathSound()
	{
		SoundManager.instance.PlayClip(cardPathSound, false);
	}

	/// <summary>
	/// While a reveal is starting, every tween not yet complete is made to run three times faster,
	/// and further skips are locked for 0.3 s. The list is cleared either way, so a later tap
	/// cannot speed the same tweens again; they simply keep running.
	/// </summary>
	private void SkipStep()
	{
		if (!skipAvailable)
		{
			return;
		}
		if (chestStep.Equals(CHEST_STEPS.GET_ITEM))
		{
			for (int i = 0; i < tweenersMovement.Count; i++)
			{
				if (!tweenersMovement[i].IsComplete())
				{
					tweenersMovement[i].timeScale = 3f;
					skipAvailable = false;
					StartCoroutine(WaitToEnableSkip());
				}
			}
		}
		tweenersMovement.Clear();
	}

	private IEnumerator WaitToEnableSkip()
	{
		yield return skipTime;
		skipAvailable = true;
	}

	/// <summary>
	/// Offers a rewarded video. For level chests after the tutorial it rolls the gold multiplier
	/// and binds a MULTIPLY_GOLD request; otherwise it offers an ITEM_EXTRA spin and leaves
	/// goldMultiplier as it was.
	/// </summary>
	private void ActivateVideoButton()
	{
		videoButton.gameObject.SetActive(AdsManager.isAdAvai());
		upText.gameObject.SetActive(AdsManager.isAdAvai());
		videoButton.onClick.RemoveAllListeners();
		videoButton.transform.localScale = new Vector3(1.65f, 1.35f, 1f);
		// The pulses of the previous offer are killed, so they do not pile up on the button.
		if (videoScaleX != null)
		{
			videoScaleX.Kill();
			videoScaleY.Kill();
		}
		// Each pulse yoyos the scale three times inside a sequence that itself yoyos forever,
		// until the next offer kills it.
		videoScaleX = DOTween.Sequence().Append(videoButton.transform.DOScaleX(1.8f, 0.5f).SetDelay(0.25f).SetLoops(3, LoopType.Yoyo)).SetLoops(-1, LoopType.Yoyo);
		videoScaleX.Play();
		videoScaleY = DOTween.Sequence().Append(videoButton.transform.DOScaleY(1.5f, 0.5f).SetDelay(0.25f).SetLoops(3, LoopType.Yoyo)).SetLoops(-1, LoopType.Yoyo);
		videoScaleY.Play();
		if (GameManager.instance.tutorialDone && type.Equals(GachaManager.CHEST_TYPES.LEVEL_CHEST))
		{
			// Example with the default probabilities: a roll of 0.6 exceeds 0.4 but is within
			// 0.75, so it picks x3 and the x3 label.
			float roll = UnityEngine.Random.Range(0f, 1f);
			if (roll <= doubleProb)
			{
				goldMultiplier = GOLD_REWARDS.MULTIPLY_X2;
				buttonText.localizedKey = multiplyX2Label;
			}
			else if (roll <= tripleProb + doubleProb)
			{
				goldMultiplier = GOLD_REWARDS.MULTIPLY_X3;
				buttonText.localizedKey = multiplyX3Label;
			}
			else
			{
				goldMultiplier = GOLD_REWARDS.MULTIPLY_X4;
				buttonText.localizedKey = multiplyX4Label;
			}
			buttonText.UpdateText();
			AdsManager.instance.PrepareRewardRequest(AD_TYPES.MULTIPLY_GOLD);
			videoButton.onClick.AddListener(delegate
			{
				AdsManager.instance.RequestReward(AD_TYPES.MULTIPLY_GOLD);
			});
		}
		else
		{
			buttonText.localizedKey = spinItLabel;
			buttonText.UpdateText();
			AdsManager.instance.PrepareRewardRequest(AD_TYPES.ITEM_EXTRA);
			videoButton.onClick.AddListener(delegate
			{
				AdsManager.instance.RequestReward(AD_TYPES.ITEM_EXTRA);
			});
		}
		Utils.Log("REQUESTREWARD_GOLD_MULTIPLIER: " + goldMultiplier);
	}

	/// <summary>
	/// Called once the video has paid out. For a level chest, X2 adds one more currentGoldReward
	/// and X3 adds two; any other value adds three. Other chests ask GachaManager to update the
	/// extra reward. It then runs the same flip timings as GetItem, UpdateItem at 0.75 s and
	/// FinishItem at 1.25 s, so the boosted gold or the extra card is shown and the next tap
	/// continues.
	/// </summary>
	public void OnVideoSuccess()
	{
		videoButton.onClick.RemoveAllListeners();
		videoButton.gameObject.SetActive(value: false);
		upText.gameObject.SetActive(value: false);
		Utils.Log("VIDEOSUCCESS_GOLD_MULTIPLIER: " + goldMultiplier);
		if (type.Equals(GachaManager.CHEST_TYPES.LEVEL_CHEST))
		{
			if (goldMultiplier.Equals(GOLD_REWARDS.MULTIPLY_X2))
			{
				GachaManager.instance.extraGoldReward = LevelManager.instance.currentGoldReward;
				UserManager.instance.ModifyGold(GachaManager.instance.extraGoldReward);
			}
			else if (goldMultiplier.Equals(GOLD_REWARDS.MULTIPLY_X3))
			{
				GachaManager.instance.extraGoldReward = LevelManager.instance.currentGoldReward * 2;
				UserManager.instance.ModifyGold(GachaManager.instance.extraGoldReward);
			}
			else
			{
				GachaManager.instance.extraGoldReward = LevelManager.instance.currentGoldReward * 3;
				UserManager.instance.ModifyGold(GachaManager.instance.extraGoldReward);
			}
		}
		else
		{
			GachaManager.instance.UpdateExtraReward();
		}
		questionCard.transform.DOScaleX(0f, 0.25f).SetDelay(0.5f).SetEase(Ease.InFlash)
			.OnComplete(UpdateItem);
		questionCard.transform.DOScaleX(100f, 0.5f).SetDelay(0.75f).SetEase(Ease.OutExpo)
			.OnComplete(FinishItem);
	}

	/// <summary>
	/// Only logs; the video button and the back button stay as they were, so the player can try
	/// again or leave.
	/// </summary>
	public void OnVideoFailed()
	{
		Utils.Log("On Chest Video Failed");
	}
}
