namespace GameCore.UI.Animations {
	/// <summary>
	/// The effect around the chest of a travel direction; played like any effect.
	/// </summary>
	public class ChestAnim: EffectInitializer {
	}

}
