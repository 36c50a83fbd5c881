/*
 * Shows a building icon's level. A level of 0 or below swaps in grayShader, fades the sprite to
 * 30% alpha and hides the badge that holds the label; a positive level restores normShader, full
 * alpha and the badge.
 */
using GameCore.Common;

public class UIClanBuildIcon : UnityEngine.MonoBehaviour
{
  public UILabel levelLabel;
  public UnityEngine.Shader grayShader;
  public UnityEngine.Shader normShader;
  private void Start()
  {
  }
  private void Update()
  {
  }
  public void set(int level)
  {
    levelLabel.text = level.ToString();
    if(level <= 0)
    {
      // The shader and alpha change only when the matching shader is assigned, but the badge is
      // shown or hidden either way.
      if(grayShader != null)
      {
        gameObject.GetComponent<UI2DSprite>().shader = grayShader;
        gameObject.GetComponent<UI2DSprite>().alpha = 0.3f;
      }
      levelLabel.gameObject.transform.parent.gameObject.SetActive(false);
    }
    else
    {
      if(normShader != null)
      {
        gameObject.GetComponent<UI2DSprite>().shader = normShader;
        gameObject.GetComponent<UI2DSprite>().alpha = 1f;
      }
      levelLabel.gameObject.transform.parent.gameObject.SetActive(true);
    }
  }
}
