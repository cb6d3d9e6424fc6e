/*
 * Shared colours, sizes and helpers for building the balance slider from plain RawImage and
 * TextMeshPro pieces. RowSlot works out where the slider row belongs by reading the page's
 * mic-gain rows through reflection. The Rec presets hold the anchors, pivot, size and offset that
 * MakeRaw applies to each new image. The other helpers clone, place, hide or destroy menu children
 * found by name.
 */
using System;
using System.Collections;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SpectateVoiceVolume.UI;

internal static class SliderUi
{
    internal static readonly Color Cool = new(0.31f, 0.71f, 0.88f);
    internal static readonly Color Warm = new(0.96f, 0.65f, 0.14f);

    internal static readonly Color GrooveCol = new(0.10f, 0.11f, 0.15f, 0.95f);
    internal static readonly Color GrooveEdgeCol = new(0.02f, 0.03f, 0.05f, 0.9f);
    internal static readonly Color TickCol = new(0.80f, 0.84f, 0.92f, 0.45f);
    internal static readonly Color HandleCol = new(1f, 0.76f, 0.32f);
    internal static readonly Color HandleEdgeCol = new(0.48f, 0.31f, 0.04f);
    internal static readonly Color HandleHoverCol = new(1f, 0.88f, 0.55f);
    internal static readonly Color CaptionCol = new(0.58f, 0.58f, 0.66f);

    internal const float BarHeight = 12f;
    internal const float EdgeThickness = 2f;
    internal const float TintAlpha = 0.2f;
    internal const float WordInset = 12f;
    internal const float CaptionRise = 18f;
    internal const float WordFontScale = 0.55f;
    internal const float CaptionFontScale = 0.5f;
    internal const float MutedDim = 0.35f;
    internal const float HandleHoverScale = 1.18f;
    internal const float HoverLerpSpeed = 12f;

    internal const float RowX = 375f;
    internal const float MasterClientRowX = 400f;
    internal const float RowBaseY = 21f;
    internal const float RowHeight = 25f;

    /// <summary>
    /// Looked up once by name, public or not. It is null if the field does not exist, and RowSlot
    /// then falls back to fixed coordinates.
    /// </summary>
    private static readonly FieldInfo? MicGainRowsField = typeof(MenuPageEsc).GetField(
        "playerMicGainSliders", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    internal static Vector3 RowSlot(MenuPageEsc page)
    {
        float x = SemiFunc.IsMasterClient() ? MasterClientRowX : RowX;
        float y = RowBaseY;
        var rows = page != null ? MicGainRows(page) : null;
        if (rows != null)
        {
            float top = float.MinValue;
            // Finds the highest row in page space. Rows within 0.5 of the top count as the same
            // height, and the leftmost x among them wins.
            foreach (var row in rows.Values)
            {
                // Skips entries that are not mic-gain sliders or that were destroyed, which
                // Unity's overloaded null check catches.
                if (row is not MenuSliderPlayerMicGain mg || mg == null) continue;
                Vector3 p = page.transform.InverseTransformPoint(mg.transform.position);
                // The first valid row always beats float.MinValue, which replaces the fallback x
                // with that row's x.
                if (p.y > top + 0.5f) { top = p.y; x = p.x; }
                else if (p.y > top - 0.5f) x = Mathf.Min(x, p.x);
            }
            // One RowHeight above the top row: a top row at y 21 gives y 46.
            if (top > float.MinValue) y = top + RowHeight;
        }
        return new Vector3(x, y, 0f);
    }

    private static IDictionary? MicGainRows(MenuPageEsc page)
    {
        if (MicGainRowsField == null) return null;
        return MicGainRowsField.GetValue(page) as IDictionary;
    }

    internal struct Rec
    {
        public Vector2 min;
        public Vector2 max;
        public Vector2 pivot;
        public Vector2 size;
        public Vector2 pos;
    }

    /// <summary>
    /// The anchors span the parent's width, so a size x of 0 makes the image exactly as wide as the
    /// bar, h units tall and vertically centred.
    /// </summary>
    internal static Rec FullWidth(float h) => new()
    {
        min = new Vector2(0f, 0.5f),
        max = new Vector2(1f, 0.5f),
        pivot = new Vector2(0.5f, 0.5f),
        size = new Vector2(0f, h),
        pos = Vector2.zero
    };

    internal static Rec HalfWidth(bool left, float h) => new()
    {
        min = new Vector2(left ? 0f : 0.5f, 0.5f),
        max = new Vector2(left ? 0.5f : 1f, 0.5f),
        pivot = new Vector2(0.5f, 0.5f),
        size = new Vector2(0f, h),
        pos = Vector2.zero
    };

    /// <summary>
    /// A fixed 2 by 20 mark at the bar's centre, the point where balance 0.5 leaves both factors at
    /// 1.
    /// </summary>
    internal static Rec TickRect() => new()
    {
        min = new Vector2(0.5f, 0.5f),
        max = new Vector2(0.5f, 0.5f),
        pivot = new Vector2(0.5f, 0.5f),
        size = new Vector2(2f, 20f),
        pos = Vector2.zero
    };

    /// <summary>
    /// Anchored to the bar's left end, so BalanceSliderBinding moves it by setting
    /// anchoredPosition.x from 0 to the bar width.
    /// </summary>
    internal static Rec HandleRect() => new()
    {
        min = new Vector2(0f, 0.5f),
        max = new Vector2(0f, 0.5f),
        pivot = new Vector2(0.5f, 0.5f),
        size = new Vector2(14f, 26f),
        pos = Vector2.zero
    };

    /// <summary>
    /// Stretches to the parent and shrinks by inset on each side; inset 2 on a 14 by 26 handle
    /// leaves a 10 by 22 fill.
    /// </summary>
    internal static Rec InsetFill(float inset) => new()
    {
        min = Vector2.zero,
        max = Vector2.one,
        pivot = new Vector2(0.5f, 0.5f),
        size = new Vector2(-inset * 2f, -inset * 2f),
        pos = Vector2.zero
    };

    internal static Color Alpha(Color c, float a) => new(c.r, c.g, c.b, a);

    internal static RawImage MakeRaw(string name, Transform parent, Color color, Rec r)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
        var rt = go.GetComponent<RectTransform>();
        // worldPositionStays is false so that the Rec values apply in the parent's local space.
        rt.SetParent(parent, false);
        rt.anchorMin = r.min;
        rt.anchorMax = r.max;
        rt.pivot = r.pivot;
        rt.sizeDelta = r.size;
        rt.anchoredPosition = r.pos;
        var img = go.GetComponent<RawImage>();
        img.color = color;
        // Not a raycast target, so the new images never catch UI raycasts.
        img.raycastTarget = false;
        return img;
    }

