using System.Text;
using UnityEngine;

// Runtime overlay grid for puzzle dialogues. Block/line pieces move along
// their line into free cells, stopping where another piece blocks them.
public class PuzzleGrid : MonoBehaviour, IPuzzle
{
    [Header("Grid")]
    public int width = 6;
    public int height = 6;
    public float cellSize = 100f;

    [Header("Hierarchy")]
    public RectTransform cellsContainer;
    public RectTransform piecesContainer;

    [Header("Win Condition")]
    [Tooltip("Win when this row is fully empty. -1 = any row counts.")]
    public int winRow = -1;

    [Header("Piece Highlights (shared, optional)")]
    public GameObject pieceHoverHighlight;
    public GameObject pieceSelectedHighlight;

    private Piece[] pieces;
    private PuzzleCell[,] cells;
    private int[,] occupancy;   // -1 empty, else index into pieces[]
    private Piece selected;
    private Piece hovered;       // used to hide highlight once something is selected
    private PuzzleCell hoveredCell;

    public event System.Action OnCompleted;
    public event System.Action OnCancelled;

    private void Awake()
    {
        // Containers must be resolved before cells and pieces are built. InitializePieces always
        // assigns pieces, which SnapAllToStart reads.
        ResolveContainers();
        InitializeCells();
        InitializePieces();
        SnapAllToStart();
    }

    // IPuzzle: resets to the puzzle's start layout.
    public void Begin()
    {
        Reset();
    }

    public void Cancel()
    {
        Deselect();
        OnCancelled?.Invoke();
    }

    public void Reset()
    {
        Deselect();
        SnapAllToStart();
    }

    private void ResolveContainers()
    {
        if (cellsContainer == null)
        {
            Transform t = transform.Find("Cells");
            if (t != null) cellsContainer = (RectTransform)t;
        }
        if (piecesContainer == null)
        {
            Transform t = transform.Find("Pieces");
            if (t != null) piecesContainer = (RectTransform)t;
        }

        if (cellsContainer == null)
            Debug.LogWarning($"[PuzzleGrid] '{name}' has no Cells Container assigned and no child named 'Cells'.", this);
        if (piecesContainer == null)
            Debug.LogWarning($"[PuzzleGrid] '{name}' has no Pieces Container assigned and no child named 'Pieces'.", this);
    }

    private void InitializeCells()
    {
        // The array is allocated even without a container, so later indexing never hits a null
        // array.
        cells = new PuzzleCell[width, height];
        if (cellsContainer == null)
            return;

        int i = 0;
        foreach (Transform child in cellsContainer)
        {
            // Children map row-major in sibling order. With width 6, child 7 becomes cell (1,1).
            // Children past width*height are ignored, and missing ones leave null cells.
            int cx = i % width;
            int cy = i / width;
            if (cy >= height) break;

            var cell = child.GetComponent<PuzzleCell>() ?? child.gameObject.AddComponent<PuzzleCell>();
            cell.Bind(this, cx, cy);
            cells[cx, cy] = cell;
            i++;
        }
    }

    private void InitializePieces()
    {
        if (piecesContainer == null)
        {
            pieces = System.Array.Empty<Piece>();
            return;
        }

        // Inactive pieces are included. A piece's index in this array is the id stamped into
        // occupancy.
        pieces = piecesContainer.GetComponentsInChildren<Piece>(true);
        for (int i = 0; i < pieces.Length; i++)
            pieces[i].Bind(this);

        Debug.Log($"[Puzzle #{GetInstanceID()}] InitializePieces found {pieces.Length} under '{piecesContainer.name}'");

        if (pieces.Length == 0)
            Debug.LogWarning($"[PuzzleGrid] '{name}' found no Piece components under '{piecesContainer.name}'.", this);
    }

