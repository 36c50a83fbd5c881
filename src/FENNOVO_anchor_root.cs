/*
 * Stretches this widget over the UI root held by ActionManager, anchoring all four edges to the
 * root's matching edges with no offset, then removes itself so this runs only once.
 */
using UnityEngine;

public class FENNOVO_anchor_root : MonoBehaviour {
	public void Awake () {
		var widg = GetComponent<UIWidget>();
		widg.leftAnchor.target = widg.rightAnchor.target = widg.bottomAnchor.target = widg.topAnchor.target =
			GameCore.Common.ActionManager.Instance.UI_root.transform;
		widg.leftAnchor.absolute = widg.rightAnchor.absolute = widg.bottomAnchor.absolute = widg.topAnchor.absolute = 0;
		
		widg.leftAnchor.relative = widg.bottomAnchor.relative = 0;
		widg.rightAnchor.relative = widg.topAnchor.relative = 1;
		
		widg.ResetAndUpdateAnchors();
		
		Destroy(this);
	}
}
