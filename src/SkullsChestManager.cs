/*
 * Runs a daily chest that fills with skulls, keeping one persistent instance's count, chest
 * sprites, fill bar and button listener in step with the values mirrored on GameManager.instance.
 * On enable it decides whether the chest is unlocked and collecting skulls or locked. When locked,
 * a coroutine ticks once a second to show the countdown and unlocks the chest at the stored
 * next-unlock time. Reaching maxSkulls starts a looping pulse and wires the button to open the
 * chest. Opening it sets the next unlock, resets the chest to locked, posts a notification for
 * that moment and restarts the countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class SkullsChestManager : MonoBehaviour {
	public Button skullChestButton;
	public Text skullInfo;
	public Image skullFill;
	public Sprite notFullSprite;
	public Sprite fullSprite;

	/// <summary>
	/// Cap for the count and divisor for the fill ratio in GetSkullsFill.
	/// </summary>
	public int maxSkulls = 50;
	public GameObject progressBar;
	public GameObject unlockLabel;
	
	public AudioClip skullChestSound;

	[Header("")]
	
	public int skullsGained;

	/// <summary>
	/// True while the chest collects skulls; cleared by LockSkullChest and by a click that opens
	/// the chest.
	/// </summary>
	public bool isActive;
	/// <summary>
	/// Set when the count reaches the cap; while true, UpdateSkullAmount leaves the full fill
	/// sprite in place.
	/// </summary>
	public bool isCompleted;

	public DateTime lastOpened;
	/// <summary>
	/// 15:00 local time on the date Awake ran; it is set only there, so it keeps that date while
	/// the instance lives.
	/// </summary>
	private DateTime unlockTime;
	
	public Image skullChestImage;
	public Sprite skullChestOn;
	public Sprite skullChestOff;
	public Sprite skullChestUnlocked;
	public Text timeUnlock;
	
	/// <summary>
	/// Holds the looping pulse so LockSkullChest and ActivateSkullChest can kill it.
	/// </summary>
	private Sequence scaleTween;

	public static SkullsChestManager instance;

	/// <summary>
	/// The first instance survives scene loads and later copies destroy themselves, so the count
	/// and timers persist across scenes.
	/// </summary>
	private void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);

			unlockTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 15, 0, 0);
		}
		else {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Re-evaluates lock state each time the object is enabled.
	/// </summary>
	private void OnEnable() {
		Utils.Log("Time: " + DateTime.Now.ToString());
		CheckIfUnlocked();
	}

	/// <summary>
	/// Stops the countdown; the next OnEnable restarts it through CheckIfUnlocked.
	/// </summary>
	private void OnDisable() {
		StopAllCoroutines();
	}

	/// <summary>
	/// With maxSkulls 50 and 45 held, adding 8 clamps the count to 50, marks it completed and
	/// activates the chest.
	/// </summary>
	public void AddSkulls(int skulls) {
		skullsGained += skulls;
		if (skullsGained >= maxSkulls) {
			skullsGained = maxSkulls;
			isCompleted = true;
			ActivateSkullChest();
		}

		GameManager.instance.skullsGained = skullsGained;
		GameManager.instance.UpdateSkullsGainedInfo();
		
		UpdateSkullAmount(skullsGained);
		GameManager.instance.UpdateSkullChestInfo();
	}

	/// <summary>
	/// The amount only feeds the label; the fill always comes from the skullsGained field.
	/// </summary>
	public void UpdateSkullAmount(int amount) {
		skullInfo.text = amount + "/" + maxSkulls;
		skullFill.fillAmount = GetSkullsFill();

		if (!isCompleted) {
			skullFill.sprite = notFullSprite;
		}
	}

	/// <summary>
	/// The float casts avoid integer division: 20 of 50 gives 0.4 rather than 0.
	/// </summary>
	public float GetSkullsFill() {
		return (float) skullsGained / (float) maxSkulls;
	}
	
	private void CheckIfUnlocked() {
		Utils.Log("CheckIfUnlocked");
		Utils.Log(DateTime.Now.ToString());
		Utils.Log(GameManager.instance.nextSkullChestUnlock.ToString());

		// Unlocked when skulls are already held, when the first chest was never opened, or when
		// now is at or past the stored next unlock. AddSkulls adds only what the saved count holds
		// beyond the count held here, so UnlockSkullChest runs after it and clears the isCompleted
		// flag that AddSkulls may have set.
		if (skullsGained > 0 || !GameManager.instance.firstSkullChestOpened || DateTime.Compare(DateTime.Now, GameManager.instance.nextSkullChestUnlock) >= 0) {
			Utils.Log("SkullChestUnlocked");
			AddSkulls(GameManager.instance.skullsGained - skullsGained);
			UnlockSkullChest();
			
			// UnlockSkullChest swapped the fill back to the not-full sprite, so a capped count
			// needs ActivateSkullChest again to restore the full sprite, pulse and click listener.
			if (skullsGained >= maxSkulls) {
				ActivateSkullChest();
			}
			
			return;
		}
		
		// Here no skulls are held, the first chest was opened and the unlock time is still ahead.
		if (DateTime.Compare(DateTime.Now, GameManager.instance.nextSkullChestUnlock) < 0) {
			Utils.Log("SkullChestLocked");
			LockSkullChest();
			StartCoroutine(CheckTime());
			return;
		}

		Utils.Log("SkullChestLocked2");
		LockSkullChest();
		StartCoroutine(CheckTime());
	}

	private IEnumerator CheckTime() {
		var wfs = new WaitForSeconds(1);
		
		while (true) {
			// The chest is polled once a second. For example, 3h 5m 9s left shows "03:05:09".
			// timeLeft.Hours drops whole days, so a gap over 24h shows only the remainder.
			if (DateTime.Compare(DateTime.Now, GameManager.instance.nextSkullChestUnlock) < 0) {
				var timeLeft = GameManager.instance.nextSkullChestUnlock - DateTime.Now;

				string hours;
				if (timeLeft.Hours < 10) {
					hours = "0" + timeLeft.Hours;
				}
				else {
					hours = timeLeft.Hours.ToString();
				}
				
				string minutes;
				if (timeLeft.Minutes < 10) {
					minutes = "0" + timeLeft.Minutes;
				}
				else {
					minutes = timeLeft.Minutes.ToString();
				}
				
				string seconds;
				if (timeLeft.Seconds < 10) {
					seconds = "0" + timeLeft.Seconds;
 				}
				else {
					seconds = timeLeft.Seconds.ToString();	
				}
				
				timeUnlock.text = hours + ":" + minutes + ":" + seconds;
				yield return wfs;
				continue;
			}

			// Once the unlock time is reached it shows zeros, unlocks, and stops every coroutine
			// on this behaviour before leaving the loop.
			Utils.Log(GameManager.instance.nextSkullChestUnlock.ToString());
			Utils.Log("00:00:00");
			timeUnlock.text = "00:00:00";
			UnlockSkullChest();
			StopAllCoroutines();
			break;
		}
	}

	/// <summary>
	/// Shows the progress bar instead of the unlock label; the skull count is not touched.
	/// </summary>
	public void UnlockSkullChest() {
		skullChestImage.sprite = skullChestUnlocked;
		skullFill.sprite = notFullSprite;

		unlockLabel.SetActive(false);
		progressBar.SetActive(true);

		isActive = true;
		isCompleted = false;
		
		GameManager.instance.skullChestUnlocked = true;
		GameManager.instance.UpdateSkullChestInfo();

	}
	
	/// <summary>
	/// Kills the pulse, restores the button scale, zeroes the count here and on GameManager, and
	/// strips the click listener so the button does nothing.
	/// </summary>
	public void LockSkullChest() {
		skullChestImage.sprite = skullChestOff;
		if (scaleTween != null) {
			scaleTween.Kill();	
		}
		
		skullChestButton.transform.localScale = Vector3.one;
		
		skullsGained = 0;
		
		GameManager.instance.skullsGained = 0;
		GameManager.instance.UpdateSkullsGainedInfo();
		
		UpdateSkullAmount(skullsGained);
		skullChestButton.onClick.RemoveAllListeners();
		
		unlockLabel.SetActive(true);
		progressBar.SetActive(false);

		isActive = false;
		isCompleted = false;

		GameManager.instance.skullChestUnlocked = false;
		GameManager.instance.UpdateSkullChestInfo();
	}

	public void ActivateSkullChest() {
		// Ends any running countdown so it cannot relock or relabel a full chest.
		StopAllCoroutines();

		skullChestImage.sprite = skullChestOn;
		
		// A pulse from an earlier call is killed first, so LockSkullChest can stop the only one.
		if (scaleTween != null) {
			scaleTween.Kill();
		}
		scaleTween = DOTween.Sequence();
		// After a 1 s delay it scales to 1.05 and back over three half-second yoyo legs, and the
		// whole sequence restarts endlessly (-1).
		scaleTween.Append(skullChestButton.transform.DOScale(1.05f, 0.5f).SetDelay(1).SetLoops(3, LoopType.Yoyo)).SetLoops(-1, LoopType.Restart);
		scaleTween.Play();
		
		skullFill.sprite = fullSprite;
		skullChestButton.onClick.RemoveAllListeners();
		// A click opens the chest panel, plays the sound, then SkullChestOpened relocks the chest
		// and schedules the next unlock.
		skullChestButton.onClick.AddListener(delegate {
				GUIManagerMenu.instance.OpenChestPanel(GachaManager.CHEST_TYPES.SKULLS_CHEST);
				SoundManager.instance.PlayClip(skullChestSound);
				
				SkullChestOpened();
				isActive = false;
		});
	}

	public void SkullChestOpened() {
		skullChestButton.onClick.RemoveAllListeners();
		
		// Opened at 10:00 on Awake's date gives 15:00 that day; opened at 16:00 gives 15:00 the
		// next day.
		if (DateTime.Compare(DateTime.Now, unlockTime) < 0) {
			GameManager.instance.nextSkullChestUnlock = unlockTime;
		}
		else {
			GameManager.instance.nextSkullChestUnlock = unlockTime.AddDays(1);
		}
		
		if (!GameManager.instance.firstSkullChestOpened) {
			GameManager.instance.firstSkullChestOpened = true;
			GameManager.instance.UpdateFirstSkullChest();
		}
		
		GameManager.instance.UpdateSkullChestInfo();
		lastOpened = DateTime.Now;
		Utils.Log("ChestOpened: " + lastOpened);
		
		// Locking happens before the countdown starts, so the locked sprite and label show while
		// it runs.
		LockSkullChest();

		// Seconds until unlock, truncated; five hours gives 18000.
		var timeDiff = (int) (GameManager.instance.nextSkullChestUnlock - DateTime.Now).TotalSeconds;
		// Turns literal backslash-n sequences in the localized text into real line breaks.
		var skullChestText = LanguageManager.Instance.GetTextValue("NOTIFICATION_SKULL_CHEST").Replace("\\n", "\n");
		
		var notificationTime = new TimeSpan(0, 0, timeDiff);
		NotificationManager.SendWithAppIcon(notificationTime, "Skull Towers", skullChestText, Color.white, Assets.SimpleAndroidNotifications.Enums.NotificationIcon.IconBlack);

		StartCoroutine(CheckTime());
	}
}
