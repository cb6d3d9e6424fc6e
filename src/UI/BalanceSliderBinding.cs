/*
 * Drives the injected balance slider each frame. It keeps the slider pinned to the row slot,
 * pushes slider moves into Plugin.LiveBalance, and redraws the percentage words and the handle.
 * The slider is shown and enabled only while spectating or when ShowSliderAlways is set. When the
 * component is disabled, it saves the live value to the config file.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SpectateVoiceVolume.UI;

/// <summary>Pins the cloned slider to the mic-gain row, keeps the view readable, autosaves.</summary>
internal sealed class BalanceSliderBinding : MonoBehaviour
{
    private const float ValueEpsilon = 0.0005f;
    /// <summary>
    /// A sentinel outside the 0 to 1 range, so the first refresh check always passes.
    /// </summary>
    private const float NoValue = -2f;

    internal MenuPageEsc page = null!;
    internal MenuSlider slider = null!;
    internal TextMeshProUGUI? deadWord;
    internal TextMeshProUGUI? aliveWord;
    internal RectTransform? handle;
    internal RectTransform? barSize;
    internal RawImage? handleFill;

    private CanvasGroup _cg = null!;
    private float _last = NoValue;
    private float _lastWidth = NoValue;
    private bool _inited;
    private bool _fault;

    private void Awake()
    {
        _cg = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
        _cg.alpha = 0;
        _cg.interactable = false;
        _cg.blocksRaycasts = false;
    }

    private void LateUpdate()
    {
        if (slider == null) return;

        try
        {
            // Waits for the first LateUpdate because Unity runs Awake inside AddComponent, before
            // the injector assigns slider. It loads the saved Balance into the bar once.
            if (!_inited)
            {
                slider.SetBar(Plugin.Balance.Value);
                slider.SetBarScaleInstant();
                _inited = true;
            }

            Vector3 want = SliderUi.RowSlot(page);
            if (transform.localPosition != want)
                transform.localPosition = want;

            float v = slider.settingsValue;
            float width = barSize != null ? barSize.rect.width : 0f;
            // Refreshes only on a real value move or a bar width change, since the handle position
            // depends on both.
            if (Mathf.Abs(v - _last) > ValueEpsilon || width != _lastWidth)
            {
                _last = v;
                _lastWidth = width;
                Plugin.LiveBalance = Mathf.Clamp01(v);
                var (dead, alive) = SpectatorBalance.Factors(v);
                if (deadWord != null)
                {
                    deadWord.text = $"DEAD {Mathf.RoundToInt(dead * 100f)}%";
                    // Word alpha runs from MutedDim at factor 0 to 1 at factor 1; dead 0.5 gives
                    // 0.35 + 0.65 * 0.5 = 0.675.
                    deadWord.color = SliderUi.Alpha(SliderUi.Cool, SliderUi.MutedDim + (1f - SliderUi.MutedDim) * dead);
                }
                if (aliveWord != null)
                {
                    aliveWord.text = $"ALIVE {Mathf.RoundToInt(alive * 100f)}%";
                    aliveWord.color = SliderUi.Alpha(SliderUi.Warm, SliderUi.MutedDim + (1f - SliderUi.MutedDim) * alive);
                }
                if (handle != null)
                {
                    var pos = handle.anchoredPosition;
                    // The handle is anchored at the bar's left end, so x runs from 0 to the bar
                    // width; width 200 at v 0.25 puts it at 50.
                    pos.x = v * width;
                    handle.anchoredPosition = pos;
                }
            }

            bool show = Plugin.ShowSliderAlways.Value || SpectateState.IsLocalSpectating();
            if (show) HoverEffect();
            if (slider.enabled != show) slider.enabled = show;
            float fade = show ? 1f : 0f;
            if (_cg.alpha != fade)
            {
                _cg.alpha = fade;
                _cg.interactable = show;
                _cg.blocksRaycasts = show;
            }
        }
        catch (Exception ex)
        {
            // Logs only the first exception so that a failure repeating every frame does not flood
            // the log.
            if (!_fault)
            {
                _fault = true;
                Plugin.Instance?.Log.LogError($"[BalanceSliderBinding] {ex}");
            }
        }
    }

    private void HoverEffect()
    {
        if (handle == null) return;
        bool hit = slider.hovering;
        // A frame-rate scaled lerp factor: at 60 fps t is 0.2, so each frame closes a fifth of the
        // gap.
        float t = Time.deltaTime * SliderUi.HoverLerpSpeed;

        float want = hit ? SliderUi.HandleHoverScale : 1f;
        float cur = Mathf.Lerp(handle.localScale.x, want, t);
        if (Mathf.Abs(cur - want) < 0.005f) cur = want;
        if (handle.localScale.x != cur) handle.localScale = new Vector3(cur, cur, 1f);

        if (handleFill != null)
        {
            Color target = hit ? SliderUi.HandleHoverCol : SliderUi.HandleCol;
            Color now = Color.Lerp(handleFill.color, target, t);
            if (Mathf.Abs(now.r - target.r) + Mathf.Abs(now.g - target.g) + Mathf.Abs(now.b - target.b) < 0.01f)
                now = target;
            if (handleFill.color != now) handleFill.color = now;
        }
    }

    private void OnDisable()
    {
        // Persists only when the live value differs from the saved one, so a disable with no
        // change writes nothing.
        if (Plugin.Balance == null || Plugin.Balance.Value == Plugin.LiveBalance)
            return;
        try
        {
            Plugin.Balance.Value = Mathf.Clamp01(Plugin.LiveBalance);
            Plugin.Instance?.Config.Save();
        }
        catch (Exception ex)
        {
            Plugin.Instance?.Log.LogWarning($"[BalanceSliderBinding] save failed: {ex.Message}");
        }
    }
}
