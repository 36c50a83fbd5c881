using UnityEngine;
using GameCore.Common;

/// <summary>
/// The shared parallax tilt, kept on the ActionManager object. It follows the device's tilt
/// (Input.acceleration), measured from the tilt it had when tracking started, and eases toward it.
/// While RoutineIgnoreGyro is set the tilt eases back to zero and the reference is taken again
/// when tracking resumes. FENNOVO_parallax_object moves each object by the tilt times its depth.
/// </summary>
public class FENNOVO_Paralax : MonoBehaviour
{
	public bool RoutineIgnoreGyro = true;

	/// <summary>How fast the tilt follows the device, per second.</summary>
	public float smoothSpeed = 5f;

	static FENNOVO_Paralax instValue;

	Vector3 reference;
	bool hasReference;
	Vector2 tiltValue;

	public static FENNOVO_Paralax inst
	{
		get
		{
			if (instValue == null && ActionManager.Instance != null)
			{
				instValue = ActionManager.Instance.GetComponent<FENNOVO_Paralax>();
			}
			return instValue;
		}
	}

	/// <summary>Each axis from -1 to 1.</summary>
	public Vector2 tilt
	{
		get { return tiltValue; }
	}

	void Update()
	{
		Vector2 target = Vector2.zero;
		if (RoutineIgnoreGyro)
		{
			hasReference = false;
		}
		else
		{
			Vector3 acc = Input.acceleration;
			if (!hasReference)
			{
				reference = acc;
				hasReference = true;
			}
			target = new Vector2(Mathf.Clamp(acc.x - reference.x, -1f, 1f), Mathf.Clamp(acc.y - reference.y, -1f, 1f));
		}
		tiltValue = Vector2.Lerp(tiltValue, target, Mathf.Clamp01(smoothSpeed * Time.deltaTime));
	}
}
