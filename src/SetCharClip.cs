/*
 * Each frame clips every listed CanvasRenderer to the assigned RectMask2D's current canvas
 * rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCharClip : MonoBehaviour
{

    [SerializeField]
    private CanvasRenderer[] canvases;
    [SerializeField]
    private RectMask2D mask;

    void Update()
    {
        foreach (var canvas in canvases)
        {
            canvas.EnableRectClipping(mask.canvasRect);
        }
    }
}
