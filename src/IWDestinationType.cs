/// <summary>
/// Kinds of route targets marked by IWDestination: IWDestination3 is a depot, IWDestination4 a fuel
/// station.
/// </summary>
public enum IWDestinationType
{
    IWDestination1,
    IWDestination2,
    IWDestination3,
    IWDestination4
}
