/*
 * The local player counts as spectating when its avatar is missing or disabled; without a
 * PlayerController the answer is false.
 */
using UnityEngine;

namespace SpectateVoiceVolume;

internal static class SpectateState
{
    internal static bool IsLocalSpectating()
    {
        var pc = PlayerController.instance;
        if (pc == null) return false;
        var avatar = pc.playerAvatarScript;
        return avatar == null || avatar.isDisabled;
    }
}
