/// <summary>
/// Kind of cargo a depot sends or receives.
/// </summary>
public enum CargoType
{
    General,
    Liquid,
    Heavy
}
