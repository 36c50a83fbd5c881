using UnityEngine;

/// <summary>
/// Keeps the object at its start position moved by the shared parallax tilt times parallax_depth,
/// so deeper objects move further. A depth of 0 keeps it still; a negative depth moves it the
/// other way. While this is enabled it owns the position: move the object with SetStartPos.
/// </summary>
public class FENNOVO_parallax_object : MonoBehaviour
{
	public float parallax_depth;

	Vector3 startPos;
	bool hasStartPos;

	public void SetStartPos(Vector3 pos)
	{
		startPos = pos;
		hasStartPos = true;
		if (enabled)
		{
			Apply();
		}
	}

	void Start()
	{
		if (!hasStartPos)
		{
			SetStartPos(transform.localPosition);
		}
	}

	void LateUpdate()
	{
		Apply();
	}

	void Apply()
	{
		if (!hasStartPos)
		{
			return;
		}
		FENNOVO_Paralax paralax = FENNOVO_Paralax.inst;
		Vector2 tilt = paralax != null ? paralax.tilt : Vector2.zero;
		transform.localPosition = startPos + new Vector3(tilt.x, tilt.y, 0) * parallax_depth;
	}
}
