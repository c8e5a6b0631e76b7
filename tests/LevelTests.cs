using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
    public LevelTests() => Load("Scene1_Inside");

    static string Touch(float x) => Output(() =>
    {
        Place("Player", x, 0.5f);
        Frames(3);
    });

    static TutorialBanner Banner => Find<TutorialBanner>("TutorialBanner");

    static string BannerText => Find<TMP_Text>("TutorialBannerText").text;

    static float Alpha => Find<CanvasGroup>("ObjectiveBanner").alpha;

    static Rigidbody2D FallIntoPit()
    {
        Place("Player", 14, 1);
        for (int i = 0; i < 60 && At("Player").x == 14; i++) Frames(1);
        return Find<Rigidbody2D>("Player");
    }

    [Fact]
    public void GateNeedsAKeyToOpen()
    {
        var gate = Find<Animator>("Gate");
        Assert.Contains("sound: gate_locked", Touch(21.3f));
        Assert.False(gate.GetBool("isOpen"));
        Assert.Contains("locked", BannerText);

        Find<PlayerControl>("Player").UpdateKeys();
        Touch(24);
        string output = Touch(21.3f);
        Assert.Contains("sound: gate_open", output);
        Assert.DoesNotContain("gate_locked", output);
        Assert.True(gate.GetBool("isOpen"));
        Assert.StartsWith("Nicely done", BannerText);
    }

    [Fact]
    public void SoundZonesPlayAndTheKeyedOneTurnsTheLampOff()
    {
        var lamp = Find<Light2D>("Lamp");
        Assert.Contains("sound: drip", Touch(18));
        Assert.DoesNotContain("sound:", Touch(20));
        Assert.True(lamp.enabled);

        Find<PlayerControl>("Player").UpdateKeys();
        Touch(24);
        Assert.Contains("sound: switch", Touch(20));
        Assert.False(lamp.enabled);
    }

    [Fact]
    public void FallingRespawnsAtTheLastCheckpointAtRest()
    {
        var body = FallIntoPit();
        Assert.Equal(new Vector2(0, 0.5f), At("Player"));
        Assert.Equal(Vector2.zero, body.linearVelocity);

        Touch(17);
        Assert.True(Find<Animator>("Checkpoint").GetBool("Checkpoint"));
        FallIntoPit();
        Assert.Equal(new Vector2(17, 1), At("Player"));
        Assert.Equal(Vector2.zero, body.linearVelocity);
    }

    [Fact]
    public void OnlyThePlayerTakesTheExit()
    {
        Place("Box", 26, 0.5f);
        Frames(3);
        Assert.Equal("Scene1_Inside", SceneManager.GetActiveScene().name);

        Touch(26);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ObjectiveBannerFadesInHoldsAndFadesOut()
    {
        Assert.Equal("Find a way out.", Find<TMP_Text>("ObjectiveLabel").text);
        Frames(18);
        Assert.InRange(Alpha, 0.1f, 0.9f);
        Frames(30);
        Assert.Equal(1f, Alpha);
        Frames(180);
        Assert.Equal(1f, Alpha);
        Frames(60);
        Assert.InRange(Alpha, 0.1f, 0.9f);
        Frames(60);
        Assert.Equal(0f, Alpha);
    }

    [Fact]
    public void ObjectiveBannerShowRestartsAndHideFadesAtOnce()
    {
        var banner = Find<ObjectiveBanner>("ObjectiveBanner");
        Frames(120);
        banner.Show("Find the key.");
        Assert.Equal("Find the key.", Find<TMP_Text>("ObjectiveLabel").text);
        Frames(180);
        Assert.Equal(1f, Alpha);

        banner.Hide();
        Frames(30);
        Assert.InRange(Alpha, 0.1f, 0.9f);
        Frames(35);
        Assert.Equal(0f, Alpha);
    }

    [Fact]
    public void TutorialTriggerShowsItsMessageOnceAndLocksUntilE()
    {
        Place("Player", -2, 0.5f);
        for (int i = 0; i < 3 && GameObject.Find("TutorialTrigger") != null; i++) Frames(1, KeyCode.E);
        Assert.Null(GameObject.Find("TutorialTrigger"));
        Assert.Equal("Walk into the box to push it.", BannerText);
        Assert.Equal("Spider", Find<TMP_Text>("TutorialBannerSpeaker").text);
        Assert.True(GameInputLock.IsLocked);

        Frames(1, KeyCode.E);
        Assert.False(GameInputLock.IsLocked);
    }

    [Fact]
    public void TutorialBannerShowsAvatarAndClosesOnItsKeysOnly()
    {
        Frames(1);
        var avatar = new Sprite();
        foreach (KeyCode key in new[] { KeyCode.E, KeyCode.Space, KeyCode.JoystickButton1 })
        {
            Banner.ShowWithAvatar(avatar, "Hi");
            Assert.Same(avatar, Find<Image>("TutorialBannerAvatar").sprite);
            Frames(1, KeyCode.Return);
            Assert.True(GameInputLock.IsLocked);
            Frames(1, key);
            Assert.False(GameInputLock.IsLocked);
        }
    }

    [Fact]
    public void TutorialBannerLocksAfterLandingAndAutoHides()
    {
        Place("Player", 0, 3);
        Frames(1);
        Banner.autoHideAfter = 1f;
        Banner.fadeOutDuration = 1f;
        Banner.Show("Hi");
        Frames(5);
        Assert.False(GameInputLock.IsLocked);
        Frames(40);
        Assert.True(GameInputLock.IsLocked);
        Frames(40);
        Assert.False(GameInputLock.IsLocked);
        // Shown again while fading out: the old fade must not hide it.
        Banner.Show("Again");
        Frames(60);
        Assert.Equal(1f, Banner.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void TutorialBannerShowsADialogIdOncePerSession()
    {
        Frames(1);
        Banner.showOncePerSession = true;
        Banner.dialogId = "level-tests-once";
        Banner.Show("First");
        Frames(1, KeyCode.E);
        Banner.Show("Second");
        Assert.Equal("First", BannerText);
        Assert.False(GameInputLock.IsLocked);
    }
}
