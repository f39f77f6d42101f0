/*
 * Builds a line list from a topology grid drawn in C1:AA23. A "-" cell joins its left and right
 * neighbours, and a "|" cell joins the cells above and below it. GenerateLineList reads the grid
 * as one array and records each connector as an ID, a start node and an end node. For every line
 * it then gathers all nodes reachable downstream by following lines that start at an
 * already-reached node. Results go to AB:AE under a header, the template formulas in AF2:AH2 are
 * filled down beside them, and the block is formatted. Screen updating, calculation mode and sheet
 * protection are suspended for the run and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace EltaVex
{
    public class CreatXllb
    {
        private const string ShtPassword = "";   // 如果是受保护的工作表输入密码
        private const string DataRangeAddress = "C1:AA23";  // 输入数据范围
        private const string OutputStartAddress = "AB1";   // 输出起点
        private const string OutputColumns = "AB:AE";      // 输出列范围

        public void GenerateLineList(Worksheet ws)
        {
            Range dataRange = null;
            Range outputRange = null;
            Range outHeader = null;
            Range clearRange = null;
            Range colAllRng = null;
            Range allRange = null;
            Range fillRange = null;
            Microsoft.Office.Interop.Excel.Application app = null;
            bool oldScreenUpdating = true;
            XlCalculation oldCalculation = XlCalculation.xlCalculationAutomatic;

            try
            {
                // Settings are saved before being changed so the finally block can restore them,
                // even after the early returns below.
                app = ws.Application;
                oldScreenUpdating = app.ScreenUpdating;
                oldCalculation = app.Calculation;
                app.ScreenUpdating = false;
                app.Calculation = XlCalculation.xlCalculationManual;

                // ========== 读取输入 ==========
                dataRange = ws.Range[DataRangeAddress];
                // A multi-cell range's Value comes back as a 1-based object[,], which is why every
                // loop starts at index 1.
                object[,] values = dataRange.Value as object[,];
                if (values == null)
                {
                    MessageBox.Show("数据区域为空！");
                    return;
                }

                int rows = values.GetLength(0);
                int cols = values.GetLength(1);

                // This first pass only counts connectors, so the sites array can be sized exactly.
                long lineCount = 0;
                // ========== 找连接符 ==========
                for (int r = 1; r <= rows; r++)
                {
                    for (int c = 1; c <= cols; c++)
                    {
                        // Convert.ToString turns empty (null) cells into an empty string, so Trim
                        // never sees null.
                        string text = Convert.ToString(values[r, c]).Trim();
                        if (text == "-" || text == "|")
                            lineCount++;
                    }
                }

                if (lineCount == 0)
                {
                    MessageBox.Show("需要完成拓扑图！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The columns hold the line ID "J{start}-{end}", the start node, the end node, and
                // the comma-joined related set filled in later.
                string[,] sites = new string[lineCount, 4];
                int index = 0;

                // ========== 扫描水平与垂直连接 ==========
                for (int col = 1; col <= cols; col++)
                {
                    // The scan is column-major, so output rows are ordered by column and then by
                    // row. Each connector's neighbours must lie inside the grid. A connector on
                    // the grid's edge indexes outside the array, and the resulting exception ends
                    // the run through the outer catch.
                    for (int row = 1; row <= rows; row++)
                    {
                        string cell = Convert.ToString(values[row, col]).Trim();
                        if (cell == "-")
                        {
                            string startNode = Convert.ToString(values[row, col - 1]).Trim();
                            string endNode = Convert.ToString(values[row, col + 1]).Trim();
                            sites[index, 0] = $"J{startNode}-{endNode}";
                            sites[index, 1] = startNode;
                            sites[index, 2] = endNode;
                            index++;
                        }
                        else if (cell == "|")
                        {
                            string startNode = Convert.ToString(values[row - 1, col]).Trim();
                            string endNode = Convert.ToString(values[row + 1, col]).Trim();
                            sites[index, 0] = $"J{startNode}-{endNode}";
                            sites[index, 1] = startNode;
                            sites[index, 2] = endNode;
                            index++;
                        }
                    }
                }

                // ========== 关联设备集合 ==========
                for (int i = 0; i < lineCount; i++)
                {
                    // The related set starts from this line's end node and grows by following
                    // other lines whose start node is already in it. For example, with lines A-B,
                    // B-C and C-D, line A-B gets {B, C, D}.
                    var related = new HashSet<string>();
                    string firstEnd = sites[i, 2];
                    if (!string.IsNullOrWhiteSpace(firstEnd))
                        related.Add(firstEnd);

                    bool added;
                    do
                    {
                        added = false;
                        // The loop iterates over a copy because the set changes inside it. The
                        // do-while ends once a full pass adds nothing, which also stops cycles,
                        // since Add returns false for nodes already present.
                        foreach (string node in new List<string>(related))
                        {
                            for (int j = 0; j < lineCount; j++)
                            {
                                if (j != i && sites[j, 1] == node)
                                {
                                    string nextEnd = sites[j, 2];
                                    if (related.Add(nextEnd))
                                        added = true;
                                }
                            }
                        }
                    } while (added);

                    // The joined related set fills the fourth output column, AE.
                    sites[i, 3] = string.Join(",", related);
                }

                // ========== 保护状态 ==========
                bool wasProtected = ws.ProtectContents;
                if (wasProtected)
                {
                    // Unprotect failures are swallowed. If the sheet stays protected, the writes
                    // below throw and are reported by the outer catch.
                    try { ws.Unprotect(ShtPassword); } catch { }
                }

                // ========== 最后一行 ==========
                int lastRow = ws.Cells[ws.Rows.Count, "AB"].End[XlDirection.xlUp].Row;

                // ========== 清除旧数据 ==========
                if (lastRow >= 2)
                {
                    clearRange = ws.Range[$"AB2:AE{lastRow}"];
                    clearRange.ClearContents();

                    // Clearing in AF:AH starts at row 3, so row 2 keeps its formulas as the
                    // AutoFill template.
                    clearRange = ws.Range[$"AF3:AH{lastRow}"];
                    clearRange.ClearContents();

                    clearRange = ws.Range[$"AB2:AH{lastRow}"];
                    clearRange.ClearFormats();
                }

                // ========== 输出结果 ==========
                outHeader = ws.Range["AB1:AE1"];
                outHeader.Value = new string[] { "线路编号", "起点", "终点", "关联设备集合" };

                if (lineCount > 0)
                {
                    // The whole string[,] is written in a single assignment rather than cell by
                    // cell.
                    outputRange = ws.Range["AB2"].Resize[lineCount, 4];
                    outputRange.Value = sites;
                }

                // ========== 公式填充 ==========
                int lastOutputRow = 2 + (int)lineCount - 1;
                if (lastOutputRow >= 3)
                {
                    Range sourceRange = ws.Range["AF2:AH2"];
                    Range destinationRange = ws.Range[$"AF2:AH{lastOutputRow}"];
                    sourceRange.AutoFill(destinationRange, XlAutoFillType.xlFillDefault);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceRange);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(destinationRange);
                }

                // ========== 格式化 ==========
                allRange = ws.Range[$"AB1:AH{lastOutputRow}"];
                allRange.Font.Name = "微软雅黑";
                allRange.Font.Size = 10;
                allRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                allRange.VerticalAlignment = XlVAlign.xlVAlignCenter;
                allRange.Borders.LineStyle = XlLineStyle.xlContinuous;
                fillRange = ws.Range[$"AG2:AG{lastOutputRow}"];
                fillRange.NumberFormat = "0.00";

                // ========== 列宽调整 ==========
                colAllRng = ws.Range["AB:AH"];
                colAllRng.Columns.AutoFit();

                // ========== 恢复保护 ==========
                if (wasProtected)
                {
                    try
                    {
                        // The arguments are the password, DrawingObjects, Contents and Scenarios.
                        ws.Protect(
                            ShtPassword,
                            true, true, // DrawingObjects, Contents
                            true        // Scenarios
                        );
                    }
                    catch (Exception ex)
                    {
                        ExcelStatusBar.Show($"❌恢复工作表保护失败：{ex.Message}", 5000);
                        // Returning here skips the completion message, but the finally block still
                        // runs.
                        return;
                    }
                }

                ExcelStatusBar.Show("✅完成！", 5000);
            }
            catch (Exception ex)
            {
                ExcelStatusBar.Show($"❌错误：{ex.Message}", 5000);
            }
            finally
            {
                // This runs after every return above and restores the saved screen-updating and
                // calculation settings.
                if (app != null)
                {
                    app.ScreenUpdating = oldScreenUpdating;
                    app.Calculation = oldCalculation;
                }

                if (dataRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(dataRange);
                if (outputRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(outputRange);
                if (outHeader != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(outHeader);
                if (clearRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(clearRange);
                if (colAllRng != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(colAllRng);
                if (allRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(allRange);
                if (fillRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(fillRange);

                // Forces a collection and finalizer pass, freeing the runtime wrappers for Excel
                // objects not released explicitly above.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
