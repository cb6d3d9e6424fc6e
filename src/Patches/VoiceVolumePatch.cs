/*
 * After each PlayerVoiceChat.Update, scales the voice volume of other players while the local
 * player is spectating, using the dead and alive factors derived from Plugin.LiveBalance; a
 * disabled avatar counts as dead.
 */
using HarmonyLib;
using System;

namespace SpectateVoiceVolume.Patches;

[HarmonyPatch(typeof(PlayerVoiceChat), "Update")]
internal static class VoiceVolumePatch
{
    private static bool _faultLogged;

    private static void Postfix(PlayerVoiceChat __instance)
    {
        try
        {
            if (!Plugin.Enabled.Value) return;
            if (__instance == PlayerVoiceChat.instance) return;
            if (!SpectateState.IsLocalSpectating()) return;

            var avatar = __instance.playerAvatar;
            if (avatar == null) return;

            // Example: balance 0.25 gives dead 1 and alive 0.5, so living players' voices are
            // halved and dead players' voices are left alone.
            var (dead, alive) = SpectatorBalance.Factors(Plugin.LiveBalance);
            float factor = avatar.isDisabled ? dead : alive;
            if (factor >= 1f) return;

            if (__instance.lowPassLogic != null)
                __instance.lowPassLogic.Volume *= factor;
            if (__instance.lowPassLogicTTS != null)
                __instance.lowPassLogicTTS.Volume *= factor;
        }
        catch (Exception ex)
        {
            if (!_faultLogged)
            {
                _faultLogged = true;
                Plugin.Instance?.Log.LogError($"[VoiceVolumePatch] {ex}");
            }
        }
    }
}
