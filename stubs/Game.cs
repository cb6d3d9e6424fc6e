// Stand-in for the game, which can't be had here: the players, voices and pause page that the
// plug-in reads, with only the members it calls. Voices set their volumes each frame; the pause
// page holds a placeholder mic-volume slider prefab (blank art) with the children the plug-in
// looks up by name, and lays out a mic-gain row for each other player.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatar : MonoBehaviour
{
    public bool isDisabled;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    private void Awake() => instance = this;
}

public class AudioLowPassLogic : MonoBehaviour
{
    public float Volume;
}

public class PlayerVoiceChat : MonoBehaviour
{
    /// <summary>The local player's own voice; the host sets it.</summary>
    public static PlayerVoiceChat instance;
    public PlayerAvatar playerAvatar;
    public AudioLowPassLogic lowPassLogic;
    public AudioLowPassLogic lowPassLogicTTS;

    /// <summary>The voice at its full volume, 1, each frame.</summary>
    private void Update()
    {
        if (lowPassLogic != null) lowPassLogic.Volume = 1f;
        if (lowPassLogicTTS != null) lowPassLogicTTS.Volume = 1f;
    }
}

public static class SemiFunc
{
    /// <summary>Whether the local player hosts the lobby; the host sets it.</summary>
    public static bool masterClient;
    public static bool IsMasterClient() => masterClient;
}

public class MenuSlider : MonoBehaviour
{
    public RectTransform barSizeRectTransform;
    public TextMeshProUGUI elementNameText;
    public float settingsValue;
    /// <summary>Whether the mouse is over the slider; the host sets it.</summary>
    public bool hovering;

    public void SetBar(float value) => settingsValue = value;

    /// <summary>The bar art is a blank placeholder, so there is no bar scale to snap.</summary>
    public void SetBarScaleInstant() { }
}

public class MenuSliderPlayerMicGain : MonoBehaviour { }

public class MenuPageEsc : MonoBehaviour
{
    public const float RowX = 380f;
    public GameObject playerMicrophoneVolumeSliderPrefab;
    private readonly Dictionary<PlayerAvatar, MenuSliderPlayerMicGain> playerMicGainSliders =
        new Dictionary<PlayerAvatar, MenuSliderPlayerMicGain>();

    /// <summary>One prefab asset, shared by every page, as in the game.</summary>
    private static GameObject micSliderPrefab;

    private void Awake() => playerMicrophoneVolumeSliderPrefab = micSliderPrefab ??= MicSliderPrefab();

    /// <summary>A mic-gain row for each other player, the first at y 0, the next ones below.</summary>
    private void Start()
    {
        var local = PlayerController.instance?.playerAvatarScript;
        float y = 0f;
        foreach (PlayerAvatar avatar in FindObjectsOfType<PlayerAvatar>().Where(a => a != local))
        {
            GameObject row = Instantiate(playerMicrophoneVolumeSliderPrefab, transform);
            row.transform.localPosition = new Vector3(RowX, y, 0f);
            y -= 25f;
            playerMicGainSliders[avatar] = row.GetComponent<MenuSliderPlayerMicGain>();
        }
    }

    /// <summary>SliderBG spans x -100 to 140 of the row; the bar inside it -90 to 110.</summary>
    private static GameObject MicSliderPrefab()
    {
        var root = new GameObject("Player Mic Volume Slider", typeof(RectTransform));
        ((RectTransform)root.transform).sizeDelta = new Vector2(300f, 25f);
        RectTransform Child(string name, float x, float width, params Type[] parts)
        {
            var rt = new GameObject(name, parts.Prepend(typeof(RectTransform)).ToArray()).GetComponent<RectTransform>();
            rt.SetParent(root.transform, false);
            rt.sizeDelta = new Vector2(width, 20f);
            rt.anchoredPosition = new Vector2(x, 0f);
            return rt;
        }
        Child("SliderBG", 20f, 240f, typeof(RawImage));
        foreach (string name in new[] { "Bar", "Bar Text", "MaskedText", "Menu Button - <", "Menu Button - >", "Bar Pointer", "Menu Kick Button", "Steam Button" })
            Child(name, 0f, 20f, typeof(RawImage));
        var slider = root.AddComponent<MenuSlider>();
        slider.barSizeRectTransform = Child("Bar Size", 10f, 200f, typeof(RawImage));
        slider.elementNameText = Child("Element Name", -120f, 60f, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        slider.elementNameText.text = "MICROPHONE";
        root.AddComponent<MenuSliderPlayerMicGain>();
        return root;
    }
}
