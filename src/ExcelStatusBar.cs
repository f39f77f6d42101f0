/*
 * Shows a temporary message in the Excel status bar and, after a delay, hands the bar back to
 * Excel by setting StatusBar to false from a one-shot timer; Clear does the same at once.
 */
using Microsoft.Office.Interop.Excel;

namespace EltaVex
{
    /// <summary>
    /// Excel 状态栏提示助手类
    /// </summary>
    public static class ExcelStatusBar
    {
        // 保持计时器引用，避免到时前被垃圾回收而不再清除提示
        private static System.Threading.Timer _autoTimer;

        /// <summary>
        /// 显示状态栏提示（自动隐藏）
        /// </summary>
        /// <param name="message">提示文本</param>
        /// <param name="delayMs">显示时间（毫秒），默认 5000ms</param>
        public static void Show(string message, int delayMs = 5000)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Application app = Globals.ThisAddIn.Application;
                app.StatusBar = message;

                // 捕获app到局部变量（闭包生效）
                var autoTimer = new System.Threading.Timer(state =>
                {
                    // The callback runs on a thread-pool thread once delayMs has passed, and any
                    // exception it raises is swallowed.
                    try { app.StatusBar = false; }
                    catch { }
                }, null, delayMs, System.Threading.Timeout.Infinite);
                // Only the latest timer is kept, so each call to Show replaces the reference
                // stored by the previous call.
                _autoTimer = autoTimer;
            }
            catch { }
        }

        /// <summary>
        /// 清空状态栏提示（恢复 Excel 默认状态）
        /// </summary>
        public static void Clear()
        {
            try
            {
                Globals.ThisAddIn.Application.StatusBar = false;
            }
            catch { }
        }
    }
}
