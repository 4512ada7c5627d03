using System;
using System.Windows.Forms;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Gives a window handle from outside WinForms (the host application's) as the owner of a dialog.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private IntPtr hwnd;

        public WindowWrapper(IntPtr handle)
        {
            hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return hwnd; }
        }
    }
}
