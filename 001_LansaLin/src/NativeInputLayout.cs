/*
 * Places a single-line TextBox across a host's width inside its horizontal padding, vertically
 * centered at its own preferred height; the control overload builds that rectangle from the host's
 * client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LansaLin
{
    internal static class NativeInputLayout
    {
        internal static void CenterSingleLine(TextBox input, Control surface)
        {
            CenterSingleLine(input, new Rectangle(
                surface.Padding.Left,
                0,
                Math.Max(0, surface.ClientSize.Width - surface.Padding.Horizontal),
                surface.ClientSize.Height));
        }

        internal static void CenterSingleLine(TextBox input, Rectangle bounds)
        {
            int height = input.PreferredHeight;
            input.SetBounds(
                bounds.Left,
                bounds.Top + Math.Max(0, (bounds.Height - height) / 2),
                bounds.Width,
                height);
        }
    }
}
