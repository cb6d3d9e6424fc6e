/*
 * Tests the spectator voice balance plug-in against the stub game: first the mapping from balance
 * to the dead and alive volume factors, then the loaded plug-in's config, voice scaling,
 * pause-menu slider and saving. The plug-in is loaded once by the LoadedPlugin fixture, which
 * every JobTests test shares through the "plugin" collection, so those tests run one after another
 * against the same static settings and Harmony patches. Each JobTests instance resets those
 * settings in its constructor and builds its players and pages under its own World object, which
 * Dispose destroys. Frames are driven by Host.Frames, which runs the stub's Start, Update and
 * LateUpdate.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace SpectateVoiceVolume.Tests;

public sealed class SpectatorBalanceTests
{
    [Fact]
    public void Each_half_of_the_slider_fades_one_side_and_input_is_clamped()
    {
        // The pairs are (dead, alive): 0.25 leaves dead at 1 and halves alive, 0.7 leaves alive at
        // 1 and takes dead to 0.6, the middle 0.5 keeps both at 1, and -1 and 3 give the same as
        // the ends 0 and 1.
        Assert.Equal((1f, 0.5f), SpectatorBalance.Factors(0.25f));
        var (dead, alive) = SpectatorBalance.Factors(0.7f);
        Assert.Equal(0.6f, dead, 5);
        Assert.Equal(1f, alive);
        Assert.Equal((1f, 1f), SpectatorBalance.Factors(0.5f));
        Assert.Equal((1f, 0f), SpectatorBalance.Factors(-1f));
        Assert.Equal((0f, 1f), SpectatorBalance.Factors(3f));
    }
}

/// <summary>
/// Harmony patches are global and Plugin's fields static, so the plug-in is loaded once, as the
/// start does, from a temporary config folder whose .cfg holds only Balance = 0.2.
/// </summary>
public sealed class LoadedPlugin
{
    public readonly string Cfg;
    public readonly float SeededBalance;
    public readonly string Written;

    /// <summary>
    /// Cfg, SeededBalance and Written are captured right after loading, before any JobTests
    /// constructor overwrites the balance or a test saves the file.
    /// </summary>
    public LoadedPlugin()
    {
        // A new folder for each run, so no .cfg left from an earlier run is read.
        string folder = Path.Combine(Path.GetTempPath(), "svv-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Only Balance is present, so loading must add the missing Enabled and ShowSliderAlways
        // entries to the file.
        File.WriteAllText(Path.Combine(folder, MyPluginInfo.PLUGIN_GUID + ".cfg"), "[Spectator Voice]\nBalance = 0.2\n");
        Cfg = Host.Load(folder);
        SeededBalance = Plugin.LiveBalance;
        Written = File.ReadAllText(Cfg);
    }
}

/// <summary>
/// Puts every JobTests test in one collection that shares a single LoadedPlugin, so the plug-in
/// loads once and xUnit does not run these tests in parallel.
/// </summary>
[CollectionDefinition("plugin")]
public sealed class PluginCollection : ICollectionFixture<LoadedPlugin> { }

[Collection("plugin")]
public sealed class JobTests : IDisposable
{
    private readonly LoadedPlugin _loaded;
    private readonly Transform _world = new GameObject("World").transform;

    /// <summary>
    /// Assigning Balance.Value does not save in the stub config, so this reset leaves the .cfg as
    /// the previous test wrote it.
    /// </summary>
    public JobTests(LoadedPlugin loaded)
    {
        _loaded = loaded;
        Plugin.Enabled.Value = true;
        Plugin.ShowSliderAlways.Value = false;
        Plugin.Balance.Value = Plugin.LiveBalance = 0.5f;
        SemiFunc.masterClient = false;
    }

    /// <summary>
    /// Destroy takes effect at once in the stub, so the next test's frames, FindObjectsOfType and
    /// mic rows no longer see this test's players and pages.
    /// </summary>
    public void Dispose() => UnityEngine.Object.Destroy(_world.gameObject);

    /// <summary>
    /// Checks both the voice and the TTS filter, since the stub's Update resets each to 1 every
    /// frame.
    /// </summary>
    private static void AssertVolumes(float want, params PlayerVoiceChat[] voices)
    {
        foreach (var v in voices)
        {
            Assert.Equal(want, v.lowPassLogic.Volume);
            Assert.Equal(want, v.lowPassLogicTTS.Volume);
        }
    }

    [Fact]
    public void Load_reads_the_saved_balance_writes_all_settings_and_patches_the_game()
    {
        // Balance comes from the seeded file, while Enabled and ShowSliderAlways appear with their
        // defaults because the file lacked them; Assert.Single requires exactly one postfix, owned
        // by the plug-in's GUID, on each of the two patched methods.
        Assert.Equal(0.2f, _loaded.SeededBalance);
        foreach (string line in new[] { "Enabled = true", "Balance = 0.2", "ShowSliderAlways = false" })
            Assert.Contains(line, _loaded.Written);
        foreach (var method in new[] { AccessTools.Method(typeof(PlayerVoiceChat), "Update"), AccessTools.Method(typeof(MenuPageEsc), "Start") })
            Assert.Equal(MyPluginInfo.PLUGIN_GUID, Assert.Single(Harmony.GetPatchInfo(method).Postfixes).owner);
    }

    [Fact]
    public void Voices_are_scaled_only_while_spectating_and_enabled_without_compounding()
    {
        var (local, living, dead) = Host.Players(_world);
        // At 0.25 the dead side stays at 1 and living voices are halved, but while the local
        // player is alive no voice changes.
        Plugin.LiveBalance = 0.25f;
        Host.Frames(2);
        AssertVolumes(1f, local, living, dead);

        local.playerAvatar.isDisabled = true;
        // Three frames still give 0.5 rather than 0.125, because Update resets the volume to 1
        // before the postfix scales it each frame; only the living teammate is scaled, not the
        // local player or the dead one.
        Host.Frames(3);
        AssertVolumes(1f, local, dead);
        AssertVolumes(0.5f, living);

        // With the plug-in off, the next frame's reset to 1 is no longer scaled.
        Plugin.Enabled.Value = false;
        Host.Frames(1);
        AssertVolumes(1f, living);
    }

    [Fact]
    public void Pause_menu_gets_one_stripped_slider_as_wide_as_the_row_one_row_above_the_top_mic_row()
    {
        Host.Players(_world);
        MenuPageEsc page = Host.OpenMenu(_world);
        Host.Frames(1);
        // Start runs a second time here, so Assert.Single below shows that a repeated Start adds
        // no second slider.
        page.gameObject.SendMessage("Start");

        GameObject go = Assert.Single(page.GetComponentsInChildren<CanvasGroup>(true)).gameObject;
        Assert.Equal("SpectatorVoiceBalanceSlider", go.name);
        Assert.Null(go.GetComponent<MenuSliderPlayerMicGain>());
        Assert.Null(go.transform.Find("Menu Kick Button"));
        Assert.Null(go.transform.Find("Steam Button"));
        Assert.False(go.transform.Find("Bar").gameObject.activeSelf);
        // Mic rows start at y 0 and step 25 down, so y 25 is one row above the top row, at the
        // rows' x.
        Assert.Equal(new Vector3(MenuPageEsc.RowX, 25f, 0f), go.transform.localPosition);

        RectTransform bar = go.GetComponent<MenuSlider>().barSizeRectTransform;
        var barCorners = new Vector3[4];
        var boxCorners = new Vector3[4];
        bar.GetWorldCorners(barCorners);
        ((RectTransform)go.transform.Find("SliderBG")).GetWorldCorners(boxCorners);
        // The bar's left and right world edges equal SliderBG's, so the bar is widened from the
        // prefab's 200 to the box's 240.
        Assert.Equal(boxCorners[0].x, barCorners[0].x, 3);
        Assert.Equal(boxCorners[2].x, barCorners[2].x, 3);
        foreach (string piece in new[] { "BalGrooveEdge", "BalGroove", "BalTintL", "BalTintR", "BalTick", "BalHandle", "AliveWord" })
            Assert.NotNull(bar.Find(piece));
        Assert.Equal("VOICE BALANCE", bar.Find("Caption").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void Without_mic_rows_the_slider_takes_the_default_row_of_its_role()
    {
        // Without players there are no mic rows, and the expected row depends only on whether the
        // local player hosts; pages from both rounds stay under _world until Dispose.
        foreach (var (master, x) in new[] { (false, 375f), (true, 400f) })
        {
            SemiFunc.masterClient = master;
            MenuPageEsc page = Host.OpenMenu(_world);
            Host.Frames(2);
            Assert.Equal(new Vector3(x, 21f, 0f), Host.BalanceSlider(page).transform.localPosition);
        }
    }

    [Fact]
    public void Slider_drives_labels_handle_and_balance_and_shows_only_while_spectating_or_always()
    {
        var (local, _, _) = Host.Players(_world);
        MenuPageEsc page = Host.OpenMenu(_world);
        Host.Frames(2);
        MenuSlider slider = Host.BalanceSlider(page);
        var group = slider.GetComponent<CanvasGroup>();
        // The slider starts at the 0.5 set by the constructor and is hidden and disabled while the
        // local player is alive.
        Assert.Equal(0.5f, slider.settingsValue);
        Assert.Equal(0f, group.alpha);
        Assert.False(slider.enabled);

        local.playerAvatar.isDisabled = true;
        slider.SetBar(0.7f);
        slider.hovering = true;
        // 0.7 should give DEAD 60% and ALIVE 100%, as Factors(0.7) does, the handle at 0.7 of the
        // bar width and, hovered, a scale of 1.18 after these 30 frames.
        Host.Frames(30);
        Assert.Equal(1f, group.alpha);
        Assert.True(slider.enabled && group.blocksRaycasts);
        RectTransform bar = slider.barSizeRectTransform;
        var handle = (RectTransform)bar.Find("BalHandle");
        Assert.Equal("DEAD 60%", slider.elementNameText.text);
        Assert.Equal("ALIVE 100%", bar.Find("AliveWord").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(0.7f * bar.rect.width, handle.anchoredPosition.x, 3);
        Assert.Equal(1.18f, handle.localScale.x);
        // Moving the slider sets LiveBalance during the frames, while Balance.Value is only saved
        // on closing, as the next test checks.
        Assert.Equal(0.7f, Plugin.LiveBalance);

        local.playerAvatar.isDisabled = false;
        // ShowSliderAlways shows the slider even while the local player is alive.
        Plugin.ShowSliderAlways.Value = true;
        Host.Frames(1);
        Assert.Equal(1f, group.alpha);
    }

    [Fact]
    public void Closing_the_menu_saves_a_changed_balance_and_leaves_the_file_alone_otherwise()
    {
        var (local, _, _) = Host.Players(_world);
        local.playerAvatar.isDisabled = true;
        MenuPageEsc page = Host.OpenMenu(_world);
        Host.Frames(2);
        Host.BalanceSlider(page).SetBar(0.25f);
        Host.Frames(1);
        // Deactivating the page sends OnDisable in the stub, which is where the changed balance
        // gets written.
        page.gameObject.SetActive(false);
        Assert.Contains("Balance = 0.25", File.ReadAllText(_loaded.Cfg));
        Assert.Equal(0.25f, Plugin.Balance.Value);

        // An old write time on the file; reopening and closing without moving the slider must keep
        // it, so any rewrite would show as a newer time.
        var old = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(_loaded.Cfg, old);
        page = Host.OpenMenu(_world);
        Host.Frames(2);
        page.gameObject.SetActive(false);
        Assert.Equal(old, File.GetLastWriteTimeUtc(_loaded.Cfg));
    }
}
