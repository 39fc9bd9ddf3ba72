/*
 * Each frame sets the scroll content's height to the sum of both text heights plus padding,
 * keeping its width.
 */
using UnityEngine;

public class EULAScrollFitter : MonoBehaviour
{
  public RectTransform content;
  public RectTransform firstTextComponent;
  public RectTransform secondTextComponent;
  public float paddingY;

  void Update()
  {
    content.sizeDelta = new Vector2(content.sizeDelta.x, firstTextComponent.sizeDelta.y + secondTextComponent.sizeDelta.y + paddingY);
  }
}
