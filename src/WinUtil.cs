using System;
using System.Runtime.InteropServices;

// Window helpers. Screenshot and self-test runs send the player's window to
// the back so they don't cover whatever the user is working on.
public static class WinUtil {
    // SetWindowPos arguments: HWND_BOTTOM puts the window under all others, and
    // the flags keep its place, its size and the current focus.
    static readonly IntPtr HwndBottom = new IntPtr(1);
    const uint NoSize = 0x0001, NoMove = 0x0002, NoActivate = 0x0010;

    [DllImport("user32.dll")]
    static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);

    /// <summary>
    /// Sends the process's main window behind the others. Does nothing on other systems or where
    /// the process has no window (a zero handle).
    /// </summary>
    public static void SendToBack() {
        if (!OperatingSystem.IsWindows()) return;
        using (var p = System.Diagnostics.Process.GetCurrentProcess()) {
            IntPtr h = p.MainWindowHandle;
            if (h == IntPtr.Zero) return;
            SetWindowPos(h, HwndBottom, 0, 0, 0, 0, NoSize | NoMove | NoActivate);
        }
    }
}
