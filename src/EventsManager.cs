/*
 * Holds static events that any code can subscribe to, with a matching static Cast method that
 * raises each one, so senders need no reference to listeners. Each Cast method checks for
 * subscribers first, because invoking an event with none attached throws.
 */
using UnityEngine;

public class EventsManager
{
	public delegate void ActionEvent();
	public delegate void ActionEventBool(bool b);
	public delegate void ActionEventColor(Color color);
	public delegate void ActionEventString(string val);
	public delegate void ActionEventBoolString(bool b, string val);

	public static event ActionEvent OnChangePlayerStats;
	public static event ActionEvent OnChangeSound;
	public static event ActionEvent OnChangeLanguage;
	public static event ActionEvent OnCloseInterstitial;
	/// <summary>
	/// Listeners receive the bool and string exactly as passed to CastEndPurchasing.
	/// </summary>
	public static event ActionEventBoolString OnEndPurchasing;



	/// <summary>
	/// Subscribers run synchronously, in the order they were added, before this method returns.
	/// </summary>
	public static void CastChangePlayerStats(){
		if (OnChangePlayerStats!= null){
			OnChangePlayerStats();
		}
	}

	public static void CastChangeSound()
    {
		if (OnChangeSound != null)
        {
			OnChangeSound();
		}
	}

	public static void CastChangeLanguage()
    {
		if (OnChangeLanguage != null) {
			OnChangeLanguage ();
		}
	}

	public static void CastCloseInterstitial()
    {
		if (OnCloseInterstitial != null) {
			OnCloseInterstitial ();
		}
	}

	public static void CastEndPurchasing(bool b, string val)
    {
		if (OnEndPurchasing != null) {
			OnEndPurchasing (b,val);
		}
	}



}
