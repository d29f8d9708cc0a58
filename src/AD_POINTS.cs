/// <summary>
/// Lists the points where an interstitial can be placed; LOAD is the only one.
/// </summary>
public enum AD_POINTS { LOAD }
