/*
 * Imports a .wtg turbine file into the active worksheet, reading it as text and extracting values
 * with regular expressions. ImportWTG makes sure the sheet has the template header, asks for a
 * file, and when the file holds several performance tables lets the user pick one in a WPF window
 * on its own STA thread. It then writes model data to C2:C8, writes wind speed and power pairs to
 * F:G from row 3, extends the row-3 formulas in H:L with AutoFill and formats the block through
 * SetFormat. Screen updating is restored in finally, and errors go to the status bar.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace EltaVex
{
    public static class inputWTG
    {
        public static void ImportWTG()
        {
            Microsoft.Office.Interop.Excel.Application app = Globals.ThisAddIn.Application;
            bool oldScreenUpdating = app.ScreenUpdating;
            try
            {
                app.ScreenUpdating = false;

                Worksheet ws = app.ActiveSheet;
                // A sheet without the header text in B2 gets a template copy, and ActiveSheet is
                // read again so the writes below target whichever sheet is active after the copy.
                if (ws.Range["B2"].Value?.ToString() != "风机型号")
                {
                    TemplateHelper.CopyTemplateSheet("风机发电量");
                    ws = app.ActiveSheet;
                }   

                var dlg = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "WTG 文件 (*.wtg)|*.wtg",
                    Title = "请选择WTG测风文件"
                };
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                string xmlText = System.IO.File.ReadAllText(dlg.FileName);

                // The lazy [\s\S]+? stops at the first closing tag, so each table is a separate
                // match and group 1 holds its air density.
                var perfTables = Regex.Matches(xmlText,
                    "<PerformanceTable AirDensity=\"([0-9.]+)\"[\\s\\S]+?</PerformanceTable>",
                    RegexOptions.IgnoreCase);
                // With one table or none, the whole file text is searched, so a single table's
                // values and points are still found.
                string selectedPerfTable = xmlText;
                if (perfTables.Count > 1)
                {
                    // Stays -1 unless the dialog returns true; the worker thread writes it, and
                    // Join makes the write visible here.
                    int selectedIndex = -1;

                    // 2. 依次添加
                    var thread = new System.Threading.Thread(() =>
                    {
                        // WPF：创建并显示窗口 
                        var win = new WtgCurveSelectWindow();
                        WindowOwnerHelper.SetOwner(win);

                        for (int i = 0; i < perfTables.Count; i++)
                        {
                            string airDensity = perfTables[i].Groups[1].Value;
                            win.AddItem($"空气密度：{airDensity} kg/m³");
                        }
                        if (win.ShowDialog() == true)
                            selectedIndex = win.SelectedIndex;
                        // Shuts down the dispatcher this thread created so the thread can end and
                        // Join returns.
                        win.Dispatcher.InvokeShutdown();
                    });
                    // 3. 必须设置 STA 模式
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                    // Cancelling returns before anything on the sheet is cleared.
                    if (selectedIndex < 0)
                    {
                        ExcelStatusBar.Show("");
                        return;
                    }
                    selectedPerfTable = perfTables[selectedIndex].Value;
                }

                ws.Range["C2:C8"].ClearContents();
                // Clearing starts at row 4, keeping the row-3 formulas in H:L that AutoFill copies
                // down; F3:G3 are overwritten by the first data point.
                ws.Range["F4:L1048576"].ClearContents();
                ws.Range["F4:L1048576"].Borders.LineStyle = XlLineStyle.xlLineStyleNone;
                SetCell(ws, "C2", Regex.Match(xmlText, "Description=\"([^\"]+)\"").Groups[1].Value);
                SetCell(ws, "C3", Regex.Match(xmlText, "RotorDiameter=\"([0-9.]+)\"").Groups[1].Value);
                // The pattern allows exponent notation: 2.5E+06 parses to 2500000 and is written
                // as 2.5; a missing attribute parses to 0 and writes 0.
                SetCell(ws, "C4", ParseDouble(Regex.Match(xmlText, "RatedPower=\"([0-9.E+]+)\"").Groups[1].Value) / 1000000.0);
                SetCell(ws, "C5", Regex.Match(xmlText, "<Height>([0-9.]+)</Height>").Groups[1].Value);
                SetCell(ws, "C6", Regex.Match(selectedPerfTable, "AirDensity=\"([0-9.]+)\"").Groups[1].Value);
                SetCell(ws, "C7", Regex.Match(selectedPerfTable, "LowSpeedCutIn=\"([0-9.]+)\"").Groups[1].Value);
                SetCell(ws, "C8", Regex.Match(selectedPerfTable, "HighSpeedCutOut=\"([0-9.]+)\"").Groups[1].Value);

                // Matches only WindSpeed followed by PowerOutput with one space between them; each
                // match fills one row starting at row 3.
                var dataPoints = Regex.Matches(selectedPerfTable, "DataPoint WindSpeed=\"([0-9.]+)\" PowerOutput=\"([0-9.]+)\"");
                if (dataPoints.Count == 0)
                {
                    ExcelStatusBar.Show("");
                    SetFormat(ws); return;
                }

                int row = 3;
                foreach (Match dp in dataPoints)
                {
                    ws.Cells[row, "F"].Value = ParseDouble(dp.Groups[1].Value);   // 风速
                    ws.Cells[row, "G"].Value = ParseDouble(dp.Groups[2].Value);   // 功率
                    row++;
                }

                int lastRow = ws.Cells[ws.Rows.Count, "F"].End[XlDirection.xlUp].Row;
                if (lastRow >= 3)
                {
                    ws.Range["H3"].AutoFill(ws.Range["H3:H" + lastRow], XlAutoFillType.xlFillDefault);
                    ws.Range["I3"].AutoFill(ws.Range["I3:I" + lastRow], XlAutoFillType.xlFillDefault);
                }
                if (lastRow >= 4)
                    ws.Range["J3:L3"].AutoFill(ws.Range["J3:L" + (lastRow - 1)], XlAutoFillType.xlFillDefault);

                SetFormat(ws);

                ExcelStatusBar.Show("");
            }
            catch (Exception ex)
            {
                ExcelStatusBar.Show($"导入失败：{ex.Message}");
            }
            finally
            {
                app.ScreenUpdating = oldScreenUpdating;
            }
        }

        private static void SetCell(Worksheet ws, string cell, object value)
        {
            // Null or blank values are skipped so the cleared cell stays empty; write errors are
            // swallowed so one bad field does not stop the import.
            try { if (value != null && !string.IsNullOrWhiteSpace(value.ToString())) ws.Range[cell].Value = value; } catch { }
        }

        private static double ParseDouble(string s)
        {
            double v;
            // Empty or unparsable text gives 0 instead of throwing.
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0;   // wtg 文件用点号作小数点
        }

        private static void SetFormat(Worksheet ws) 
        {
            // Row 3 is formatted even when there are no data points, so the early-return path also
            // gets its borders back.
            int lastRow = ws.Cells[ws.Rows.Count, "F"].End[XlDirection.xlUp].Row;
            if (lastRow < 3) lastRow = 3;
            Range dataRange = ws.Range["F3:L" + lastRow];
            dataRange.Font.Name = "微软雅黑";
            dataRange.Font.Size = 10;
            dataRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            dataRange.VerticalAlignment = XlVAlign.xlVAlignCenter;
            dataRange.RowHeight = 16.5;
            dataRange.Borders.LineStyle = XlLineStyle.xlContinuous;
            dataRange.Borders.Weight = XlBorderWeight.xlThin;
        }
    }
}
