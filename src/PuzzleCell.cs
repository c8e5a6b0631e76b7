/*
 * A UI grid cell that forwards hover and click to the PuzzleGrid it is bound to, and can show an
 * optional highlight object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class PuzzleCell : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Highlight (optional)")]
    public GameObject hoverHighlight;

    // Set at runtime when the grid binds its cells.
    [HideInInspector] public int x;
    [HideInInspector] public int y;

    private PuzzleGrid grid;

    /// <summary>
    /// Stores the grid and coordinates and hides the highlight. Before Bind, x and y are 0 and
    /// pointer events are dropped.
    /// </summary>
    public void Bind(PuzzleGrid g, int gx, int gy)
    {
        grid = g;
        x = gx;
        y = gy;
        SetHover(false);
    }

    /// <summary>
    /// A missing hoverHighlight makes this call do nothing.
    /// </summary>
    public void SetHover(bool on)
    {
        if (hoverHighlight != null)
            hoverHighlight.SetActive(on);
    }

    public void OnPointerEnter(PointerEventData _) => grid?.HandleCellHover(this, true);
    public void OnPointerExit(PointerEventData _) => grid?.HandleCellHover(this, false);

    public void OnPointerClick(PointerEventData _)
    {
        Debug.Log($"Cell clicked: ({x},{y})");
        grid?.HandleCellClick(this);
    }
}
