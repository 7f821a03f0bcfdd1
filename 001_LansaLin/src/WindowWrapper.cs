using System;
using System.Windows.Forms;
namespace LansaLin
{
/// <summary>
/// Wraps a WIN32 window handle, so that a function
/// requiring an IWin32Window may take this class in place
/// of an actual form.
/// </summary>
public class WindowWrapper : IWin32Window
{
/// <summary>
/// The handle is kept as given and never checked or released; the window stays owned by whoever
/// created it.
/// </summary>
private IntPtr _hwnd;
public WindowWrapper(IntPtr handle)
{
_hwnd = handle;
}
/// <summary>
/// Gets the handle to the window represented by the instance.
/// </summary>
public IntPtr Handle
{
get { return _hwnd; }
}
}
}
