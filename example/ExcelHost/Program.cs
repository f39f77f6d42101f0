// 替身 Excel 宿主：做 Excel 与 VSTO 运行时在启动外接程序时所做的事，不多做
// 用法：mono ExcelHost.exe [工作簿.xlsx]
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Starts the Excel application object, opens or adds a workbook, and then runs the HostForm
    /// message loop until that window closes.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            var app = new Excel.Application();
            // The path is made absolute before opening, so a relative argument resolves against
            // the current directory. With no argument, a new workbook is added instead.
            if (args.Length > 0) app.Workbooks.Open(System.IO.Path.GetFullPath(args[0]));
            else app.Workbooks.Add();
            // 外接程序回调（含投递到界面线程的回调）抛出的异常：报告后继续，与 Excel 相同
            System.Windows.Forms.Application.ThreadException += (s, e) => HostForm.Report(e.Exception);
            System.Windows.Forms.Application.Run(new HostForm(app));
        }
    }
}
