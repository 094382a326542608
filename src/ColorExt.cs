/*
 * Packs colors into one uint as RGBA bytes, with red highest, and unpacks them; float colors are
 * quantized to bytes first.
 */
using UnityEngine;

namespace ZenMap;

internal static class ColorExt
{
    public static uint ToUInt(this Color color) => ToUInt((Color32)color);

    public static uint ToUInt(this Color32 color) =>
        (uint)color.r << 24 | (uint)color.g << 16 | (uint)color.b << 8 | color.a;

    public static Color ToColor(this uint rgba) =>
        new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
}
