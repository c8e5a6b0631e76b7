/*
 * Drives the title scene, the pause menu, the audio and input settings, and the player's movement
 * and box pushing through whole scenes, checking results frame by frame. Each test loads a scene,
 * feeds held keys or axes for a count of frames, then asserts on components found by object name.
 * Settings tests write values through the menu's controls and then call Restart, which saves
 * PlayerPrefs and resets the engine, so a value that comes back must have been stored and read
 * again on load.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuAndPlayerTests : GameTest
{
    [Fact]
    public void TitleIntroEasesInThenOnlyAKeyAfterItStartsTheGame()
    {
        Load("Title");
        var intro = Find<MainMenuIntro>("Main Camera");
        var cam = Find<Camera>("Main Camera");
        var cover = Find<SpriteRenderer>("Cover");
        var overlay = GameObject.Find("TitleOverlay").transform;
        bool done = false;
        intro.onIntroComplete = new UnityEvent();
        intro.onIntroComplete.AddListener(() => done = true);
        Frames(15);
        Assert.Equal(0.5f, cover.color.a, 1);
        // Space held through these 60 frames must not skip or end the intro: the camera, overlay
        // and cover reach midway values and the scene stays Title.
        Frames(60, KeyCode.Space);
        Assert.Equal(5f, cam.orthographicSize, 1);
        Assert.Equal(-0.5f, At("Main Camera").x, 1);
        Assert.Equal(2.5f, overlay.localScale.x, 1);
        Assert.False(cover.enabled);
        Assert.False(done);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        // By the end of these 80 frames the intro has finished and fired its event, with camera
        // size 8, camera x -1 and overlay scale 4 in place.
        Frames(80);
        Assert.True(done);
        Assert.Equal((8f, -1f, 4f), (cam.orthographicSize, At("Main Camera").x, overlay.localScale.x));
        // Only once the intro is complete does a key press start the game.
        Frames(1, KeyCode.Space);
        Assert.Equal("Scene1_Inside", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EscapePausesAndLocksUntilJoystickStartResumesAndQuitQuits()
    {
        Load("Scene1_Inside");
        var panel = Find<MenuScript>("Menu").menuPanel;
        Frames(1, KeyCode.Escape);
        Assert.True(panel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameInputLock.IsLocked);
        Find<Button>("Quit").onClick.Invoke();
        Assert.True(Application.quitRequested);
        // Joystick button 9 closes the panel from the paused state, restoring the time scale and
        // releasing the input lock that Escape took.
        Frames(1, KeyCode.JoystickButton9);
        Assert.False(panel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameInputLock.IsLocked);
    }

    [Fact]
    public void SfxVolumeAndInputSchemeAreAppliedStoredAndComeBackOnRestart()
    {
        Load("Scene1_Inside");
        Frames(1);
        var menu = Find<MenuScript>("Menu");
        menu.sfxSlider.value = 0.5f;
        menu.inputSchemeDropdown.value = 2;
        // The mixer takes decibels: 20 × log10(0.5) ≈ -6.02 for the slider's 0.5.
        Assert.Equal(-6.02f, Db(menu, "SFXVolume"), 2);
        // Both values must come back from storage after the reset and be applied to the mixer
        // again on load.
        Restart();
        menu = Find<MenuScript>("Menu");
        Assert.Equal((0.5f, 2), (menu.sfxSlider.value, menu.inputSchemeDropdown.value));
        Assert.Equal(-6.02f, Db(menu, "SFXVolume"), 2);
    }

    [Fact]
    public void JukeboxPlaysAtTheVolumeTheMusicSliderStored()
    {
        Load("Scene1_Inside");
        Frames(1);
        Find<MenuScript>("Menu").musicSlider.value = 0.25f;
        // With a Jukebox present, the slider also sets its AudioSource volume directly.
        Assert.Equal(0.25f, Find<AudioSource>("Jukebox").volume);
        string output = Restart();
        // The reloaded theme reports the stored 0.25 as its volume, and 20 × log10(0.25) ≈ -12.04
        // dB is the matching mixer value.
        Assert.Contains("sound: theme volume 0.25 pitch 1.00 looped", output);
        Assert.Equal(-12.04f, Db(Find<MenuScript>("Menu"), "MusicVolume"), 2);
    }

    [Fact]
    public void MusicSliderWithoutJukeboxSetsTheMixerWithAFloorAtZero()
    {
        Load("Scene1_Inside");
        GameObject.Destroy(GameObject.Find("Jukebox"));
        Frames(1);
        var menu = Find<MenuScript>("Menu");
        menu.musicSlider.value = 0f;
        // log10(0) has no finite value, so a slider at 0 must map to -80 dB instead; the
        // preference keeps the raw 0, and the default of 1 makes a missing key fail.
        Assert.Equal(-80f, Db(menu, "MusicVolume"), 2);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MusicVolume", 1f));
    }

    [Fact]
    public void OneMenuIsKeptAcrossLoadsUntilDestroyPersistent()
    {
        Load("Scene1_Inside");
        Frames(1);
        var kept = Find<MenuScript>("Menu");
        Load("Scene1_Inside");
        Frames(1);
        // Unity's bool conversion of an object is false once it is destroyed, so this checks that
        // the first Menu survived the second load.
        Assert.True(kept);
        MenuScript.DestroyPersistent();
        Frames(1);
        Assert.Null(GameObject.Find("Menu"));
    }

    [Fact]
    public void PlayerStaysStillUntilBannerAndPauseMenuHaveBothClosed()
    {
        Load("Scene1_Inside");
        // Walks left into the tutorial trigger, whose banner locks input.
        Frames(30, "Horizontal=-1");
        // The two Escapes open and then close the pause menu; the banner's lock must outlast that.
        Frames(1, KeyCode.Escape);
        Frames(1, KeyCode.Escape);
        Vector2 held = At("Player");
        Frames(20, "Horizontal=1", "Jump");
        Assert.Equal(held, At("Player"));
        // E dismisses the banner, after which twenty frames of right input must carry the player
        // more than one unit.
        Frames(1, KeyCode.E);
        Frames(20, "Horizontal=1");
        Assert.True(At("Player").x > held.x + 1f);
    }

    [Fact]
    public void PlayerRunsAtMoveSpeedFacingTheWayAndJumps()
    {
        Load("Scene1_Inside");
        var body = Find<Rigidbody2D>("Player");
        var anim = Find<Animator>("Player");
        Frames(10, "Horizontal=1");
        Frames(10, "Horizontal=-1");
        // The last ten frames of left input give exactly -8 on x, the move speed, and a negative x
        // scale faces the sprite left; Speed carries the same 8 as a magnitude.
        Assert.Equal(-8f, body.linearVelocity.x);
        Assert.True(GameObject.Find("Player").transform.localScale.x < 0f);
        Assert.Equal(8f, anim.GetFloat("Speed"));
        Assert.True(anim.GetBool("Grounded"));
        Frames(3, "Jump");
        Assert.True(body.linearVelocity.y > 10f);
        // VerticalVelocity mirrors the body's own y velocity, and leaving the ground clears
        // Grounded.
        Assert.Equal(body.linearVelocity.y, anim.GetFloat("VerticalVelocity"));
        Assert.False(anim.GetBool("Grounded"));
    }

    [Fact]
    public void CoyoteTimeAndJumpBufferForgiveSlightlyLateAndEarlyPresses()
    {
        Load("Scene1_Inside");
        var body = Find<Rigidbody2D>("Player");
        Frames(5);
        // Lifting the player three units takes it off the ground, yet a jump pressed four frames
        // later is still accepted.
        Place("Player", 0f, 3f);
        Frames(4);
        Frames(3, "Jump");
        Assert.True(body.linearVelocity.y > 10f);
        Frames(120);
        Place("Player", 0f, 3f);
        // After ten frames airborne the grace period has lapsed, so this press gives no upward
        // speed.
        Frames(10);
        Frames(2, "Jump");
        Assert.True(body.linearVelocity.y < 0f);
        Frames(8);
        // The test counts on this press, begun before touching down, being kept by the jump buffer
        // and giving upward speed above 5.
        Frames(10, "Jump");
        Assert.True(body.linearVelocity.y > 5f);
    }

    [Fact]
    public void WalkingIntoTheBoxPushesItAtReducedSpeed()
    {
        Load("Scene1_Inside");
        var box = Find<Pushable>("Box");
        int began = 0, ended = 0;
        box.onPushBegan = new UnityEvent();
        box.onPushBegan.AddListener(() => began++);
        box.onPushEnded = new UnityEvent();
        box.onPushEnded.AddListener(() => ended++);
        Place("Player", -3f, 0.5f);
        Frames(12, "Horizontal=-1");
        // The start is read after twelve frames, so the measured stretch leaves out the approach
        // to the box.
        float start = At("Box").x;
        Frames(30, "Horizontal=-1");
        // 0.6 * 8 units/s, shared with a box of twice the player's mass: 1.6 units/s.
        Assert.Equal(-0.8f, At("Box").x - start, 1);
        Assert.True(Find<Animator>("Player").GetBool("Pushing"));
        Assert.Equal((1, 0), (began, ended));
        // onPushBegan fired once when contact started; five frames without input end the push and
        // fire onPushEnded once.
        Frames(5);
        Assert.Equal((1, 1), (began, ended));
        Assert.False(Find<Animator>("Player").GetBool("Pushing"));
    }

    /// <summary>
    /// Returns NaN when the mixer has no such exposed parameter, so the equality asserts fail
    /// instead of comparing against a default.
    /// </summary>
    static float Db(MenuScript menu, string param) => menu.audioMixer.GetFloat(param, out float db) ? db : float.NaN;

    /// <summary>
    /// Saves PlayerPrefs before Engine.Reset so stored settings survive, then returns the text
    /// Output gathers while the scene loads and runs one frame.
    /// </summary>
    static string Restart()
    {
        PlayerPrefs.Save();
        Engine.Reset();
        return Output(() =>
        {
            Load("Scene1_Inside");
            Frames(1);
        });
    }
}
