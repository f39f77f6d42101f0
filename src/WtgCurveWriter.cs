/*
 * Writes one turbine's details and the power curve of one air-density group onto the active Excel
 * worksheet, then extends the template's H to L columns beside the curve and formats the table.
 * WriteToSheet checks its input, may swap in a template sheet, clears old results, writes header
 * cells through SetCell and curve rows directly, then calls SetFormat.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace EltaVex
{
    public static class WtgCurveWriter
    {
        public static void WriteToSheet(WtgInfo turbine, DensityGroup group, bool ensureSheet = true)
        {
            if (turbine == null) throw new ArgumentNullException(nameof(turbine));
            if (group == null) throw new ArgumentNullException(nameof(group));
            if (group.PowerCurve == null || group.PowerCurve.Count == 0)
                throw new Exception("该空气密度组下没有功率曲线数据。");

            Excel.Application app = Globals.ThisAddIn.Application;
            // Saved so the finally block restores screen updating as it was, even when a write
            // throws.
            bool oldScreenUpdating = app.ScreenUpdating;

            try
            {
                app.ScreenUpdating = false;

                Excel.Worksheet ws = (Excel.Worksheet)app.ActiveSheet;

                if (ensureSheet)
                {
                    // If B2 lacks the template's header text, a template copy is made and the
                    // active sheet re-read, so writes land on the sheet active after copying.
                    if (ws.Range["B2"].Value?.ToString() != "风机型号")
                    {
                        TemplateHelper.CopyTemplateSheet("风机发电量");
                        ws = (Excel.Worksheet)app.ActiveSheet;
                    }
                }

                ws.Range["C2:C8"].ClearContents();
                // Clears values and borders down to the sheet's last row, so a shorter curve
                // leaves no stale points.
                ws.Range["F4:L1048576"].ClearContents();
                ws.Range["F4:L1048576"].Borders.LineStyle = Excel.XlLineStyle.xlLineStyleNone;

                SetCell(ws, "C2", turbine.Model);
                SetCell(ws, "C3", turbine.RotorDiameter);
                SetCell(ws, "C4", turbine.RatedPower);
                SetCell(ws, "C5", turbine.HubHeight);
                SetCell(ws, "C6", group.Density);
                SetCell(ws, "C7", turbine.CutInSpeed);
                SetCell(ws, "C8", turbine.CutOutSpeed);

                int row = 3;
                foreach (var p in group.PowerCurve)
                {
                    ws.Cells[row, "F"].Value = p.WindSpeed;
                    ws.Cells[row, "G"].Value = p.Value;
                    row++;
                }

                // Last filled row in F, found by jumping up from the bottom; five points fill rows
                // 3 to 7, giving 7.
                int lastRow = ws.Cells[ws.Rows.Count, "F"].End[Excel.XlDirection.xlUp].Row;

                if (lastRow >= 3)
                {
                    ws.Range["H3"].AutoFill(ws.Range["H3:H" + lastRow]);
                    ws.Range["I3"].AutoFill(ws.Range["I3:I" + lastRow]);
                }

                if (lastRow >= 4)
                {
                    // J to L stop one row short of H and I, so with lastRow 7 they cover rows 3 to
                    // 6.
                    ws.Range["J3:L3"].AutoFill(ws.Range["J3:L" + (lastRow - 1)]);
                }

                SetFormat(ws);
            }
            finally
            {
                app.ScreenUpdating = oldScreenUpdating;
            }
        }

        private static void SetCell(Excel.Worksheet ws, string cell, object value)
        {
            try
            {
                // Null or blank values are skipped, leaving the cleared cell empty.
                if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    ws.Range[cell].Value = value;
                }
            }
            catch
            {
                // 如果模板内置单元格异常，跳过该单元格，不影响其他数据写入
            }
        }

        private static void SetFormat(Excel.Worksheet ws)
        {
            int lastRow = ws.Cells[ws.Rows.Count, "F"].End[Excel.XlDirection.xlUp].Row;
            // Row 3 is still formatted when F holds no data.
            if (lastRow < 3) lastRow = 3;

            var range = ws.Range["F3:L" + lastRow];

            range.Font.Name = "微软雅黑";
            range.Font.Size = 10;
            range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            range.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
            range.RowHeight = 16.5;

            range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            range.Borders.Weight = Excel.XlBorderWeight.xlThin;
        }
    }
}
