/// <summary>
/// Accessory slots of a vehicle; the value indexes VehicleProperties.Accessories.
/// </summary>
public enum AccessoryType { Exhaust, Lights }
