namespace GameCore.UI.Animations {
	/// <summary>
	/// The red claw lines drawn over the screen when the player is hit; played like any effect.
	/// </summary>
	public class BloodRipAnim: EffectInitializer {
	}

}