    private void SnapAllToStart()
    {
        // A fresh array on every reset clears stale ids from earlier moves before the pieces are
        // restamped.
        occupancy = new int[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                occupancy[x, y] = -1;

        for (int i = 0; i < pieces.Length; i++)
        {
            Piece p = pieces[i];
            p.gridX = p.startX;
            p.gridY = p.startY;
            // Each start footprint must lie inside width×height, or Stamp indexes out of range.
            Stamp(p, i);
            PositionPiece(p);
        }

        SetPieceHighlight(pieceHoverHighlight, null);
        SetPieceHighlight(pieceSelectedHighlight, null);
    }

    // Size a highlight rect to match the piece (covers every cell the piece occupies).
    private void SetPieceHighlight(GameObject hl, Piece p)
    {
        if (hl == null) return;
        if (p == null) { hl.SetActive(false); return; }

        hl.SetActive(true);
        // Scale is the piece size in cells, so a 2×1 piece gives (2,1,1).
        hl.transform.localScale = new Vector3(p.width, p.height, 1f);
        hl.transform.localPosition = p.transform.localPosition;
    }

    private void Stamp(Piece p, int id)
    {
        for (int dx = 0; dx < p.width; dx++)
            for (int dy = 0; dy < p.height; dy++)
                occupancy[p.gridX + dx, p.gridY + dy] = id;
    }

    private void Unstamp(Piece p)
    {
        for (int dx = 0; dx < p.width; dx++)
            for (int dy = 0; dy < p.height; dy++)
                occupancy[p.gridX + dx, p.gridY + dy] = -1;
    }

    private void PositionPiece(Piece p)
    {
        // Offsets from the top-left cell by half the extra cells. With cellSize 100, a width-3
        // piece shifts +100 in x. y is negated because rows grow downward.
        Vector2 center = GridToPosition(p.gridX, p.gridY)
            + new Vector2((p.width - 1) * cellSize / 2f, -(p.height - 1) * cellSize / 2f);
        ((RectTransform)p.transform).anchoredPosition = center;
    }

    public Vector2 GridToPosition(int x, int y)
    {
        // The grid is centred on the container. With width 6 and cellSize 100, cell (0,0) sits at
        // (-250,250) and (5,5) at (250,-250).
        float left = -(width * cellSize) / 2f + cellSize / 2f;
        float top = (height * cellSize) / 2f - cellSize / 2f;
        return new Vector2(left + x * cellSize, top - y * cellSize);
    }

    public void HandlePieceHover(Piece p, bool on)
    {
        // Hide the standalone hover as soon as something is selected.
        if (selected != null) return;

        if (on)
        {
            hovered = p;
            SetPieceHighlight(pieceHoverHighlight, p);
        }
        else
        {
            if (hovered == p) hovered = null;
            SetPieceHighlight(pieceHoverHighlight, null);
        }
    }

    public void HandlePieceClick(Piece p)
    {
        if (selected == p)
        {
            Deselect();
            return;
        }
        if (hovered != null)
        {
            SetPieceHighlight(pieceHoverHighlight, null);
            hovered = null;
        }
        selected = p;
        SetPieceHighlight(pieceSelectedHighlight, p);
        Debug.Log($"[Puzzle #{GetInstanceID()}] selected = {p.name}");

        // If the mouse is already over a cell (e.g. clicked the piece without ever hovering the cell),
        // recompute the target highlight now so the destination shows up immediately.
        if (hoveredCell != null)
            hoveredCell.SetHover(ResolveDestination(selected, hoveredCell.x, hoveredCell.y, out _, out _));
    }

    // Cell hover shows where the selected piece would move, if anywhere.
    public void HandleCellHover(PuzzleCell cell, bool on)
    {
        if (on)
        {
            hoveredCell = cell;
            bool valid = selected != null && ResolveDestination(selected, cell.x, cell.y, out _, out _);
            cell.SetHover(valid);
        }
        else
        {
            if (hoveredCell == cell) hoveredCell = null;
            cell.SetHover(false);
        }
    }

    public void HandleCellClick(PuzzleCell cell)
    {
        if (selected == null)
        {
            Debug.Log($"[Puzzle #{GetInstanceID()}] cell click ignored: no piece selected");
            return;
        }

        bool ok = ResolveDestination(selected, cell.x, cell.y, out int nx, out int ny);
        Debug.Log($"[Puzzle #{GetInstanceID()}] piece '{selected.name}' at ({selected.gridX},{selected.gridY}) w={selected.width} h={selected.height} -> click ({cell.x},{cell.y}) | resolved={ok} new=({nx},{ny})");
        if (!ok) return;

        // Must run before gridX/gridY change, since it clears cells using the old position.
        Unstamp(selected);
        selected.gridX = nx;
        selected.gridY = ny;
        Stamp(selected, IndexOf(selected));
        PositionPiece(selected);

        // The cell under the mouse is still hovered, but its highlight was computed against
        // the old occupancy. Recompute so the destination highlight isn't left stale.
        if (hoveredCell != null)
        {
            hoveredCell.SetHover(ResolveDestination(selected, hoveredCell.x, hoveredCell.y, out _, out _));
            Deselect();
        }

        // Runs after the occupancy update, so the win check sees the new layout.
        CheckWin();
    }

    // Slides the piece toward the clicked cell along its primary axis, stopping as far as
    // it can go without overlapping another piece. Lines only ever move along their own axis.
    private bool ResolveDestination(Piece p, int cx, int cy, out int newX, out int newY)
    {
        newX = p.gridX;
        newY = p.gridY;
        if (p.isImmovable) return false;

        // Passing the piece's own id lets the scans treat its current cells as free.
        int id = IndexOf(p);

        // Horizontal intent: the clicked cell is on the same row this piece already occupies.
        bool horizIntent = p.IsHorizontal || (!p.IsVertical && cy == p.gridY);
        // Vertical intent (only when not already treated as a horizontal click).
        bool vertIntent = p.IsVertical || (!p.IsHorizontal && cx == p.gridX && !horizIntent);

        if (horizIntent)
        {
            // A horizontal line clicked off its own row does not move.
            if (cy != p.gridY) return false;

            int lo = p.gridX, hi = p.gridX + p.width - 1;
            int left = lo, right = hi;
            // Scans outward to the first column blocked anywhere in the piece's height. left and
            // right are the furthest reachable columns.
            for (int x = lo - 1; x >= 0 && IsFree(x, p.gridY, 1, p.height, id); x--) left = x;
            for (int x = hi + 1; x < width && IsFree(x, p.gridY, 1, p.height, id); x++) right = x;

            // This is the rightmost start column. For a width-2 piece at x=1 with free space to
            // x=5 in a 6-wide grid: left=0, right=5, maxLeft=4. A click at x=5 gives target 4.
            int maxLeft = right - p.width + 1;
            int target;
            // A click beyond a blocker stops the piece at the blocker.
            if (cx < lo) target = Mathf.Max(left, cx);
            else if (cx > hi) target = Mathf.Min(maxLeft, cx - p.width + 1);
            else return false; // clicked the piece's own cells

            target = Mathf.Clamp(target, left, maxLeft);
            newX = target;
            // Returns false when the piece cannot move at all, so no zero-length move is
            // committed.
            return newX != p.gridX;
        }
        if (vertIntent)
        {
            if (cx != p.gridX) return false;

            int lo = p.gridY, hi = p.gridY + p.height - 1;
            int up = lo, down = hi;
            for (int y = lo - 1; y >= 0 && IsFree(p.gridX, y, p.width, 1, id); y--) up = y;
            for (int y = hi + 1; y < height && IsFree(p.gridX, y, p.width, 1, id); y++) down = y;

            int minTop = down - p.height + 1;
            int target;
            if (cy < lo) target = Mathf.Max(up, cy);
            else if (cy > hi) target = Mathf.Min(minTop, cy - p.height + 1);
            else return false;

            target = Mathf.Clamp(target, up, minTop);
            newY = target;
            return newY != p.gridY;
        }
        // Reached by an unoriented piece clicked diagonally, matching neither its row nor its
        // column.
        return false;
    }

    private bool IsFree(int x, int y, int selfId)
    {
        // No bounds check. Callers only pass coordinates inside the grid.
        int occ = occupancy[x, y];
        return occ == -1 || occ == selfId;
    }

    // Free across every row (or column) the piece spans, not just its first.
    private bool IsFree(int x, int y, int w, int h, int selfId)
    {
        for (int dx = 0; dx < w; dx++)
            for (int dy = 0; dy < h; dy++)
                if (!IsFree(x + dx, y + dy, selfId)) return false;
        return true;
    }

    private int IndexOf(Piece p)
    {
        for (int i = 0; i < pieces.Length; i++)
            if (pieces[i] == p) return i;
        // -1 means the piece is not in pieces[], which is the same value that marks a cell as
        // empty.
        return -1;
    }

    private void CheckWin()
    {
        // winRow of height or more, or below -1, falls through to the any-row check, the same as
        // -1.
        if (winRow >= 0 && winRow < height)
        {
            if (IsRowClear(winRow))
            {
                Debug.Log($"[Puzzle #{GetInstanceID()}] SOLVED (row {winRow})");
                Deselect();
                OnCompleted?.Invoke();
            }
            return;
        }

        // winRow == -1: any single row being clear counts as a win.
        for (int y = 0; y < height; y++)
        {
            if (IsRowClear(y))
            {
                Debug.Log($"[Puzzle #{GetInstanceID()}] SOLVED (row {y})");
                Deselect();
                OnCompleted?.Invoke();
                return;
            }
        }
    }

    // Also logs the row cell-by-cell (which piece id / name occupies each cell)
    // so it's obvious what's blocking the win.
    private bool IsRowClear(int y)
    {
        // Logs on every call, so any-row mode logs each row up to the first clear one.
        StringBuilder sb = new StringBuilder();
        bool clear = true;
        for (int x = 0; x < width; x++)
        {
            int occ = occupancy[x, y];
            // Ids outside pieces[] are printed as numbers instead of names.
            string label = occ == -1 ? "." : (occ >= 0 && occ < pieces.Length ? pieces[occ].name : occ.ToString());
            sb.Append($"[{label}]");
            if (occ != -1) clear = false;
        }
        Debug.Log($"[Puzzle #{GetInstanceID()}] row {y}: {sb}");
        return clear;
    }

    private void Deselect()
    {
        // Each part is cleared separately, so this is safe to call with nothing selected or
        // hovered.
        if (selected != null)
        {
            SetPieceHighlight(pieceSelectedHighlight, null);
            selected = null;
        }
        if (hovered != null)
        {
            SetPieceHighlight(pieceHoverHighlight, null);
            hovered = null;
        }
        if (hoveredCell != null)
        {
            hoveredCell.SetHover(false);
            hoveredCell = null;
        }
    }
}
