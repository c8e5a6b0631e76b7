/*
 * Exercises the interaction prompt, the sliding-piece puzzle opened from a dialogue, and the
 * spider companion's deployment, crawling, rappelling and effect on the branch. Small helpers turn
 * test steps into input: Click calls a component's pointer-click handler directly, Move clicks a
 * piece and then a grid cell named Cell_x_y, and Aim converts a world point to screen coordinates
 * for the mouse while holding the right button. Send chains an unlock, five frames of aim and
 * sixty frames of flight. Prompt and Overlay return null when those objects are not found, which
 * is how the tests see that a prompt is hidden or the puzzle is closed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class PuzzleAndSpiderTests : GameTest
{
    // The scene's one interactable locks input, which would hide a second dispatch in the frame.
    class Counter : MonoBehaviour, IInteractable
    {
        public int uses;
        public string Prompt => "count";
        public void Interact(GameObject interactor) => uses++;
    }

    static string Prompt => GameObject.Find("PromptVisual")?.GetComponent<TMP_Text>().text;

    static GameObject Overlay => GameObject.Find("PuzzleOverlay");

    static Color Indicator => Find<SpriteRenderer>("AimIndicator").color;

    static void Click(string name) =>
        GameObject.Find(name).GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());

    static void Move(string piece, int x, int y)
    {
        Click(piece);
        Click($"Cell_{x}_{y}");
    }

    static (int, int) Cell(string piece) => (Find<Piece>(piece).gridX, Find<Piece>(piece).gridY);

    /// <summary>
    /// Position x 7 is within reach of the dialogue, so one E press opens the puzzle.
    /// </summary>
    static void Open()
    {
        Load("Scene1_Inside");
        Place("Player", 7, 0.5f);
        Frames(1, KeyCode.E);
    }

    static void Aim(float x, float y, int frames)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y));
        Frames(frames, KeyCode.Mouse1);
    }

    /// <summary>
    /// Unlock comes first, since a locked spider ignores Q; the returned component lets tests read
    /// its state after the flight.
    /// </summary>
    static SpiderCompanion Send(float x, float y)
    {
        var spider = Find<SpiderCompanion>("Spider");
        spider.Unlock();
        Aim(x, y, 5);
        Frames(60);
        return spider;
    }

    /// <summary>
    /// Frames runs no frame here; the given inputs stay in effect while the scroll delta drives 160
    /// manual steps of 1/60 s, enough for a crawl or rappel to reach its limit.
    /// </summary>
    static void Scroll(float dy, params object[] inputs)
    {
        Frames(0, inputs);
        Input.mouseScrollDelta = new Vector2(0f, dy);
        for (int i = 0; i < 160; i++) Engine.Step(1f / 60f);
    }

    [Fact]
    public void PromptOffersTheNearbyDialogueForTheDeviceInUse()
    {
        Load("Scene1_Inside");
        Place("Player", 7, 0.5f);
        // A joystick press marks the controller as the device in use, so the prompt names B, and
        // the same press opens the puzzle.
        Frames(1, KeyCode.JoystickButton1);
        Assert.Equal("Press B to talk", Prompt);
        Assert.NotNull(Overlay);
        // A keyboard key switches the wording back to E.
        Frames(1, KeyCode.A);
        Assert.Equal("Press E to talk", Prompt);
        Assert.Equal(new Vector2(8f, 2f), At("Prompt"));
    }

    [Fact]
    public void DeployedSpiderOffersWhatIsNearItToo()
    {
        Load("Scene1_Inside");
        Place("Player", 3, 0.5f);
        // The player stands at x 3, out of reach of the dialogue, so it can only be reached
        // through the spider sent to x 8.
        Send(8, 0.2f);
        Frames(1, KeyCode.E);
        Assert.Equal("Press E to talk", Prompt);
        Assert.NotNull(Overlay);
    }

    [Fact]
    public void PromptHidesOutOfRangeAndLockStopsInteracting()
    {
        Load("Scene1_Inside");
        Place("Player", 7, 0.5f);
        Frames(1);
        // Stepping from 7 to 3 leaves the range, and PromptVisual is then no longer found as an
        // active object.
        Place("Player", 3, 0.5f);
        Frames(1);
        Assert.Null(GameObject.Find("PromptVisual"));
        Place("Player", 7, 0.5f);
        // An input lock taken here makes E do nothing, even in range.
        GameInputLock.Push();
        Frames(1, KeyCode.E);
        Assert.Null(Overlay);
    }

    [Fact]
    public void OnePressInteractsOnceWhenBothInteractorsReach()
    {
        Load("Scene1_Inside");
        Send(0.5f, 0.2f);
        // At the origin with a trigger collider, the counter is meant to be within reach of both
        // the player and the spider sent to x 0.5.
        var counter = new GameObject("Counter").AddComponent<Counter>();
        counter.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        Frames(1, KeyCode.E);
        Assert.Equal(1, counter.uses);
        Find<SpiderCompanion>("Spider").interactor.interactKey = KeyCode.F;
        Frames(1, KeyCode.F);
        Assert.Equal(1, counter.uses);
    }

    [Fact]
    public void SolvingThePuzzlePaysOnceAndEndsTheDialogue()
    {
        Load("Scene1_Inside");
        // Fifty frames of walking right bring the player within reach of the dialogue.
        Frames(50, "Horizontal=1");
        Frames(1, KeyCode.E);
        Assert.Equal("Press E to talk", Prompt);
        Assert.True(GameInputLock.IsLocked);
        // These three moves solve the starting layout; the last one closes the overlay and
        // releases the lock without any further frames.
        Move("A", 0, 2);
        Move("C", 0, 0);
        Move("B", 2, 0);
        Assert.Null(Overlay);
        Assert.False(GameInputLock.IsLocked);
        // Two frames later the dialogue has ended, so no prompt shows, and the reward is one key
        // plus the spider's unlock.
        Frames(2);
        Assert.Null(GameObject.Find("PromptVisual"));
        Assert.Equal(1, Find<PlayerControl>("Player").CheckKeys());
        Assert.True(Find<SpiderCompanion>("Spider").isUnlocked);
    }

    [Fact]
    public void CloseCancelsAndReopeningStartsOver()
    {
        Open();
        Move("A", 0, 2);
        // Close throws away the move, so after reopening, A is back at its start (0,1).
        Click("Close");
        Assert.Null(Overlay);
        Assert.False(GameInputLock.IsLocked);
        Frames(1, KeyCode.E);
        Assert.Equal((0, 1), Cell("A"));
    }

    [Fact]
    public void PiecesSlideOnlyAlongTheirLineIntoFreeCells()
    {
        Open();
        Move("Wall", 3, 1);
        Move("A", 3, 1);
        Click("C");
        Click("Cell_3_0");
        Click("Cell_0_2");
        Assert.Equal((3, 2), Cell("Wall"));
        Assert.Equal((1, 1), Cell("A"));
        Assert.Equal((2, 0), Cell("C"));
        // A 2x2 block is blocked by what stands beside its second row too.
        Find<Piece>("A").width = Find<Piece>("A").height = 2;
        // Begin lays the pieces out again so that A's new 2x2 size takes effect; the final check
        // relies on A starting from (0,1) again.
        Find<PuzzleGrid>("PuzzleGrid").Begin();
        Move("B", 2, 2);
        Move("A", 3, 1);
        Assert.Equal((0, 1), Cell("A"));
    }

    [Fact]
    public void WinRowMinusOneTakesAnyClearRow()
    {
        Open();
        var grid = Find<PuzzleGrid>("PuzzleGrid");
        // With winRow 2 the usual three-move solution must not count as a win, so the overlay
        // stays open.
        grid.winRow = 2;
        Move("A", 0, 2);
        Move("C", 0, 0);
        Move("B", 2, 0);
        Assert.NotNull(Overlay);
        // A value of -1 accepts any cleared row, so one more move of A finishes the puzzle.
        grid.winRow = -1;
        Move("A", 1, 2);
        Assert.Null(Overlay);
    }

    [Fact]
    public void SpiderUnlocksRidesAlongPerchesWhereSentAndIsRecalled()
    {
        Load("Scene1_Inside");
        var spider = Find<SpiderCompanion>("Spider");
        var player = GameObject.Find("Player").transform;
        // Q before Unlock leaves the spider hidden; after Unlock the same key shows it riding as a
        // child of the player.
        Frames(20, KeyCode.Q);
        Assert.False(spider.GetComponent<SpriteRenderer>().enabled);
        spider.Unlock();
        Frames(20, KeyCode.Q);
        Assert.True(spider.GetComponent<SpriteRenderer>().enabled);
        Assert.Same(player, spider.transform.parent);
        Aim(3, 0.2f, 20);
        // Green marks a reachable target; sixty frames later the spider is perched within 0.3 of x
        // 3, and Q returns it to the player's transform.
        Assert.Equal(Color.green, Indicator);
        Frames(60);
        Assert.Equal(SpiderCompanion.SpiderState.Perched, spider.state);
        Assert.Equal(3f, At("Spider").x, 0.3f);
        Frames(20, KeyCode.Q);
        Assert.Same(player, spider.transform.parent);
    }

    [Fact]
    public void AimOffTargetIsRedAndSendsNothingAndFarAimIsClamped()
    {
        Load("Scene1_Inside");
        var spider = Find<SpiderCompanion>("Spider");
        spider.Unlock();
        Aim(2, 3, 20);
        // Red marks a target out of reach, and letting go launches nothing, so the spider stays
        // hidden.
        Assert.Equal(Color.red, Indicator);
        Frames(60);
        Assert.False(spider.GetComponent<SpriteRenderer>().enabled);
        // The point (14.5, -2) lies beyond range, so the indicator is held 8 units from the
        // spider, within 0.01.
        Aim(14.5f, -2f, 60);
        Assert.Equal(8f, (At("AimIndicator") - At("Spider")).magnitude, 0.01f);
    }

    [Fact]
    public void PerchedSpiderCrawlsWithinItsTravelLimit()
    {
        Load("Scene1_Inside");
        Send(3, 0.2f);
        float x = At("Spider").x;
        // Scrolling up moves the perched spider right until it stops 2.5 units from where it
        // landed; 160 frames of left aim then take it to 2.5 units on the other side.
        Scroll(10);
        Assert.Equal(x + 2.5f, At("Spider").x, 0.01f);
        Frames(160, "AimHorizontal=-1");
        Assert.Equal(x - 2.5f, At("Spider").x, 0.01f);
    }

    [Fact]
    public void ControllerSpawnsAndAimsTheSpider()
    {
        Load("Scene1_Inside");
        var spider = Find<SpiderCompanion>("Spider");
        spider.Unlock();
        // The SpiderSpawn action does on a controller what Q does on the keyboard, and the right
        // trigger with downward aim picks a valid target below.
        Frames(20, "SpiderSpawn");
        Assert.True(spider.GetComponent<SpriteRenderer>().enabled);
        Frames(10, "RightTrigger=1", "AimVertical=-1");
        Assert.Equal(Color.green, Indicator);
        Frames(60);
        Assert.Equal(SpiderCompanion.SpiderState.Perched, spider.state);
    }

    [Fact]
    public void SpiderRappelsFromTheCeilingAndTheTutorialShowsOnce()
    {
        Load("Scene1_Inside");
        // Sent to y 6.1, the spider lands on the ceiling and the rappel tutorial banner appears at
        // full opacity; E then closes it.
        var spider = Send(0, 6.1f);
        var banner = Find<CanvasGroup>("RappelBanner");
        Assert.Equal(1f, banner.alpha);
        Frames(1, KeyCode.E);
        float y = At("Spider").y;
        // With Shift held, scrolling down lowers the spider on its web line instead of crawling
        // it, and it stops 5 units below the ceiling.
        Scroll(-10, KeyCode.LeftShift);
        Assert.Equal(y - 5f, At("Spider").y, 0.01f);
        Assert.True(spider.webLine.enabled);
        // After the recall and a second ceiling landing the banner stays at zero, so the tutorial
        // shows only once.
        Frames(20, KeyCode.Q);
        Send(0, 6.1f);
        Assert.Equal(0f, banner.alpha);
    }

    [Fact]
    public void SpiderHittingTheTreeDropsTheBranchIntoTheGap()
    {
        Load("Scene1_Inside");
        Place("Player", 8, 0.5f);
        // From x 8 the spider is sent at the tree, and the branch ends at (14, -0.1) with its y
        // scale flipped to -1.
        Send(11.5f, 4.5f);
        Assert.Equal(new Vector2(14f, -0.1f), At("Branch"));
        Assert.Equal(-1f, GameObject.Find("Branch").transform.localScale.y);
    }

    [Fact]
    public void NothingButTheSpiderMovesTheBranch()
    {
        Load("Scene1_Inside");
        // The player and the box placed near the branch for 30 frames leave it at (12.5, 5.7), not
        // dropped.
        Place("Player", 11.2f, 4.5f);
        Place("Box", 12f, 3f);
        Frames(30);
        Assert.Equal(new Vector2(12.5f, 5.7f), At("Branch"));
    }
}
