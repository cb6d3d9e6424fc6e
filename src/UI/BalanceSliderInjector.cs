/*
 * After the pause menu page starts, clones its mic-volume slider prefab into a balance slider. It
 * strips the mic-gain logic and buttons, hides the stock visuals, and widens the bar to the row
 * background. It then builds a groove, tints, a centre tick, a handle and three labels on the bar.
 * A BalanceSliderBinding holding the page, slider and built parts then takes over positioning and
 * updates.
 */
using HarmonyLib;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SpectateVoiceVolume.UI;

[HarmonyPatch(typeof(MenuPageEsc), "Start")]
internal static class BalanceSliderInjector
{
    private static void Postfix(MenuPageEsc __instance)
    {
        try
        {
            if (__instance.playerMicrophoneVolumeSliderPrefab == null) return;
            // Searches inactive children too, so a page that already holds a hidden balance slider
            // does not get a second one.
            if (__instance.GetComponentInChildren<BalanceSliderBinding>(true) != null) return;

            GameObject go = CloneStrippedSlider(__instance);
            MenuSlider? slider = go.GetComponent<MenuSlider>();
            // Without a MenuSlider there is nothing to bind, so the clone is thrown away.
            if (slider == null) { UnityEngine.Object.Destroy(go); return; }

            RectTransform? bar = slider.barSizeRectTransform;
            HideNativeVisuals(go.transform, bar);

            TextMeshProUGUI? dead = null;
            TextMeshProUGUI? alive = null;
            RectTransform? handle = null;
            RawImage? handleFill = null;

            // With no bar, the slider is bound without track, labels or handle, and the binding
            // skips those null parts.
            if (bar != null)
            {
                StretchBarToRowWidth(bar, go.transform);
                BuildTrack(bar);
                BuildLabels(slider, bar, out dead, out alive);
                // Created after the track so it draws above it. The fill is inset by
                // EdgeThickness, leaving a 2-unit rim of the edge colour.
                handle = SliderUi.MakeRaw("BalHandle", bar, SliderUi.HandleEdgeCol, SliderUi.HandleRect()).rectTransform;
                handleFill = SliderUi.MakeRaw("BalHandleFill", handle, SliderUi.HandleCol, SliderUi.InsetFill(SliderUi.EdgeThickness));
            }

            go.transform.localPosition = SliderUi.RowSlot(__instance);

            var binding = go.AddComponent<BalanceSliderBinding>();
            binding.page = __instance;
            binding.slider = slider;
            binding.deadWord = dead;
            binding.aliveWord = alive;
            binding.handle = handle;
            binding.handleFill = handleFill;
            binding.barSize = bar;
        }
        catch (Exception ex)
        {
            Plugin.Instance?.Log.LogError($"[BalanceSliderInjector] {ex}");
        }
    }

    /// <summary>The mic slider, minus its mic gain part and its kick and Steam buttons.</summary>
    private static GameObject CloneStrippedSlider(MenuPageEsc page)
    {
        GameObject go = UnityEngine.Object.Instantiate(page.playerMicrophoneVolumeSliderPrefab, page.transform);
        go.name = "SpectatorVoiceBalanceSlider";

        var micGain = go.GetComponent<MenuSliderPlayerMicGain>();
        if (micGain != null)
        {
            // Disabled first because Destroy is deferred to the end of the frame, so the component
            // would otherwise keep running until then.
            micGain.enabled = false;
            UnityEngine.Object.Destroy(micGain);
        }

        SliderUi.DestroyChild(go.transform, "Menu Kick Button");
        SliderUi.DestroyChild(go.transform, "Steam Button");
        return go;
    }

    private static void HideNativeVisuals(Transform root, RectTransform? barSize)
    {
        SliderUi.HideObject(root, "SliderBG");
        SliderUi.HideObject(root, "Bar");
        SliderUi.HideObject(root, "Bar Text");
        SliderUi.HideObject(root, "MaskedText");
        SliderUi.HideObject(root, "Menu Button - <");
        SliderUi.HideObject(root, "Menu Button - >");
        SliderUi.HideGraphic(root, "Bar Pointer");
        // Only the bar's Graphic is switched off, not its object, because the new track, labels
        // and handle are its children and must stay active.
        SliderUi.HideGraphic(barSize);
    }

