/*
 * Gets the ring's renderer bounds and converts them to a screen-space rectangle with ToScreenRect.
 */
using UnityEngine;

public class PanelTransformAdjuster : MonoBehaviour
{
  public GameObject ring;
  public RectTransform panelTransform;

  public void MatchPanelScreenSpaceToRing()
  {
    Rect ringScreenRectangle = ring.GetComponent<Renderer>().bounds.ToScreenRect();
  }


}
