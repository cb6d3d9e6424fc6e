/*
 * Entry point that binds the three config entries, seeds the shared LiveBalance from the saved
 * Balance, then applies the Harmony patches in the assembly. The voice patch reads LiveBalance
 * every frame and the slider writes it whenever it moves. The saved Balance is rewritten only when
 * the slider binding is disabled.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SpectateVoiceVolume.UI;
using UnityEngine;

namespace SpectateVoiceVolume;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public sealed class Plugin : BaseUnityPlugin
{
    public static Plugin Instance { get; private set; } = null!;
    /// <summary>
    /// Exposes the protected BepInEx Logger so the static patch classes can log.
    /// </summary>
    public ManualLogSource Log => Logger;

    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<float> Balance = null!;
    public static ConfigEntry<bool> ShowSliderAlways = null!;

    public static float LiveBalance;

    private Harmony? _harmony;

    private void Awake()
    {
        // Set first so the patches applied below can reach the logger and the config.
        Instance = this;
        Enabled = Config.Bind(
            "General", "Enabled", true,
            "Turn the mod off (voice stays vanilla).");
        Balance = Config.Bind(
            "Spectator Voice", "Balance", 0.5f,
            new ConfigDescription(
                "Voice balance while you're spectating. " +
                "0 = only dead chat, 1 = only alive players, 0.5 = both normal. " +
                "Set it with the in-game slider.",
                new AcceptableValueRange<float>(0f, 1f)));
        ShowSliderAlways = Config.Bind(
            "UI", "ShowSliderAlways", false,
            "Show the slider in the pause menu even while alive (for setting it up). " +
            "Off = only while spectating.");

        LiveBalance = Balance.Value;

        _harmony = new Harmony(MyPluginInfo.PLUGIN_GUID);
        _harmony.PatchAll(typeof(Plugin).Assembly);
        Logger.LogMessage($"{MyPluginInfo.PLUGIN_NAME} {MyPluginInfo.PLUGIN_VERSION} loaded");
    }
}
