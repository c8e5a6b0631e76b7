/*
 * Register maps each scene name to a builder method, and each builder creates that scene's objects
 * through Make, Solid and Zone, adds components and fills their fields directly. Set reaches
 * private instance fields by reflection. Title only gives the intro its camera, overlay and cover.
 * Inside lays out the level along x, from the wall at -12 to the wall at 42, and calls Puzzle for
 * the overlay its dialogue opens and Menu for the pause menu.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The two scenes, built in code and wired as the Unity scenes would be.
// Blank placeholders stand for art and sound.
public static class Scenes
{
    /// <summary>
    /// Layer index 6. The masks built as 1 &lt;&lt; Surface (64) make ground checks and spider
    /// targets see only objects on this layer, and Solid puts its objects on it.
    /// </summary>
    public const int Surface = 6;

    public static void Register()
    {
        SceneManager.Register("Title", Title);
        SceneManager.Register("Scene1_Inside", Inside);
    }

    static void Title()
    {
        var cam = Make("Main Camera", 0, 0);
        cam.tag = "MainCamera";
        var intro = cam.AddComponent<MainMenuIntro>();
        intro.overlayToScale = Make("TitleOverlay", 0, 0).transform;
        intro.overlaySpriteCover = Make("Cover", 0, 0).AddComponent<SpriteRenderer>();
    }

    static void Inside()
    {
        // Orthographic size 8 shows 16 units of height. At the stub's 1920x1080 that is about 28.4
        // units of width, so x runs from about -4.2 to 24.2 around the camera at x 10.
        var cam = Make("Main Camera", 10, 2);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().orthographicSize = 8f;

        // Solid takes centre and size. Ground at -1 with width 26 spans x -14 to 12 with its top
        // at y 0, and Ground2 spans 16 to 42, leaving a gap from 12 to 16 with the pit under it.
        Solid("Ground", -1, -0.5f, 26, 1);
        Solid("Ground2", 29, -0.5f, 26, 1);
        Solid("WallLeft", -12, 3, 1, 8);
        Solid("WallRight", 42, 3, 1, 8);
        Solid("Ceiling", 15, 6.5f, 54, 1);

        // The player, facing right, with his feet on the ground.
        var player = Make("Player", 0, 0.5f);
        player.tag = "Player";
        player.layer = 7;
        player.AddComponent<Rigidbody2D>().gravityScale = 3f;
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
        var control = player.AddComponent<PlayerControl>();
        // The collider is 1 tall around y 0.5, so the feet sit at y 0 on the ground's top.
        // GroundCheck at local (0, -0.5) lands at the feet, and PushCheck at 0.4 lands on the
        // right edge of the 0.8-wide box.
        control.groundCheck = Make("GroundCheck", 0, -0.5f, player).transform;
        control.pushCheckOrigin = Make("PushCheck", 0.4f, 0, player).transform;
        control.groundLayer = 1 << Surface;
        control.animator = player.AddComponent<Animator>();
        player.AddComponent<PlayerInteractor>();

        var respawn = Make("RespawnManager", 0, 0).AddComponent<RespawnManager>();
        respawn.respawnPoint = Make("Start", 0, 0.5f).transform;

        var banner = Banner("TutorialBanner");
        banner.defaultSpeaker = "Spider";
        banner.waitForGroundedBeforeLock = true;
        banner.player = control;

        var rappelBanner = Banner("RappelBanner");
        rappelBanner.dialogId = "rappel";
        rappelBanner.showOncePerSession = true;

        // The spider rides on the player's back until it is unlocked and sent out.
        var indicator = Make("AimIndicator", 0, 0);
        indicator.AddComponent<SpriteRenderer>();
        var spiderObj = Make("Spider", 0, 0);
        spiderObj.tag = "Spider";
        spiderObj.layer = 8;
        spiderObj.AddComponent<CircleCollider2D>().radius = 0.2f;
        spiderObj.AddComponent<SpriteRenderer>();
        var spider = spiderObj.AddComponent<SpiderCompanion>();
        spider.player = player.transform;
        spider.aimIndicator = indicator.transform;
        spider.interactor = spiderObj.AddComponent<PlayerInteractor>();
        spider.validTargetLayers = 1 << Surface;
        spider.rappelTutorial = rappelBanner.gameObject;

        // The box is a Solid, so it sits on the Surface layer and matches both the ground mask and
        // the spider's target mask. It rests on the ground at x -4, left of the start.
        var box = Solid("Box", -4, 0.5f, 1, 1);
        box.AddComponent<Rigidbody2D>();
        box.AddComponent<Pushable>();

        var trigger = Zone("TutorialTrigger", -2, 1).AddComponent<TutorialTrigger>();
        trigger.banner = banner;
        trigger.message = "Walk into the box to push it.";

        // Talking to the old spider opens the sliding puzzle; solving it pays a key and frees the spider.
        var dialogue = Zone("PuzzleDialogue", 8, 1).AddComponent<PuzzleDialogue>();
        dialogue.puzzleOverlay = Puzzle();
        dialogue.onSolved = new UnityEngine.Events.UnityEvent();
        // Delegates run in the order added, so the player's keys update before the spider is
        // unlocked.
        dialogue.onSolved.AddListener(control.UpdateKeys);
        dialogue.onSolved.AddListener(() => spider.Unlock());

        var checkpoint = Zone("Checkpoint", 17, 1);
        checkpoint.AddComponent<Animator>();
        checkpoint.AddComponent<Checkpoint>();

        // The pit trigger spans x 12 to 16 and y -3.5 to -2.5, under the gap between the two
        // grounds.
        Zone("Pit", 14, -3, 4, 1).AddComponent<FallDeathTrigger>();

        // The branch spans x 10.4 to 14.6 near the tree's top, and the Gap point at (14, -0.1)
        // sits over the pit.
        var branch = Solid("Branch", 12.5f, 5.7f, 4.2f, 0.2f);
        var tree = Solid("Tree", 12, 4.5f, 1, 2).AddComponent<TreePuzzle>();
        Set(tree, "branch", branch);
        Set(tree, "gapPosition", Make("Gap", 14, -0.1f).transform);

        var drip = Zone("DripZone", 18, 1).AddComponent<AudioSplash>();
        Set(drip, "splashSound", Clip("drip"));

        var lamp = Make("Lamp", 20, 4);
        lamp.AddComponent<Light2D>();
        var lampSwitch = Zone("LampSwitch", 20, 1).AddComponent<AudioSplash>();
        Set(lampSwitch, "splashSound", Clip("switch"));
        Set(lampSwitch, "requireState", true);
        Set(lampSwitch, "requiredValue", 1);
        Set(lampSwitch, "splashEffectObj", lamp);
        Set(lampSwitch, "splashEffect", 1);

        // The gate spans y 0 to 3 at x 22, between the checkpoint and the exit at 26.
        var gateObj = Solid("Gate", 22, 1.5f, 1, 3);
        gateObj.AddComponent<Animator>();
        var gate = gateObj.AddComponent<GateOpen>();
        gate.banner = banner;
        Set(gate, "requiredKeys", 1);
        Set(gate, "openSound", Clip("gate_open"));
        Set(gate, "lockedSound", Clip("gate_locked"));

        Set(Zone("Exit", 26, 1).AddComponent<TriggerSceneLoad>(), "sceneName", "Title");

        var prompt = Make("Prompt", 0, 0);
        prompt.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        var promptUI = prompt.AddComponent<InteractPromptUI>();
        // Status finds the prompt by the name PromptVisual and reads the TMP_Text added here.
        promptUI.visualRoot = Make("PromptVisual", 0, 0, prompt);
        promptUI.label = promptUI.visualRoot.AddComponent<TMP_Text>();

        var objective = Make("ObjectiveBanner", 0, 0);
        Make("ObjectiveLabel", 0, 0, objective).AddComponent<TMP_Text>();
        objective.AddComponent<ObjectiveBanner>();

        // Both managers carry RequireComponent(AudioSource), so AddComponent adds the AudioSource
        // first.
        Make("SFXManager", 0, 0).AddComponent<SFXManager>();
        Make("Jukebox", 0, 0).AddComponent<Jukebox>().track = Clip("theme");
        Menu();
    }

    /// <summary>
    /// The overlay is deactivated before anything is added under it, so the whole puzzle starts
    /// hidden. Cells and Pieces are made with RectTransform.
    /// </summary>
    static GameObject Puzzle()
    {
        var overlay = Make("PuzzleOverlay", 0, 0);
        overlay.SetActive(false);
        var gridObj = Make("PuzzleGrid", 0, 0, overlay);
        var cells = new GameObject("Cells", typeof(RectTransform));
        cells.transform.SetParent(gridObj.transform, false);
        var pieces = new GameObject("Pieces", typeof(RectTransform));
        pieces.transform.SetParent(gridObj.transform, false);
        var grid = gridObj.AddComponent<PuzzleGrid>();
        // For a 4-wide, 3-high grid, the loop makes one cell per square, row by row, named
        // Cell_0_0 through Cell_3_2, 12 in all.
        grid.width = 4;
        grid.height = 3;
        grid.winRow = 1;
        for (int y = 0; y < grid.height; y++)
            for (int x = 0; x < grid.width; x++)
                Make($"Cell_{x}_{y}", 0, 0, cells).AddComponent<PuzzleCell>();

        // Row 1 clears by moving A down, C left and B up.
        Piece("A", pieces, 0, 1, 1, 1);
        // Positions are grid squares: A covers (0, 1), B covers (2, 1), C covers the two squares
        // (2, 0) and (3, 0), and the Wall covers (3, 2).
        Piece("B", pieces, 2, 1, 1, 1);
        Piece("C", pieces, 2, 0, 2, 1);
        Piece("Wall", pieces, 3, 2, 1, 1).isImmovable = true;

        Make("Close", 0, 0, overlay).AddComponent<Button>().onClick.AddListener(grid.Cancel);
        return overlay;
    }

    static Piece Piece(string name, GameObject parent, int x, int y, int width, int height)
    {
        var piece = Make(name, 0, 0, parent).AddComponent<Piece>();
        piece.startX = x;
        piece.startY = y;
        piece.width = width;
        piece.height = height;
        return piece;
    }

    static void Menu()
    {
        var menuObj = Make("Menu", 0, 0);
        var panel = Make("MenuPanel", 0, 0, menuObj);
        // The panel starts inactive, which is how Status tells whether the menu is open.
        panel.SetActive(false);
        var menu = menuObj.AddComponent<MenuScript>();
        menu.menuPanel = panel;
        menu.audioMixer = new AudioMixer { name = "Mixer" };
        menu.musicSlider = Make("MusicSlider", 0, 0, panel).AddComponent<Slider>();
        menu.sfxSlider = Make("SfxSlider", 0, 0, panel).AddComponent<Slider>();
        menu.inputSchemeDropdown = Make("InputScheme", 0, 0, panel).AddComponent<TMP_Dropdown>();
        Make("Resume", 0, 0, panel).AddComponent<Button>().onClick.AddListener(menu.Close);
        Make("Quit", 0, 0, panel).AddComponent<Button>().onClick.AddListener(menu.QuitGame);
    }

    static TutorialBanner Banner(string name)
    {
        var obj = Make(name, 0, 0);
        var banner = obj.AddComponent<TutorialBanner>();
        // Children are added in the order Text, Speaker, Avatar, Hint. The depth-first
        // GetComponentInChildren<TMP_Text> in Status therefore returns the body text, not the
        // speaker.
        banner.bodyLabel = Make(name + "Text", 0, 0, obj).AddComponent<TMP_Text>();
        banner.speakerLabel = Make(name + "Speaker", 0, 0, obj).AddComponent<TMP_Text>();
        banner.avatarImage = Make(name + "Avatar", 0, 0, obj).AddComponent<Image>();
        banner.dismissHint = Make(name + "Hint", 0, 0, obj);
        return banner;
    }

    static GameObject Make(string name, float x, float y, GameObject parent = null)
    {
        var obj = new GameObject(name);
        if (parent != null) obj.transform.SetParent(parent.transform, false);
        obj.transform.localPosition = new Vector3(x, y, 0f);
        return obj;
    }

    // Ground, walls and the like: solid boxes on the surface layer.
    static GameObject Solid(string name, float x, float y, float width, float height)
    {
        var obj = Make(name, x, y);
        obj.layer = Surface;
        obj.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return obj;
    }

    static GameObject Zone(string name, float x, float y, float width = 1f, float height = 2f)
    {
        var obj = Make(name, x, y);
        var area = obj.AddComponent<BoxCollider2D>();
        area.size = new Vector2(width, height);
        area.isTrigger = true;
        return obj;
    }

    /// <summary>
    /// A clip carries only its name, which the stub AudioSource prints when played.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    // What the inspector does for private [SerializeField] fields.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
