// Counted lock on gameplay input. Anything that takes over input (pause menu,
// tutorial banner, puzzle dialogue) pushes while open and pops when done, so
// two holders both have to let go before the player moves again.
public static class GameInputLock
{
    static int holders;

    public static bool IsLocked => holders > 0;

    public static void Push()
    {
        holders++;
    }

    public static void Pop()
    {
        if (holders > 0) holders--;
    }
}
