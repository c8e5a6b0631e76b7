// A puzzle a dialogue can open: Begin resets it, Cancel gives up.
public interface IPuzzle
{
    void Begin();
    void Cancel();
    event System.Action OnCompleted;
    event System.Action OnCancelled;
}
