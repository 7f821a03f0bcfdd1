/*
 * Maps toolbar item names to 20-pixel ModernIcons glyphs, choosing the glyph, stroke width and
 * fill from the name and, for the record button, from its selected state.
 */
using System;
using System.Drawing;

namespace LansaLin
{
    internal static class ScreenToolbarIcons
    {
        internal static Bitmap Create(string name, Color color, bool selected = false)
        {
            if (name.StartsWith("tsbColor"))
                return ModernIcons.CreateGlyph("circle", color, 20, 1.5f, true);
            if (name.StartsWith("tsbSize"))
            {
                int size;
                // The text after the 7-character prefix is the pen size: "tsbSize3" gives stroke
                // 4, "tsbSize5" is special-cased to 1, and an unparsable suffix leaves size at 0,
                // so the stroke is 1.
                int.TryParse(name.Substring(7), out size);
                return ModernIcons.CreateGlyph("minus", color, 20, size == 5 ? 1 : 1 + size, false);
            }
            string icon;
            switch (name)
            {
                case "tsmScreenRefresh": icon = "refresh-cw"; break;
                case "tsbScreenSelect": icon = "send"; break;
                case "captureMicrophoneOn": icon = "mic"; break;
                case "captureMicrophoneOff": icon = "mic-off"; break;
                case "captureClose": icon = "x"; break;
                case "screenMouse": icon = "mouse-pointer-2"; break;
                case "tsbStyleFreehand":
                case "tsbStylePen": icon = "pencil"; break;
                case "tsbStyleLine": icon = "slash"; break;
                case "tsbStyleArrow": icon = "move-up-right"; break;
                case "tsbStyleOvalFill":
                case "tsbStyleOval": icon = "circle"; break;
                case "tsbStyleRectFill":
                case "tsbStyleRect": icon = "square"; break;
                case "tsbWindowOnly": icon = "app-window"; break;
                case "tsbStyleText":
                case "tsddFonts": icon = "type"; break;
                case "tsbStyleEraser": icon = "eraser"; break;
                case "tsbUndo": icon = "undo-2"; break;
                case "tsbClear": icon = "trash"; break;
                // While recording is selected the button shows a stop square instead of the record
                // dot.
                case "tsbRecord": icon = selected ? "square" : "circle-dot"; break;
                default: icon = "monitor"; break;
            }
            // Only names ending in "Fill" draw the glyph filled; unknown names fall back to the
            // monitor glyph.
            return ModernIcons.CreateGlyph(icon, color, 20, 1.5f, name.EndsWith("Fill"));
        }
    }
}
