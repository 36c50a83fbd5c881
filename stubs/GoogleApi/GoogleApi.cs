// Stand-in for the GoogleApi plugin class (Google Play services; not shipped with the project): the game
// was not installed from Google Play here, so there is no install referrer.
public static class GoogleApi
{
    /// <summary>
    /// The install referrer that Google Play gave: empty, there is none.
    /// </summary>
    public static string CheckRefferalSecond()
    {
        return string.Empty;
    }
}
