/// <summary>
/// Values shared across the game. VERSION is shown on the main menu and used as the online game
/// version, so only players of the same version meet.
/// </summary>
public static class Constants
{
    public const string VERSION = "1.0.0";
}
