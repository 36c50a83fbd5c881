using UnityEngine;

/// <summary>
/// Tweens the UI2DSprite of its object through the sprites of frames: a value of 0 shows the
/// first, 1 the last. PlayForward runs the value up to 1 in duration seconds.
/// </summary>
public class FENNOVO_SpriteTweener : MonoBehaviour
{
	public Sprite[] frames = new Sprite[0];
	public float duration = 0.5f;

	float value;
	bool isPlaying;

	public void PlayForward()
	{
		isPlaying = true;
	}

	public void SetValue(float newValue)
	{
		isPlaying = false;
		value = Mathf.Clamp01(newValue);
		Show();
	}

	void Update()
	{
		if (!isPlaying)
		{
			return;
		}
		value = duration > 0 ? Mathf.Clamp01(value + Time.deltaTime / duration) : 1f;
		if (value >= 1f)
		{
			isPlaying = false;
		}
		Show();
	}

	void Show()
	{
		UI2DSprite sprite = GetComponent<UI2DSprite>();
		if (sprite == null || frames.Length == 0)
		{
			return;
		}
		sprite.sprite2D = frames[Mathf.Min((int)(value * frames.Length), frames.Length - 1)];
	}
}
