namespace GameCore.Common
{
    using UnityEngine;

    /// <summary>
    /// Follows the application's life cycle for the sound.
    /// </summary>
    public static class LifecicleMonitor
    {
        /// <summary>
        /// Turns the global sound back on after the app returns: the listener is unpaused at
        /// full volume.
        /// </summary>
        public static void UnmuteGlobalSound()
        {
            AudioListener.pause = false;
            AudioListener.volume = 1f;
        }
    }
}