    internal static TextMeshProUGUI CloneLabel(TextMeshProUGUI src, string name)
    {
        var go = UnityEngine.Object.Instantiate(src.gameObject, src.transform.parent, false);
        go.name = name;
        return go.GetComponent<TextMeshProUGUI>();
    }

    internal static void PlaceLabel(TextMeshProUGUI tmp, RectTransform bar,
        Vector2 anchor, Vector2 pivot, Vector2 pos,
        TextAlignmentOptions align, float font, Color color)
    {
        var rt = tmp.rectTransform;
        rt.SetParent(bar, false);
        rt.anchorMin = rt.anchorMax = anchor;
        rt.pivot = pivot;
        rt.anchoredPosition = pos;
        tmp.alignment = align;
        // Auto-sizing is off so that the explicit font size is kept.
        tmp.enableAutoSizing = false;
        tmp.fontSize = font;
        tmp.color = color;
    }

    /// <summary>One word pinned to a bar end, offset by x; a negative x right-aligns it.</summary>
    internal static void PlaceAtBarEdge(TextMeshProUGUI tmp, RectTransform bar, bool leftEdge,
        float x, float font, Color color)
    {
        // DEAD uses the left end with +WordInset and reads inward. ALIVE uses the right end with
        // -WordInset, so it gets pivot 1 and right alignment and ends 12 units inside the bar.
        bool outward = x < 0f;
        PlaceLabel(tmp, bar,
            new Vector2(leftEdge ? 0f : 1f, 0.5f),
            new Vector2(outward ? 1f : 0f, 0.5f),
            new Vector2(x, 0f),
            outward ? TextAlignmentOptions.Right : TextAlignmentOptions.Left,
            font, color);
    }

    internal static void DestroyChild(Transform root, string name)
    {
        var t = root.Find(name);
        if (t == null) return;
        // Deactivated first because Destroy takes effect only at the end of the frame.
        t.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(t.gameObject);
    }

    internal static void HideObject(Transform root, string name)
    {
        var t = root.Find(name);
        if (t != null) t.gameObject.SetActive(false);
    }

    internal static void HideGraphic(Transform? target)
    {
        if (target == null) return;
        // Disables just the Graphic, so the object and its children stay active.
        var g = target.GetComponent<Graphic>();
        if (g != null) g.enabled = false;
    }

    internal static void HideGraphic(Transform root, string name) =>
        HideGraphic(root.Find(name));
}
