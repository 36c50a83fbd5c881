using UnityEngine;

/// <summary>
/// Debug trace of the login and social flows. A line is written to the console when its level is
/// within V_level; the plain form uses level 0.
/// </summary>
public static class LogDisplay
{
	public static int V_level = 1;

	public static void LogD(string text)
	{
		LogD(0, text);
	}

	public static void LogD(int level, string text)
	{
		if (level <= V_level)
		{
			Debug.Log("[LogD " + level + "] " + text);
		}
	}
}
