/*
 * Turns worksheet cells into pseudo-buttons for managing template columns. Sheet events drive
 * everything. Activation turns the feature on only when D5 and D8 hold two expected labels. After
 * that, a single-cell selection in row 3, from column 7 up to the column left of the row-14 label
 * column, paints a red delete cell in row 1 and a green add cell in row 3. Selecting a painted
 * cell later counts as the click: delete removes the column, and add copies the column left of the
 * label column and blanks its data rows. Button positions live in static fields shared by every
 * sheet, and each selection clears the old buttons first.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace EltaVex
{
    public class Fddy
    {
        /// <summary>
        /// Column of the painted delete cell in row 1, or -1 when none is shown. ClearAllButtons
        /// reads it, so it must still hold the old column when clearing runs.
        /// </summary>
        private static int _lastDeleteCol = -1;
        private static int _addNewButtonCol = -1;
        /// <summary>
        /// Last selected cell that was not a button click, used to restore the selection after a
        /// delete or add; 0 means nothing has been recorded yet.
        /// </summary>
        private static int _lastRow = 0;
        private static int _lastCol = 0;
        /// <summary>
        /// Set only by sheet activation; while false, selection changes are ignored entirely.
        /// </summary>
        private static bool _isEnabled = false;

        /// <summary>注册工作表事件（ThisAddIn_Startup 调用）</summary>
        public static void Register(Application app)
        {
            // All three handlers share the static fields below, and activation decides whether
            // selection handling does anything.
            app.SheetActivate += App_SheetActivate;
            app.SheetDeactivate += App_SheetDeactivate;
            app.SheetSelectionChange += App_SheetSelectionChange;
        }

        /// <summary>离开工作表时清除其上的删除/新增按钮</summary>
        private static void App_SheetDeactivate(object sh)
        {
            // The fields are left as they are here; the activation handler resets them for the
            // next sheet.
            if (sh is Worksheet ws) ClearAllButtons(ws);
        }

        private static void App_SheetActivate(object sh)
        {
            Worksheet ws = sh as Worksheet;
            if (ws == null)
            {
                _isEnabled = false;
                return;
            }

            try
            {
                // Both labels must match after trimming; a read error disables the feature instead
                // of propagating.
                string d5 = (ws.Cells[5, 4].Value?.ToString().Trim() ?? "");  // D5
                string d8 = (ws.Cells[8, 4].Value?.ToString().Trim() ?? "");  // D8
                _isEnabled = (d5 == "组件数量" && d8 == "方阵数量");
            }
            catch
            {
                _isEnabled = false;
            }

            // Forgetting the button columns keeps ClearAllButtons on this sheet from touching
            // cells painted on another sheet.
            _lastDeleteCol = -1;
            _addNewButtonCol = -1;
        }

        private static void App_SheetSelectionChange(object Sh, Range Target)
        {
            if (!_isEnabled)
            {
                return;
            }
            try
            {
                Worksheet ws = Sh as Worksheet;
                Microsoft.Office.Interop.Excel.Application app = ws.Application;
                if (ws == null || Target == null)
                    return;

                // 只处理单格
                const int DELETE_ROW = 1;

                // Multi-cell selections hide the buttons and stop here, so a drag never counts as
                // a click.
                if (Target.Cells.Count != 1)
                { 
                    ClearAllButtons(ws); _lastDeleteCol = -1; _addNewButtonCol = -1;
                    return;
                }

                int targetRow = Target.Row;
                int targetCol = Target.Column;
                // Button cells are skipped so the remembered cell stays the one worked in before
                // clicking; every row-1 cell is skipped, not only the delete cell.
                if (targetRow != 1 && !(targetRow == 3 && targetCol == _addNewButtonCol))
                {
                    _lastRow = targetRow;
                    _lastCol = targetCol;
                }

                // The click flags are computed before ClearAllButtons and the reset below, because
                // those erase the columns being compared against.
                bool isDeleteClick = (targetRow == DELETE_ROW && targetCol == _lastDeleteCol);
                bool isAddNewClick = (targetRow == 3 && targetCol == _addNewButtonCol);

                // 先清空所有按钮 —— 始终执行，保证任意切换都会清
                ClearAllButtons(ws);
                // 然后重置按钮列位置
                _lastDeleteCol = -1;
                _addNewButtonCol = -1;

                // ===== 删除逻辑 =====
                if (isDeleteClick)
                {
                    // The whole column goes and later columns shift left. Select then raises this
                    // handler again with events on, which can show the buttons again if the
                    // remembered cell is a row-3 template header.
                    ws.Columns[targetCol].Delete();
                    if (_lastRow > 0 && _lastCol > 0)
                        ws.Cells[_lastRow, _lastCol].Select();
                    return;
                }

                // ===== 新增逻辑 =====
                if (isAddNewClick)
                {
                    int dcCapacityCol = GetDCCapacityColumn(ws);
                    // -1 means the label was not found, and column 1 would leave no column to its
                    // left to copy.
                    if (dcCapacityCol > 1)
                    {   // ① 锁屏 & 静默
                        bool oldScreen = app.ScreenUpdating;
                        XlCalculation oldCalc = app.Calculation;
                        bool oldEvent = app.EnableEvents;
                        app.ScreenUpdating = false;
                        app.Calculation = XlCalculation.xlCalculationManual;
                        app.EnableEvents = false;

                        // ② 实际复制/插入
                        int lastCol = dcCapacityCol - 1;
                        // Example: with the label in column 10, column 9 is copied and the copy is
                        // inserted at 9. The old column 9 moves to 10 and the label column to 11.
                        // The new column 9 gets the type text in row 3, then its rows 4–5, 8 and
                        // 16 downward are blanked.
                        try
                        {
                            ws.Columns[lastCol].Copy();
                            ws.Columns[lastCol].Insert();
                            ws.Cells[3, lastCol].Value = "方阵类型";

                            app.CutCopyMode = XlCutCopyMode.xlCopy;  // 告诉Excel用复制模式
                        }
                        finally
                        {   // 插入失败（如工作表受保护）也恢复
                            // Restoring in finally means a failed insert does not leave screen
                            // updating, calculation or events switched off.
                            app.ScreenUpdating = oldScreen;
                            app.Calculation = oldCalc;
                            app.EnableEvents = oldEvent;
                        }

                        // ===== 用 Union 合并 =====
                        // 区域1：第4到5行
                        Range range1 = ws.Range[ws.Cells[4, lastCol], ws.Cells[5, lastCol]];

                        // 区域2：第8行
                        Range range2 = ws.Cells[8, lastCol];

                        // 区域3：第16行到最后一行
                        Range range3 = ws.Range[ws.Cells[16, lastCol], ws.Cells[ws.Rows.Count, lastCol]];

                        // ③ 清空刚复制的值
                        app.Union(range1, range2, range3).ClearContents();
                    }
                    // ④ 重新选中之前的单元格（点击后保持选中）
                    if (_lastRow > 0 && _lastCol > 0)
                    {
                        ws.Cells[_lastRow, _lastCol].Select();
                    }
                    return;
                }
                else
                {
                    // 其他单元格：按当前容量重新显示按钮
                    int currentDCCapacityCol = GetDCCapacityColumn(ws);
                    const int START_COL_TEMPLATE = 7;
                    int lastTemplateCol = currentDCCapacityCol - 1;

                    // With no label, lastTemplateCol is -2 and no column qualifies, so nothing is
                    // shown. Column 7 is the first template column.
                    if (targetRow == 3 && targetCol >= START_COL_TEMPLATE && targetCol <= lastTemplateCol)
                    {
                        // The add cell sits on row 3 of the label column itself, and the delete
                        // cell sits above the selected column.
                        _addNewButtonCol = currentDCCapacityCol;
                        ShowAddNewButton(ws, _addNewButtonCol);

                        _lastDeleteCol = targetCol;
                        ShowDelete(ws, _lastDeleteCol);
                    }

                }
            }
            catch { }
        }

        #region 直流侧容量列查找
        /// <summary>
        /// Scans row 14 from column 1 to its last non-empty cell and returns the first column whose
        /// trimmed text equals the label; returns -1 if the label is absent or on any error.
        /// </summary>
        private static int GetDCCapacityColumn(Worksheet ws)
        {
            try
            {
                // 以第14行最后一个非空单元格为边界
                int lastCol = ws.Cells[14, ws.Columns.Count].End[XlDirection.xlToLeft].Column;

                // 遍历第14行，查找值为"直流侧容量"的列
                for (int col = 1; col <= lastCol; col++)
                {
                    var cellValue = ws.Cells[14, col].Value;
                    if ((cellValue?.ToString()?.Trim() ?? "") == "直流侧容量")
                    {
                        return col; // 找到就返回
                    }
                }
            }
            catch { }

            return -1; // 没找到
        }
        #endregion

        /// <summary>
        /// Buttons are ordinary cells styled by value and colour. A click is detected only as a
        /// later selection of that cell.
        /// </summary>
        private static void ShowDelete(Worksheet ws, int col)
        {
            var btnA = ws.Cells[1, col];
            // 文本 + 背景 + 按钮样式（红色删除）
            btnA.Value = "删除";
            btnA.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            // 按钮外观
            btnA.Interior.Color = XlRgbColor.rgbRed;
            btnA.Font.Color = XlRgbColor.rgbWhite;
            btnA.Font.Bold = true;
        }

        private static void ShowAddNewButton(Worksheet ws, int col)
        {
            var btnA = ws.Cells[3, col];
            // 文本 + 背景 + 按钮样式（绿色新增）
            btnA.Value = "新增类型";
            btnA.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            // 按钮外观
            btnA.Interior.Color = XlRgbColor.rgbLightGreen;
            btnA.Font.Color = XlRgbColor.rgbBlack;
            btnA.Font.Bold = true;
        }

        #region 一键清空所有按钮
        /// <summary>
        /// Only the columns still held in the fields are touched, and any value those cells had is
        /// erased.
        /// </summary>
        private static void ClearAllButtons(Worksheet ws)
        {
            try
            {
                // 清除第1行的删除按钮
                if (_lastDeleteCol > 0)
                {
                    var btnA = ws.Cells[1, _lastDeleteCol];
                    btnA.ClearContents();
                    btnA.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    btnA.Font.ColorIndex = XlColorIndex.xlColorIndexAutomatic;
                    btnA.Font.Bold = false;
                }

                // 清除第3行的新增按钮
                if (_addNewButtonCol > 0)
                {
                    var btnA = ws.Cells[3, _addNewButtonCol];
                    btnA.ClearContents();
                    btnA.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    btnA.Font.Bold = false;
                }
            }
            catch { }
        }
        #endregion

        #region 同区域高效查找
        /// <summary>
        /// End(xlToLeft) from the sheet's last column lands on the last non-empty cell in the row.
        /// An empty row or an error yields 1.
        /// </summary>
        private static int GetRealLastDataColumn(Worksheet ws, int row)
        {
            try
            {
                return ws.Cells[row, ws.Columns.Count].End[XlDirection.xlToLeft].Column; // Excel 原生函数
            }
            catch
            {
                return 1;
            }
        }
        #endregion
    }
}
