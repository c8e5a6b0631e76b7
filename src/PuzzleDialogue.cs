using UnityEngine;
using UnityEngine.Events;

// Talk to it to open its puzzle overlay. Input stays locked while the
// overlay is up; solving it fires onSolved once and the dialogue is done.
public class PuzzleDialogue : MonoBehaviour, IInteractable
{
    [SerializeField] private string prompt = "talk";
    public GameObject puzzleOverlay;

    [Header("Events")]
    public UnityEvent onSolved;

    private IPuzzle puzzle;

    public string Prompt => prompt;

    void Awake()
    {
        puzzle = puzzleOverlay.GetComponentInChildren<IPuzzle>(true);
        puzzle.OnCompleted += Solved;
        puzzle.OnCancelled += Closed;
    }

    public void Interact(GameObject interactor)
    {
        puzzleOverlay.SetActive(true);
        GameInputLock.Push();
        puzzle.Begin();
    }

    void Solved()
    {
        Closed();
        onSolved?.Invoke();
        // Solved puzzles don't pay out twice.
        Destroy(this);
    }

    void Closed()
    {
        puzzleOverlay.SetActive(false);
        GameInputLock.Pop();
    }
}
