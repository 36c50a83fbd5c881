namespace GameCore.UI.Animations {
	/// <summary>
	/// The burst shown when an arena enemy is beaten; played like any effect.
	/// </summary>
	public class ExplosionAnimation: EffectInitializer {
	}

}
