/*
 * Steps the program from its intro, through a pause, key-driven progress and the quit panel, into
 * the viewer scene, checking the loading percentage, which canvases show and the fade sphere.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Turns loading text such as "42 %" into 42 by trimming trailing percent signs and spaces.
    /// </summary>
    static int Progress() => int.Parse(Session.Get<TMP_Text>("LoadingCanvas/Progress").text.TrimEnd('%', ' '));

    // The intro plays, pauses and moves on keys, shows its quit panel and back, then loads the viewer.
    [Fact]
    public void IntroLeadsIntoTheViewer()
    {
        using var session = new Session();
        session.Run("seconds 1\nkey X");
        int paused = Progress();
        session.Run("seconds 2");
        Assert.Equal(paused, Progress());
        session.Run("key X\nkey RightArrow 30");
        Assert.InRange(Progress(), paused + 8, paused + 10);
        session.Run("key Escape");
        Assert.Contains("Quit the program?", session.Run("show QuitCanvas"));
        session.Run("aim QuitCanvas/Panel/Cancel\nkey Space");
        Assert.Contains("LoadingCanvas", session.Run("show"));
        Assert.DoesNotContain("QuitCanvas", session.Run("show"));
        Assert.True(Session.Get<Renderer>("Player/CameraRig/TrackingSpace/CenterEyeAnchor/FadeSphere").enabled);

        // The ten seconds must cover the rest of loading, so that build index 1 is active
        // afterwards.
        session.Run("seconds 10");
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("BelleIISimulation", session.Run("show"));
        session.Run("seconds 4");
        Assert.False(Session.Get<Renderer>("Player/CameraRig/TrackingSpace/CenterEyeAnchor/FadeSphere").enabled);
    }
}