    private static void StretchBarToRowWidth(RectTransform barSize, Transform root)
    {
        // Skipped when the clone has no SliderBG child.
        if (!TryGetRowBoxSpan(root, out float boxL, out float boxR))
            return;
        float barL = root.InverseTransformPoint(barSize.TransformPoint(new Vector3(barSize.rect.xMin, 0f, 0f))).x;
        float barR = root.InverseTransformPoint(barSize.TransformPoint(new Vector3(barSize.rect.xMax, 0f, 0f))).x;
        float extL = barL - boxL;
        float extR = boxR - barR;
        float extra = extL + extR;
        if (Mathf.Abs(extra) < 0.01f)
            return;
        barSize.sizeDelta = new Vector2(barSize.sizeDelta.x + extra, barSize.sizeDelta.y);
        // Widening with pivot p moves the left edge left by p * extra, but it must move by extL.
        // With pivot 0.5, extL 10 and extR 30, extra is 40 and the edge moves 20, so a shift of 10
        // to the right lands it on boxL.
        float shiftLocal = barSize.pivot.x * extra - extL;
        barSize.localPosition += new Vector3(shiftLocal, 0f, 0f);
    }

    /// <summary>Left and right edges of SliderBG in root space (mic row), or false if missing.</summary>
    private static bool TryGetRowBoxSpan(Transform root, out float left, out float right)
    {
        left = float.MaxValue;
        right = float.MinValue;
        if (root.Find("SliderBG") is not RectTransform bg)
            return false;
        var corners = new Vector3[4];
        // Includes inactive graphics because HideNativeVisuals has already deactivated SliderBG.
        // The span is the union of every graphic's width, SliderBG's own included, using corner 0
        // (bottom-left) and corner 2 (top-right).
        foreach (var g in bg.GetComponentsInChildren<Graphic>(true))
        {
            g.rectTransform.GetWorldCorners(corners);
            float gl = root.InverseTransformPoint(corners[0]).x;
            float gr = root.InverseTransformPoint(corners[2]).x;
            if (gl < left) left = gl;
            if (gr > right) right = gr;
        }
        // When no graphic is found, left stays above right, so the code falls back to SliderBG's
        // own rect.
        if (left > right)
        {
            left = root.InverseTransformPoint(bg.TransformPoint(new Vector3(bg.rect.xMin, 0f, 0f))).x;
            right = root.InverseTransformPoint(bg.TransformPoint(new Vector3(bg.rect.xMax, 0f, 0f))).x;
        }
        return true;
    }

    /// <summary>Groove band, the two tints and the centre tick.</summary>
    private static void BuildTrack(RectTransform barSize)
    {
        // Siblings draw in creation order, so edge, groove, tints and tick stack upward. The edge
        // is 4 units taller than the groove, which shows a 2-unit rim above and below.
        SliderUi.MakeRaw("BalGrooveEdge", barSize, SliderUi.GrooveEdgeCol, SliderUi.FullWidth(SliderUi.BarHeight + SliderUi.EdgeThickness * 2f));
        SliderUi.MakeRaw("BalGroove", barSize, SliderUi.GrooveCol, SliderUi.FullWidth(SliderUi.BarHeight));
        SliderUi.MakeRaw("BalTintL", barSize, SliderUi.Alpha(SliderUi.Cool, SliderUi.TintAlpha), SliderUi.HalfWidth(left: true, SliderUi.BarHeight));
        SliderUi.MakeRaw("BalTintR", barSize, SliderUi.Alpha(SliderUi.Warm, SliderUi.TintAlpha), SliderUi.HalfWidth(left: false, SliderUi.BarHeight));
        SliderUi.MakeRaw("BalTick", barSize, SliderUi.TickCol, SliderUi.TickRect());
    }

    private static void BuildLabels(MenuSlider slider, RectTransform barSize, out TextMeshProUGUI? dead, out TextMeshProUGUI? alive)
    {
        dead = null;
        alive = null;
        var src = slider.elementNameText;
        if (src == null) return;
        // Read before PlaceAtBarEdge overwrites the size, because dead is src itself. The word and
        // caption sizes both scale from this original.
        float baseFont = src.fontSize;

        // The slider's own name text becomes the DEAD word instead of being hidden.
        dead = src;
        alive = SliderUi.CloneLabel(src, "AliveWord");
        var caption = SliderUi.CloneLabel(src, "Caption");

        SliderUi.PlaceAtBarEdge(dead, barSize, leftEdge: true, SliderUi.WordInset, baseFont * SliderUi.WordFontScale, SliderUi.Cool);
        SliderUi.PlaceAtBarEdge(alive, barSize, leftEdge: false, -SliderUi.WordInset, baseFont * SliderUi.WordFontScale, SliderUi.Warm);
        SliderUi.PlaceLabel(caption, barSize, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
            new Vector2(0f, SliderUi.CaptionRise), TextAlignmentOptions.Center, baseFont * SliderUi.CaptionFontScale, SliderUi.CaptionCol);
        caption.text = "VOICE BALANCE";
    }
}
