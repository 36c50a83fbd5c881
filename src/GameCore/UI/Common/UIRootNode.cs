namespace GameCore.UI.Common
{
	/// <summary>
	/// Marks the root component of a screen. StateMachine keys each screen under its scene pools by
	/// the name of the type that carries this interface (lowercased), e.g. UIGold as "uigold".
	/// </summary>
	public interface UIRootNode
	{
	}
}
