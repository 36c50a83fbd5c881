using UnityEngine;

/// <summary>
/// The maze helper's marker component. The maze screens keep a reference to it and call nothing
/// on it.
/// </summary>
public class FENNOVO_NewHalperScript : MonoBehaviour
{
}
