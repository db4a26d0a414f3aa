/// <summary>
/// Sheet for choosing a save game; nothing opens it yet.
/// </summary>
public class SelectSaveSheet : MenuSheet
{
}
