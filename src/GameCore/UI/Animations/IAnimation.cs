/*
 * Declares an animation contract with just Play and Stop methods.
 */
namespace GameCore.UI.Animations
{
	public interface IAnimation
	{
		void Play();
		void Stop();
	}
}
