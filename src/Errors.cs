/// <summary>
/// Server error codes the game tests by name.
/// </summary>
public static class Errors
{
    public const string INTEGRITY = "errIntegrity";
}
