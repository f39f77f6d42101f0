/*
 * Imports ERA5 wind data from a tab-separated text file into a mesoscale template sheet.
 * ProcessMesoData makes sure the active sheet carries the template, copying it in when cell A1
 * lacks the expected title, then asks for a file and parses it into speeds grouped by year and
 * month plus a flat list of directions. It clears the fixed output ranges and fills three blocks
 * in order: yearly means in A:B, monthly means for four trailing year windows in L:W rows 3 to 6,
 * and 16-sector direction percentages in Z:AG rows 3 and 5. A record adds to the speeds and the
 * directions in the same step, so both outputs count the same rows.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EltaVex
{
    public class ERA5
    {
        public void ProcessMesoData()
        {
            Microsoft.Office.Interop.Excel.Worksheet ws = null;
            try
            {
                ws = Globals.ThisAddIn.Application.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;

                // When A1 does not hold the template title, a template sheet is copied and ws is
                // read again from the active sheet so that later writes go to the sheet that is
                // active after the copy.
                if (ws.Range["A1"].Value?.ToString() != "累年风速年际变化")
                {
                    TemplateHelper.CopyTemplateSheet("中尺度");
                    ws = Globals.ThisAddIn.Application.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                }

                string txtPath = SelectTxtFile();
                if (string.IsNullOrEmpty(txtPath)) return;

                var (allData, directions) = ParseFileWithDirection(txtPath);
                // Both collections grow together during parsing, so they are empty or non-empty
                // together; this check also catches an unrecognised header, because the parser
                // then returns empty collections after showing its own warning.
                if (allData.Count == 0 || directions.Count == 0)
                {
                    MessageBox.Show("未解析到有效风速/风向数据！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // 先清除所有目标区域
                ClearAllTargetCells(ws);

                // 依次写入
                WriteYearAvgToExcel(ws, allData);
                WriteMonthAvgToExcel(ws, allData);
                WriteWindDirectionFrequency(ws, directions);

                // The message stays for 3 seconds instead of the default 5.
                ExcelStatusBar.Show("ERA5 数据处理完成！✅年均风速 ✅逐月风速 ✅16向风向频率", 3000);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"处理失败：{ex.Message}", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Only the worksheet COM reference is released here, whether processing succeeded,
                // returned early or threw.
                if (ws != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, which ProcessMesoData treats as a silent
        /// exit.
        /// </summary>
        private string SelectTxtFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "文本文件 (*.txt)|*.txt",
                Title = "选择 ERA5 中尺度数据文件",
                Multiselect = false
            };
            return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
        }

        /// <summary>
        /// 解析文件：
        /// - 风向与风速均有效的记录才被采用
        /// - 风速：按年月整理
        /// - 风向：用于统计16个方向频率
        /// </summary>
        private Tuple<Dictionary<int, Dictionary<int, List<double>>>, List<double>> ParseFileWithDirection(string path)
        {
            // 风速数据：{年份: {月份: [风速列表]}}
            var allData = new Dictionary<int, Dictionary<int, List<double>>>();
            // 风向数据：所有风向度数
            var allDirections = new List<double>();

            // The column indexes stay at -1 until a header line is found, and every line before
            // that header is skipped.
            int colDate = -1;
            int colDirection = -1;
            int colSpeed = -1;
            bool headerFound = false;

            foreach (string line in File.ReadLines(path))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;

                if (!headerFound)
                {
                    // Only a line that starts with Date/time counts as the header; other lines
                    // before it are ignored.
                    if (line.StartsWith("Date/time"))
                    {
                        string[] header = line.Split('\t');
                        // Every header cell is tested against all three patterns, so when several
                        // columns match, the later column overwrites the earlier index and the
                        // last match wins.
                        for (int i = 0; i < header.Length; i++)
                        {
                            string colLower = header[i].Trim().ToLowerInvariant();
                            if (colLower == "date/time" || colLower == "date" || colLower == "time" ||
                                colLower.Contains("日期") || colLower.Contains("时间"))
                                colDate = i;
                            if (colLower.Contains("direction") || colLower.Contains("dir") ||
                                colLower.Contains("风向") || colLower == "wd")
                                colDirection = i;
                            if (colLower.Contains("speed") || colLower.Contains("风速") ||
                                colLower.Contains("ws") || colLower.Contains("spd"))
                                colSpeed = i;
                        }
                        if (colDate < 0 || colDirection < 0 || colSpeed < 0)
                        {
                            MessageBox.Show("无法识别数据文件的表头字段。\n需要包含：日期列、风向列（Direction）、风速列（Speed）。",
                                "字段识别失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return Tuple.Create(allData, allDirections);
                        }
                        headerFound = true;
                        continue;
                    }
                    continue;
                }

                string[] parts = line.Split('\t');
                // Rows too short to reach the highest needed column are skipped instead of raising
                // an index error.
                if (parts.Length <= Math.Max(colDate, Math.Max(colDirection, colSpeed))) continue;

                string dateStr = parts[colDate].Trim();
                // The date is parsed with the current culture, while the direction and speed
                // values below use the invariant culture.
                if (!DateTime.TryParse(dateStr, out DateTime dt)) continue;

                int year = dt.Year;
                int month = dt.Month;

                // 风向在 0~360 且风速非负时，同时记录风速与风向
                if (double.TryParse(parts[colDirection].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double direction) &&
                    !(direction < 0) && !(direction > 360) &&
                    double.TryParse(parts[colSpeed].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double speed) &&
                    !(speed < 0))
                {
                    // Buckets are created only when needed, so a month appears only if it has at
                    // least one valid record.
                    if (!allData.ContainsKey(year)) allData[year] = new Dictionary<int, List<double>>();
                    if (!allData[year].ContainsKey(month)) allData[year][month] = new List<double>();
                    allData[year][month].Add(speed);
                    allDirections.Add(direction);
                }
            }

            return Tuple.Create(allData, allDirections);
        }

        /// <summary>
        /// 清除所有目标区域，避免残留上一次数据
        /// </summary>
        private void ClearAllTargetCells(Microsoft.Office.Interop.Excel.Worksheet ws)
        {
            // These ranges match what the writers fill: up to 30 rows of year and mean, 4 rows of
            // 12 months starting at column L, and two rows of 8 direction cells starting at column
            // Z.
            ws.Range["A3:B32"].ClearContents();     // 年均风速年际变化
            ws.Range["L3:W6"].ClearContents();       // 逐月风速变化
            ws.Range["Z3:AG3"].ClearContents();      // 16向风向频率第1行
            ws.Range["Z5:AG5"].ClearContents();      // 16向风向频率第2行
        }

        /// <summary>
        /// 年均风速：按年份升序，最多30年
        /// </summary>
        private void WriteYearAvgToExcel(Microsoft.Office.Interop.Excel.Worksheet ws, Dictionary<int, Dictionary<int, List<double>>> allData)
        {
            // Years are sorted in ascending order and only the first 30 are kept, so with more
            // than 30 years the oldest ones are written, one per row from row 3 to at most row 32.
            var years = allData.Keys.OrderBy(y => y).Take(30).ToList();
            int rowIdx = 3;
            foreach (int year in years)
            {
                // The yearly mean pools every record of that year, so a month with more records
                // weighs more than a month with fewer.
                var yearData = allData[year].Values.SelectMany(m => m).ToList();
                double avg = yearData.Any() ? yearData.Average() : 0;
                ws.Cells[rowIdx, 1] = year;
                ws.Cells[rowIdx, 2] = Math.Round(avg, 3);
                rowIdx++;
            }
        }

        /// <summary>
        /// 逐月风速：4个时间窗口
        /// </summary>
        private void WriteMonthAvgToExcel(Microsoft.Office.Interop.Excel.Worksheet ws, Dictionary<int, Dictionary<int, List<double>>> allData)
        {
            var allYears = allData.Keys.OrderBy(y => y).ToList();
            if (!allYears.Any()) return;
            int maxYear = allYears.Last();

            // Each window counts back from the latest year, inclusive: with a latest year of 2023,
            // years30 covers 1994 to 2023 and years5 covers 2019 to 2023, limited to the years
            // present in the data.
            var years30 = allYears.Where(y => y > maxYear - 30).ToList();
            var years20 = allYears.Where(y => y > maxYear - 20).ToList();
            var years10 = allYears.Where(y => y > maxYear - 10).ToList();
            var years5 = allYears.Where(y => y > maxYear - 5).ToList();

            WriteMonthRow(ws, 3, allData, years30);
            WriteMonthRow(ws, 4, allData, years20);
            WriteMonthRow(ws, 5, allData, years10);
            WriteMonthRow(ws, 6, allData, years5);
        }

        /// <summary>
        /// Pools all speeds for each calendar month across the given years and writes 12 means into
        /// row, columns 12 to 23 (L to W); a month with no records gets 0.
        /// </summary>
        private void WriteMonthRow(Microsoft.Office.Interop.Excel.Worksheet ws, int row, Dictionary<int, Dictionary<int, List<double>>> allData, List<int> targetYears)
        {
            var monthSpeeds = new Dictionary<int, List<double>>();
            for (int i = 1; i <= 12; i++) monthSpeeds[i] = new List<double>();

            foreach (int year in targetYears)
            {
                if (!allData.ContainsKey(year)) continue;
                foreach (var kv in allData[year])
                {
                    int month = kv.Key;
                    if (month >= 1 && month <= 12)
                        monthSpeeds[month].AddRange(kv.Value);
                }
            }

            int colIdx = 12;
            for (int m = 1; m <= 12; m++)
            {
                double avg = monthSpeeds[m].Any() ? monthSpeeds[m].Average() : 0;
                ws.Cells[row, colIdx] = Math.Round(avg, 3);
                colIdx++;
            }
        }

        /// <summary>
        /// 16向风向频率
        /// 方向扇区（每22.5°）：N, NNE, NE, ENE, E, ESE, SE, SSE, S, SSW, SW, WSW, W, WNW, NW, NNW
        /// </summary>
        private void WriteWindDirectionFrequency(Microsoft.Office.Interop.Excel.Worksheet ws, List<double> directions)
        {
            if (directions.Count == 0) return;

            // 16 个扇区，中心分别为 0°, 22.5°, 45°, ... 337.5°
            int[] sectorCounts = new int[16];
            int total = directions.Count;

            foreach (double dir in directions)
            {
                double d = dir < 0 ? dir + 360 : dir;
                // 偏移半个扇区 (11.25°)，使扇区以中心角度为中心
                int sector = (int)((d + 11.25) / 22.5) % 16;
                sectorCounts[sector]++;
            }

            // 频率百分比
            var freq = sectorCounts.Select(c => Math.Round(c * 100.0 / total, 2)).ToList();

            // 写入 Z3:AG3（前8个方向）和 Z5:AG5（后8个方向）
            int col = 26; // Z 列

            // 第一行：扇区 0~7 (N ~ SE)
            for (int s = 0; s < 8; s++)
            {
                ws.Cells[3, col++] = freq[s];
            }

            // 第二行：扇区 8~15 (S ~ NNW)
            col = 26;
            // Row 5 restarts at column Z, so sector s in row 3 sits directly above sector s+8, the
            // direction opposite to it.
            for (int s = 8; s < 16; s++)
            {
                ws.Cells[5, col++] = freq[s];
            }
        }
    }
}
