/*
 * Makes Excel's main window the Win32 owner of a WPF window through its handle; any exception is
 * swallowed and the window is left unowned.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace EltaVex
{
    /// <summary>
    /// WPF 窗口所有者助手：以 Excel 主窗口为所有者，弹窗始终位于 Excel 之上
    /// </summary>
    public static class WindowOwnerHelper
    {
        public static void SetOwner(Window win)
        {
            try
            {
                new WindowInteropHelper(win).Owner = new IntPtr(Globals.ThisAddIn.Application.Hwnd);
            }
            catch { }
        }
    }
}
