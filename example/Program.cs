// The start. Plays BepInEx's part (loads the plug-in, its config in BepInEx/config under the
// current folder) and the game's part: a local player with a living and a dead teammate speaking,
// the pause menu opened, the local player dying, the balance slider moved to the value given on
// the command line, frames run and the menu closed. Prints what each job produced.
using System.Globalization;
using BepInEx;
using SpectateVoiceVolume;
using TMPro;
using UnityEngine;

string cfg = Host.Load(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
Transform world = new GameObject("World").transform;
var (local, living, dead) = Host.Players(world);
Host.Frames(3);
Host.PrintVoices("Alive", local, living, dead);

MenuPageEsc page = Host.OpenMenu(world);
Host.Frames(2);
Host.PrintSlider("Pause menu open while alive", page);

local.playerAvatar.isDisabled = true;
Host.Frames(2);
Host.PrintSlider("Local player dead", page);
Host.PrintVoices($"Spectating at the saved balance {Plugin.LiveBalance}", local, living, dead);

MenuSlider slider = Host.BalanceSlider(page);
if (args.Length > 0)
{
    slider.SetBar(float.Parse(args[0], CultureInfo.InvariantCulture));
    slider.hovering = true;
}
Host.Frames(30);
Host.PrintSlider($"Slider at {slider.settingsValue}{(slider.hovering ? ", handle hovered" : "")}", page);
Host.PrintVoices($"Spectating at LiveBalance {Plugin.LiveBalance}", local, living, dead);

page.gameObject.SetActive(false);
Console.WriteLine($"Menu closed; {cfg}: {File.ReadLines(cfg).First(l => l.StartsWith("Balance"))}");

/// <summary>The host's part, shared with the tests.</summary>
public static class Host
{
    /// <summary>As BepInEx does: the config folder, then Plugin added to a manager GameObject. Returns the .cfg path.</summary>
    public static string Load(string configFolder)
    {
        Paths.ConfigPath = configFolder;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        return Path.Combine(configFolder, MyPluginInfo.PLUGIN_GUID + ".cfg");
    }

    public static PlayerVoiceChat Player(string name, Transform world)
    {
        var go = new GameObject(name);
        go.transform.SetParent(world, false);
        var voice = go.AddComponent<PlayerVoiceChat>();
        voice.playerAvatar = go.AddComponent<PlayerAvatar>();
        voice.lowPassLogic = go.AddComponent<AudioLowPassLogic>();
        voice.lowPassLogicTTS = go.AddComponent<AudioLowPassLogic>();
        return voice;
    }

    /// <summary>The local player (controller, avatar, own voice), a living and a dead teammate.</summary>
    public static (PlayerVoiceChat local, PlayerVoiceChat living, PlayerVoiceChat dead) Players(Transform world)
    {
        var local = Player("Local Player", world);
        PlayerVoiceChat.instance = local;
        local.gameObject.AddComponent<PlayerController>().playerAvatarScript = local.playerAvatar;
        var dead = Player("Dead Teammate", world);
        dead.playerAvatar.isDisabled = true;
        return (local, Player("Living Teammate", world), dead);
    }

    public static MenuPageEsc OpenMenu(Transform world)
    {
        var go = new GameObject("Menu Page Esc", typeof(RectTransform));
        go.transform.SetParent(world, false);
        return go.AddComponent<MenuPageEsc>();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Time.RunFrame(1f / 60f);
    }

    public static MenuSlider BalanceSlider(MenuPageEsc page) =>
        page.transform.Find("SpectatorVoiceBalanceSlider").GetComponent<MenuSlider>();

    public static void PrintVoices(string when, params PlayerVoiceChat[] voices) =>
        Console.WriteLine($"{when}: " + string.Join(", ", voices.Select(v =>
            $"{v.gameObject.name} {v.lowPassLogic.Volume} / TTS {v.lowPassLogicTTS.Volume}")));

    public static void PrintSlider(string when, MenuPageEsc page)
    {
        MenuSlider slider = BalanceSlider(page);
        var group = slider.GetComponent<CanvasGroup>();
        RectTransform bar = slider.barSizeRectTransform;
        var handle = (RectTransform)bar.Find("BalHandle");
        Console.WriteLine($"{when}: slider shown {group.alpha == 1f}, clickable {group.blocksRaycasts && slider.enabled}; " +
            $"\"{slider.elementNameText.text}\" \"{bar.Find("AliveWord").GetComponent<TextMeshProUGUI>().text}\" " +
            $"\"{bar.Find("Caption").GetComponent<TextMeshProUGUI>().text}\"; handle x {handle.anchoredPosition.x} " +
            $"scale {handle.localScale.x}; bar width {bar.rect.width}");
    }
}
