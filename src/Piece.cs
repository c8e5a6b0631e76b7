/*
 * Holds a UI puzzle piece's starting cell, size in cells and current grid position, and forwards
 * pointer hover and click on it to the PuzzleGrid given by Bind. Until Bind is called, hover and
 * click go nowhere. For immovable pieces they also go nowhere, although a click is still logged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// Clickable block/line piece. Either dimension > 1 is a line.
// Place under the puzzle's grid "Pieces" object.
[RequireComponent(typeof(RectTransform))]
public class Piece : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Starting Cell")]
    public int startX;
    public int startY;

    [Header("Size (cells)")]
    public int width = 1;
    public int height = 1;

    [Header("Flags")]
    public bool isImmovable;

    [HideInInspector] public int gridX;
    [HideInInspector] public int gridY;

    private PuzzleGrid grid;

    /// <summary>
    /// A square piece such as 1x1 or 2x2 is neither horizontal nor vertical, while a 3x1 piece is
    /// horizontal.
    /// </summary>
    public bool IsHorizontal => width > height;
    public bool IsVertical => height > width;

    public void Bind(PuzzleGrid g) { grid = g; }

    public void OnPointerEnter(PointerEventData _)
    {
        if (isImmovable) return;
        grid?.HandlePieceHover(this, true);
    }

    public void OnPointerExit(PointerEventData _)
    {
        if (isImmovable) return;
        grid?.HandlePieceHover(this, false);
    }

    public void OnPointerClick(PointerEventData _)
    {
        Debug.Log($"Piece clicked: {name} | immovable={isImmovable} grid={(grid == null ? "NULL" : grid.GetInstanceID().ToString())}");
        if (isImmovable) return;
        grid?.HandlePieceClick(this);
    }
}
