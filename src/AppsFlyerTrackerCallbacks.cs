using GameCore.Tools;

/// <summary>
/// The game's analytics events for AppsFlyer. Events are reported only while isCanSendData is
/// true: StateMachine turns it off on the login screen and on again in the main menu.
/// </summary>
public static class AppsFlyerTrackerCallbacks
{
    public static bool isCanSendData = false;

    /// <summary>
    /// Reports a named event, such as "tutorialFinished" or "savePlayer". The AppsFlyer SDK
    /// offers no event call here, so the event goes to the log.
    /// </summary>
    public static void TrackEvent(string eventName)
    {
        if (!isCanSendData)
        {
            Log.Write("AppsFlyer event skipped (sending is off): " + eventName);
            return;
        }
        Log.Write("AppsFlyer event: " + eventName);
    }

    /// <summary>
    /// Forgets the player that later events and receipts are reported for, before another
    /// player logs in or a new game starts.
    /// </summary>
    public static void ResetAppsFlyer()
    {
        AppsFlyer.setCustomerUserID(string.Empty);
    }
}
