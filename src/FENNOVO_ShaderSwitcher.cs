using UnityEngine;

/// <summary>
/// Gives the UI2DSprite of its object one of its shaders by number.
/// </summary>
public class FENNOVO_ShaderSwitcher : MonoBehaviour
{
	public Shader[] shaders = new Shader[0];

	public void SwitchShader(int num)
	{
		UI2DSprite sprite = GetComponent<UI2DSprite>();
		if (sprite != null && num >= 0 && num < shaders.Length)
		{
			sprite.shader = shaders[num];
		}
	}
}
