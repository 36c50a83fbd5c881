/*
 * Holds a gold amount, a silver amount, an availability flag, a count label and a resource icon as
 * inspector fields, with no logic of its own.
 */
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;
using FENNOVO;

public class UIClanAddButton : UnityEngine.MonoBehaviour
{
	public int gold;
	public int silver;
	public bool available;
	public UILabel countTitle;
	public UI2DSprite icoResource;
}
