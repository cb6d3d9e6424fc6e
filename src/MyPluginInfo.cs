/*
 * Plugin identity; the GUID also names the Harmony instance.
 */
namespace SpectateVoiceVolume;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "veltafen.spectatevoicevolume";
    public const string PLUGIN_NAME = "SpectateVoiceVolume";
    public const string PLUGIN_VERSION = "1.0.2";
}
