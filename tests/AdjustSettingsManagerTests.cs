/*
 * Runs AdjustSettingsManager and pauseMenu in a small scene and checks the quality values, camera
 * and terrain distances and FPS text they leave behind. Those values live in statics, and saved
 * settings persist between runs. So the constructor resets QualitySettings, Time, Camera.main and
 * Terrain.activeTerrain and clears saved settings before each test, and the assembly attribute
 * stops tests from running in parallel over that shared state. The helpers must be called in
 * order: Awake sets the private startup flag and then sends Awake; Frames sets deltaTime before
 * each Update; Passes settles the rate and then sends ImproveSettings directly.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test makes a small scene and drives the scripts as the engine does: Awake, then a frame at a time.
/// </summary>
public class AdjustSettingsManagerTests {
    private readonly GameObject gameManager = new GameObject("GameManager");
    private readonly AdjustSettingsManager manager;
    /// <summary>
    /// Field initialisers run before the constructor body, so these objects exist when the body
    /// makes them the main camera and active terrain, before the manager is added.
    /// </summary>
    private readonly Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
    private readonly Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();

    public AdjustSettingsManagerTests() {
        QualitySettings.shadowDistance = 150;
        QualitySettings.softVegetation = true;
        QualitySettings.masterTextureLimit = 0;
        QualitySettings.pixelLightCount = 4;
        Time.deltaTime = 0;
        Time.timeScale = 1;
        Camera.main = camera;
        Terrain.activeTerrain = terrain;
        manager = gameManager.AddComponent<AdjustSettingsManager>();
        // Clearing happens before any Awake, so a save left by an earlier test or run is not
        // loaded into this one.
        manager.ClearSavedSettings();
    }

    // quickOptimizeOnStartup is set as the inspector would.
    private static void Awake(GameObject scene, bool quickOptimize = false) {
        // The field is private, so it is found by reflection. If it were renamed, GetField would
        // return null and SetValue would throw, failing every test that calls this helper.
        typeof(AdjustSettingsManager).GetField("quickOptimizeOnStartup", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(scene.GetComponent<AdjustSettingsManager>(), quickOptimize);
        scene.SendMessage("Awake");
    }

    /// <summary>
    /// deltaTime is set before every Update because sending Update is the only thing that advances
    /// time here. For example, 0.25 for 20 frames is 5 seconds at 4 fps.
    /// </summary>
    private void Frames(float seconds, int count) {
        for (int i = 0; i < count; i++) {
            Time.deltaTime = seconds;
            gameManager.SendMessage("Update");
        }
    }

    // Settles the frame rate at fps with auto adjust off, then runs that many passes.
    private void Passes(float fps, int count) {
        // With auto adjust off, Update runs no passes of its own while the 30 frames settle the
        // rate, so the test sees exactly count passes.
        manager.autoAdjustEnabled = false;
        Frames(1 / fps, 30);
        for (int i = 0; i < count; i++) {
            gameManager.SendMessage("ImproveSettings");
        }
    }

    [Fact]
    public void AwakeFindsCameraAndTerrainAndRunsStartupPasses() {
        Awake(gameManager, true);
        // Each value falls to twice the single-pass drop seen in the frequency test: 5 for shadow,
        // 5 for render distance and 10 for detail, from the defaults 150, 1000 and 80.
        Assert.Equal(140, QualitySettings.shadowDistance);
        Assert.Equal(990, camera.farClipPlane);
        Assert.Equal(60, terrain.detailObjectDistance);
    }

    [Fact]
    public void AwakeWithoutCameraTerrainOrTextTurnsTheirOptionsOff() {
        Camera.main = null;
        Terrain.activeTerrain = null;
        manager.useFpsText = true;
        Awake(gameManager, true); // each startup pass saves
        // With no camera or terrain found, their options are expected to switch off. useFpsText
        // also goes off because fpsText was never set, yet shadow distance still falls, so the
        // passes run without them.
        Assert.False(manager.affectRenderDistance);
        Assert.False(manager.affectTerrainDetalDistance);
        Assert.False(manager.useFpsText);
        Assert.Equal(140, QualitySettings.shadowDistance);
    }

    [Fact]
    public void SlowFramesLowerSettingsAndFastFramesRaiseThemEachFrequency() {
        camera.farClipPlane = 500;
        // Off because 10 fps is below half of the desired 40, where burst passes would add more
        // steps than the single lowering asserted next.
        manager.burstFixIfUnderThresholdPercent = false;
        Awake(gameManager);
        Frames(0.2f, 1); // 10 fps: the first frame runs a pass
        // One lowering pass from 150, 500 and 80 takes 5 off shadow and render distance and 10 off
        // detail, turns soft vegetation off and raises the texture limit to 1.
        AssertSettings(145, 495, 70, false, 1);
        Frames(0.2f, 1); // the next pass waits for frequency seconds
        AssertSettings(145, 495, 70, false, 1);
        Frames(0.01f, 700); // 7 seconds at 100 fps
        // From 145, 495 and 70, raising brings all three distances up by 10, turns soft vegetation
        // back on and returns the texture limit to 0.
        AssertSettings(155, 505, 80, true, 0);
        manager.autoAdjustEnabled = false;
        Frames(0.2f, 100);
        AssertSettings(155, 505, 80, true, 0);
    }

    private void AssertSettings(float shadowDistance, float renderDistance, float detailDistance, bool softVegetation, int textureLimit) {
        Assert.Equal(shadowDistance, QualitySettings.shadowDistance);
        Assert.Equal(renderDistance, camera.farClipPlane);
        Assert.Equal(detailDistance, terrain.detailObjectDistance);
        Assert.Equal(softVegetation, QualitySettings.softVegetation);
        Assert.Equal(textureLimit, QualitySettings.masterTextureLimit);
    }

    [Fact]
    public void BurstFixRunsExtraPassesAtOrBelowItsShareOfDesiredFps() {
        Awake(gameManager);
        Frames(0.08f, 1); // 25 fps, above half of 40: one pass
        Assert.Equal(145, QualitySettings.shadowDistance);
        Frames(0.25f, 20); // 4 fps once frequency has passed: burstFixCount passes and the regular one
        // 145 down to 130 is three drops of 5. With the regular pass making one of them, this
        // holds only when the default burstFixCount is 2.
        Assert.Equal(130, QualitySettings.shadowDistance);
    }

    [Fact]
    public void FpsTextShowsRoundedRateInFontSizeAndFadesToGradientColour() {
        Text text = new GameObject("FPS").AddComponent<Text>();
        manager.fpsText = text;
        manager.useFpsText = true;
        manager.fpsFontSize = 20;
        manager.colorGradient = new Gradient {
            colorKeys = new[] { new GradientColorKey(new Color(1, 0, 0, 1), 0), new GradientColorKey(new Color(0, 1, 0, 1), 1) }
        };
        Awake(gameManager);
        Frames(0.03f, 30); // 33.3 fps
        // 1 / 0.03 is 33.33, and the text shows the rounded whole number.
        Assert.Equal("33", text.text);
        Assert.Equal(20, text.fontSize);
        // 33 of 60 fps is a little past the middle of red to green, and the text is most of the way there.
        Assert.InRange(text.color.r, 0.35f, 0.45f);
        Assert.InRange(text.color.g, 0.45f, 0.55f);
        Assert.InRange(text.color.a, 0.8f, 0.95f);
    }

    [Fact]
    public void RemoteCallsSwitchAutoAdjustDesiredFpsCameraAndTerrain() {
        Awake(gameManager);
        gameManager.SendMessage("ToggleEnabled");
        Assert.False(manager.autoAdjustEnabled);
        gameManager.SendMessage("ToggleEnabled");
        Assert.True(manager.autoAdjustEnabled);
        gameManager.SendMessage("Enabled", false);
        Assert.False(manager.autoAdjustEnabled);
        gameManager.SendMessage("Enabled", true);
        Assert.True(manager.autoAdjustEnabled);

        gameManager.SendMessage("SetDesiredFPS", 60);
        Passes(50, 1);
        Assert.Equal(145, QualitySettings.shadowDistance);
        gameManager.SendMessage("SetDesiredFPS", 30);
        Passes(50, 1);
        // At 50 fps against a desired 30 the pass raises, and shadow climbs 10 from 145, twice the
        // lowering step of 5 seen at 60.
        Assert.Equal(155, QualitySettings.shadowDistance);

        Camera otherCamera = new GameObject("Other Camera").AddComponent<Camera>();
        Terrain otherTerrain = new GameObject("Other Terrain").AddComponent<Terrain>();
        gameManager.SendMessage("SetMainCamera", otherCamera);
        gameManager.SendMessage("SetMainTerrain", otherTerrain);
        gameManager.SendMessage("SetMainCamera", null);
        gameManager.SendMessage("SetMainTerrain", null);
        gameManager.SendMessage("SetDesiredFPS", 60);
        Passes(50, 1);
        Assert.Equal(995, camera.farClipPlane);
        Assert.Equal(995, otherCamera.farClipPlane);
        Assert.Equal(80, terrain.detailObjectDistance);
        // A null argument is expected to leave the last terrain set in place. The first terrain
        // keeps the 80 it was raised back to, while the new one, fresh at 80, takes the drop of
        // 10.
        Assert.Equal(70, otherTerrain.detailObjectDistance);
    }

    [Fact]
    public void SavedSettingsAreLoadedOnRequestAndOnRestartUntilCleared() {
        Awake(gameManager);
        SetSettings(100, 600, 120, false, 1, 2);
        gameManager.SendMessage("SaveCurrentSettings");
        SetSettings(150, 1000, 80, true, 0, 4);
        gameManager.SendMessage("LoadSavedSettings");
        AssertSettings(100, 600, 120, false, 1);
        Assert.Equal(2, QualitySettings.pixelLightCount);

        SetSettings(150, 1000, 80, true, 0, 4);
        GameObject restarted = new GameObject("GameManager");
        restarted.AddComponent<AdjustSettingsManager>();
        Awake(restarted);
        AssertSettings(100, 600, 120, false, 1);
        Assert.Equal(2, QualitySettings.pixelLightCount);

        Camera.main = null;
        Terrain.activeTerrain = null;
        GameObject withoutCameraOrTerrain = new GameObject("GameManager");
        withoutCameraOrTerrain.AddComponent<AdjustSettingsManager>();
        Awake(withoutCameraOrTerrain, true); // loads, then the startup passes go on from 100
        Assert.Equal(90, QualitySettings.shadowDistance);

        gameManager.SendMessage("ClearSavedSettings");
        SetSettings(150, 1000, 80, true, 0, 4);
        // With nothing saved, loading is expected to leave every value as it was set, not reset it
        // to zero or defaults.
        gameManager.SendMessage("LoadSavedSettings");
        AssertSettings(150, 1000, 80, true, 0);
    }

    private void SetSettings(float shadowDistance, float renderDistance, float detailDistance, bool softVegetation, int textureLimit, int pixelLights) {
        QualitySettings.shadowDistance = shadowDistance;
        camera.farClipPlane = renderDistance;
        terrain.detailObjectDistance = detailDistance;
        QualitySettings.softVegetation = softVegetation;
        QualitySettings.masterTextureLimit = textureLimit;
        QualitySettings.pixelLightCount = pixelLights;
    }

    [Fact]
    public void PauseMenuResumesTheGameAndLoadsLevels() {
        GameObject bgPause = new GameObject("BgPause"), cf = new GameObject("CF");
        cf.SetActive(false);
        pauseMenu menu = gameManager.AddComponent<pauseMenu>();
        menu.bgPause = bgPause;
        menu.CF = cf;
        Time.timeScale = 0;
        gameManager.SendMessage("hideBgPause");
        Assert.Equal(1, Time.timeScale);
        Assert.False(bgPause.activeSelf);
        Assert.True(cf.activeSelf);
        Time.timeScale = 0;
        // keluar takes a level index; the stub's LoadLevel only records it in loadedLevel.
        gameManager.SendMessage("keluar", 2);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(2, Application.loadedLevel);
    }

    // The rules of each optimize pass, at desiredFps 40.

    [Fact]
    public void TextureLimitStaysWithinZeroAndMinTextureCompression() {
        Awake(gameManager);
        // Five passes at a quarter of the desired rate are expected to stop the limit at
        // minTextureCompression rather than keep raising it, and five at 100 fps bring it no lower
        // than 0.
        Passes(10, 5);
        Assert.Equal(manager.minTextureCompression, QualitySettings.masterTextureLimit);
        Passes(100, 5);
        Assert.Equal(0, QualitySettings.masterTextureLimit);
    }

    [Fact]
    public void SoftVegetationHoldsBetweenItsMargins() {
        Awake(gameManager);
        // 31 is 9 below and 54 is 14 above the desired 40. Either starting value is expected to
        // survive a pass at both rates, so flipping soft vegetation needs a wider gap than these.
        foreach (float fps in new[] { 31f, 54f }) {
            foreach (bool softVegetation in new[] { true, false }) {
                QualitySettings.softVegetation = softVegetation;
                Passes(fps, 1);
                Assert.Equal(softVegetation, QualitySettings.softVegetation);
            }
        }
    }

    [Fact]
    public void PixelLightsFallOnlyAtMinShadowDistance() {
        manager.affectPixelLightCount = true;
        Awake(gameManager);
        QualitySettings.shadowDistance = 50;
        Passes(10, 1); // shadow distance 45
        Assert.Equal(4, QualitySettings.pixelLightCount);
        Passes(10, 1); // shadow distance 40, the minimum
        // Pixel lights drop from 4 to 3 only on the pass that lands shadow distance on 40, so this
        // holds only when the default minShadowDistance is 40.
        Assert.Equal(3, QualitySettings.pixelLightCount);
    }

    [Fact]
    public void ShadowAndRenderDistanceStopAtTheirMaximum() {
        Awake(gameManager);
        QualitySettings.shadowDistance = manager.maxShadowDistance;
        camera.farClipPlane = manager.maxRenderDistance;
        // Three raising passes at 100 fps against 40 must leave both values at their maximum, not
        // above it.
        Passes(100, 3);
        Assert.Equal(manager.maxShadowDistance, QualitySettings.shadowDistance);
        Assert.Equal(manager.maxRenderDistance, camera.farClipPlane);
    }
}
