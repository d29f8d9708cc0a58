/// <summary>
/// Screen names sent to analytics by name.
/// </summary>
public enum SCREENS { inicio, batalla }
