/// <summary>
/// A named part of a map that cells can belong to; the name is shown after the cell key.
/// </summary>
public class IWSubLevel
{
    public string Name;
}
