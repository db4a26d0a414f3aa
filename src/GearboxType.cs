/// <summary>
/// Gearbox choice; the value indexes the Gearbox toggles (eNone, not chosen yet, has none).
/// </summary>
public enum GearboxType { eNone = -1, eAutomatic = 0, eManual = 1, eShifter = 2 }
