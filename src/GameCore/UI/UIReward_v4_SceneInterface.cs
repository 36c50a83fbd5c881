/*
 * Declares four parameterless callbacks for a reward scene, including OnDisactive.
 */
namespace GameCore.UI
{
	public interface UIReward_v4_SceneInterface
	{
		void PlayRewardSound();
		void PrepareDecorElements();
		void OnClose();
		void OnDisactive();
	}
}
