using UnityEngine;

/// <summary>
/// Frame animation on the UI2DSprite of its object: StartAnim shows frames from the first, FPS a
/// second, and stops on the last one unless it loops.
/// </summary>
public class FENNOVO_Animation : MonoBehaviour
{
	public Sprite[] frames = new Sprite[0];
	public int FPS = 30;
	public bool loop;

	UI2DSprite sprite;
	float time;
	bool isPlaying;

	public void StartAnim()
	{
		time = 0;
		isPlaying = true;
		ShowFrame(0);
	}

	void Update()
	{
		if (!isPlaying || frames.Length == 0)
		{
			return;
		}
		time += Time.deltaTime;
		int frame = (int)(time * FPS);
		if (frame >= frames.Length)
		{
			if (loop)
			{
				frame %= frames.Length;
			}
			else
			{
				frame = frames.Length - 1;
				isPlaying = false;
			}
		}
		ShowFrame(frame);
	}

	void ShowFrame(int frame)
	{
		if (sprite == null)
		{
			sprite = GetComponent<UI2DSprite>();
		}
		if (sprite != null && frame < frames.Length)
		{
			sprite.sprite2D = frames[frame];
		}
	}
}
