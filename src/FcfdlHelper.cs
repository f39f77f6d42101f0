/*
 * Watches Excel sheet events and, on sheets whose A1 and B1 hold two fixed header labels, fills
 * column F with an annual energy figure for each turbine row. Register hooks SheetActivate and
 * SheetChange. Activation sets the shared _isEnabled flag, loads the static turbine cache,
 * installs a model dropdown on B2:B500 and recalculates every row in one bulk write. Later edits
 * touching columns B to E recalculate only the edited rows. Each figure comes from a
 * density-scaled power curve and a Weibull wind distribution, integrated by the trapezoid rule and
 * multiplied by 8760 hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ExcelInterop = Microsoft.Office.Interop.Excel;

namespace EltaVex
{
    /// <summary>
    /// 风机年发电量计算 — FcfdlHelper
    /// 当激活的 Excel 表头 A1="风机编号", B1="风机型号" 时自动接管：
    /// 1. 监听 SheetActivate 判断是否启用
    /// 2. SheetChange 捕获 B~E 列输入
    /// 3. 缓存风机型号和功率曲线数据
    /// 4. 算出年发电量(MWh)后一次性写入 F列
    /// 5. B2:B500 区域设置下拉列表
    /// </summary>
    public class FcfdlHelper
    {
        private const double HoursPerYear = 8760.0;

        /// <summary>
        /// Set only by App_SheetActivate, so it reflects the sheet activated most recently;
        /// RefreshCurrentSheet and App_SheetChange rely on it without rechecking the headers.
        /// </summary>
        private static bool _isEnabled = false;
        /// <summary>
        /// Starts true so the first EnsureCache call loads from WtgDbService; it stays true after a
        /// failed load, so the next call retries.
        /// </summary>
        private static bool _cacheDirty = true;
        private static List<string> _cachedModelNames;
        /// <summary>
        /// Keyed case-insensitively by model; a model whose groups all have empty curves gets no
        /// entry, so ComputeAep returns null for it even though it still appears in the dropdown.
        /// </summary>
        private static Dictionary<string, List<DensityCurve>> _cachedPowerCurves;

        /// <summary>
        /// One air-density group of a model, pairing the density the curve belongs to with its
        /// wind-speed/power points.
        /// </summary>
        private class DensityCurve
        {
            public double Density { get; set; }
            public List<CurvePoint> Curve { get; set; }
        }

        // =============================================================
        //  外部调用接口
        // =============================================================

        /// <summary>注册工作表事件（ThisAddIn_Startup 调用）</summary>
        public static void Register(ExcelInterop.Application app)
        {
            app.SheetActivate += App_SheetActivate;
            app.SheetChange += App_SheetChange;
        }

        /// <summary>
        /// Does not reload anything itself; the next EnsureCache call, from activation, refresh or
        /// a relevant edit, performs the reload.
        /// </summary>
        public static void MarkCacheDirty()
        {
            _cacheDirty = true;
        }

        /// <summary>
        /// Runs the same three steps as sheet activation on the active sheet, but only if the last
        /// activated sheet passed the header check.
        /// </summary>
        public static void RefreshCurrentSheet()
        {
            if (!_isEnabled) return;
            try
            {
                var ws = Globals.ThisAddIn.Application.ActiveSheet as ExcelInterop.Worksheet;
                if (ws == null) return;
                EnsureCache();
                SetBColumnValidation(ws);
                RecalculateAllRows(ws);
            }
            catch { }
        }

        // =============================================================
        //  事件处理
        // =============================================================

        private static void App_SheetActivate(object sh)
        {
            var ws = sh as ExcelInterop.Worksheet;
            if (ws == null) { _isEnabled = false; return; }

            try
            {
                string a1 = ws.Cells[1, 1].Value?.ToString()?.Trim() ?? "";
                string b1 = ws.Cells[1, 2].Value?.ToString()?.Trim() ?? "";
                // Both trimmed header cells must match exactly; an empty or non-text cell becomes
                // "" and disables the helper.
                _isEnabled = (a1 == "风机编号" && b1 == "风机型号");
            }
            catch { _isEnabled = false; }

            if (!_isEnabled) return;

            EnsureCache();
            SetBColumnValidation(ws);
            RecalculateAllRows(ws);
        }

        private static void App_SheetChange(object sh, ExcelInterop.Range target)
        {
            if (!_isEnabled) return;
            var ws = sh as ExcelInterop.Worksheet;
            if (ws == null || target == null) return;

            try
            {
                int rowCount = target.Rows.Count;
                int colCount = target.Columns.Count;
                int firstRow = target.Row;
                int firstCol = target.Column;
                // The edited range's column span is compared with columns B to E, the inputs of
                // the calculation; for example an edit to A2:A5 returns without work, while B3:D10
                // overlaps and triggers recalculation of rows 3 to 10.
                int lastCol = firstCol + colCount - 1;

                bool needsRecalc = false;
                for (int c = firstCol; c <= lastCol; c++)
                {
                    if (c >= 2 && c <= 5) { needsRecalc = true; break; }
                }
                if (!needsRecalc) return;

                EnsureCache();
                for (int r = 0; r < rowCount; r++)
                {
                    int row = firstRow + r;
                    // Row 1 is the header row, so a paste starting there skips it but still
                    // recalculates the rows beneath.
                    if (row >= 2) CalculateRow(ws, row);
                }
            }
            catch { }
        }

        // =============================================================
        //  缓存
        // =============================================================

        private static void EnsureCache()
        {
            // Returns early when the cache is clean and loaded, so repeated edits cost no database
            // calls.
            if (!_cacheDirty && _cachedModelNames != null) return;

            try
            {
                var turbines = WtgDbService.GetAllTurbines();
                // Model names keep the order and any duplicates returned by GetAllTurbines; blank
                // models are dropped.
                _cachedModelNames = turbines
                    .Select(t => t.Model)
                    .Where(m => !string.IsNullOrEmpty(m))
                    .ToList();

                _cachedPowerCurves = new Dictionary<string, List<DensityCurve>>(StringComparer.OrdinalIgnoreCase);

                foreach (var wt in turbines)
                {
                    if (string.IsNullOrEmpty(wt.Model)) continue;

                    var groups = WtgDbService.GetDensityGroupsWithCurves(wt.Id);
                    var densityCurves = new List<DensityCurve>();

                    foreach (var g in groups)
                    {
                        if (g.PowerCurve != null && g.PowerCurve.Count > 0)
                        {
                            densityCurves.Add(new DensityCurve
                            {
                                Density = g.Density,
                                Curve = g.PowerCurve
                            });
                        }
                    }

                    if (densityCurves.Count > 0)
                    {
                        // If two turbines share a model name, ignoring case, the later one
                        // overwrites the earlier one's curves.
                        _cachedPowerCurves[wt.Model] = densityCurves;
                    }
                }

                _cacheDirty = false;
            }
            catch
            {
                // On failure, the previous cache is kept, or empty collections are used, so later
                // lookups have something to read.
                _cachedModelNames = _cachedModelNames ?? new List<string>();
                _cachedPowerCurves = _cachedPowerCurves ?? new Dictionary<string, List<DensityCurve>>(StringComparer.OrdinalIgnoreCase);
            }
        }

        private static void ClearCache()
        {
            _cachedModelNames = null;
            _cachedPowerCurves = null;
            _cacheDirty = true;
        }

        // =============================================================
        //  曲线查找：按型号精确匹配，取空气密度最接近的密度组
        //  型号无曲线时返回 null
        // =============================================================

        private static List<CurvePoint> FindClosestCurve(string model, double targetDensity, out double curveDensity)
        {
            curveDensity = 0;

            if (!_cachedPowerCurves.TryGetValue(model, out var densities) ||
                densities == null || densities.Count == 0)
                return null;

            // OrderBy is stable, so on a tie the group listed first wins; for a target of 1.15
            // with groups at 1.1 and 1.225, the distances 0.05 and 0.075 select 1.1.
            var best = densities.OrderBy(c => Math.Abs(c.Density - targetDensity)).First();
            curveDensity = best.Density;
            return best.Curve;
        }

        // =============================================================
        //  B 列下拉列表
        // =============================================================

        private static void SetBColumnValidation(ExcelInterop.Worksheet ws)
        {
            try
            {
                if (_cachedModelNames == null || _cachedModelNames.Count == 0) return;

                string validationList = string.Join(",", _cachedModelNames);
                ExcelInterop.Range bColumn = ws.Range[ws.Cells[2, 2], ws.Cells[500, 2]];

                // 逗号列表超过 Excel 的 255 字符上限时，型号写入隐藏的 Z 列，下拉列表引用该区域
                if (validationList.Length > 255)
                {
                    // Names go into Z1 downward, one per row, so the range formula below covers
                    // exactly Z1 to Z{count}.
                    for (int i = 0; i < _cachedModelNames.Count; i++) ws.Cells[i + 1, 26].Value = _cachedModelNames[i];
                    ws.Columns[26].Hidden = true;
                    validationList = $"=$Z$1:$Z${_cachedModelNames.Count}";
                }

                // Existing validation on B2:B500 is removed first, since adding a rule to cells
                // that already have one would fail.
                bColumn.Validation.Delete();
                bColumn.Validation.Add(
                    ExcelInterop.XlDVType.xlValidateList,
                    ExcelInterop.XlDVAlertStyle.xlValidAlertStop,
                    Type.Missing,
                    validationList,
                    Type.Missing);

                Marshal.ReleaseComObject(bColumn);
            }
            catch { }
        }

        // =============================================================
        //  年发电量计算
        //  功率按密度比修正→Weibull 概率密度→梯形积分×8760
        // =============================================================

        private static void RecalculateAllRows(ExcelInterop.Worksheet ws)
        {
            try
            {
                // If columns A to E are empty below the header, this is 1 and nothing is written.
                int lastRow = GetLastDataRow(ws);
                if (lastRow < 2) return;

                // B2:E{lastRow} always spans at least 4 cells, so Value2 is a 1-based 2-D array
                // whose columns 1 to 4 are model, k, c and density.
                object[,] bulk = ws.Range[ws.Cells[2, 2], ws.Cells[lastRow, 5]].Value2;
                if (bulk == null) return;

                int rowCount = bulk.GetLength(0);
                var results = new object[rowCount, 1];

                for (int i = 1; i <= rowCount; i++)
                {
                    string model = bulk[i, 1]?.ToString()?.Trim() ?? "";
                    double k = ToDouble(bulk[i, 2]);
                    double c = ToDouble(bulk[i, 3]);
                    double density = ToDouble(bulk[i, 4]);
                    // A null result blanks the F cell, so rows with missing or invalid inputs lose
                    // any stale value.
                    results[i - 1, 0] = ComputeAep(model, k, c, density);
                }

                ExcelInterop.Range fColumn = ws.Range[ws.Cells[2, 6], ws.Cells[lastRow, 6]];
                // One array write for the whole F range avoids one COM call per row.
                fColumn.Value2 = results;
                Marshal.ReleaseComObject(fColumn);
            }
            catch { }
        }

        /// <summary>
        /// Reads and writes single cells, used for edits; it computes the same value as the bulk
        /// path for that row.
        /// </summary>
        private static void CalculateRow(ExcelInterop.Worksheet ws, int row)
        {
            try
            {
                string model = ws.Cells[row, 2].Value?.ToString()?.Trim() ?? "";
                double k = ToDouble(ws.Cells[row, 3].Value);
                double c = ToDouble(ws.Cells[row, 4].Value);
                double density = ToDouble(ws.Cells[row, 5].Value);

                object result = ComputeAep(model, k, c, density);
                ws.Cells[row, 6].Value = result;
            }
            catch { }
        }

        private static object ComputeAep(string model, double k, double c, double density)
        {
            if (string.IsNullOrEmpty(model) || k <= 0 || c <= 0 || density <= 0) return null;

            double curveDensity;
            var curve = FindClosestCurve(model, density, out curveDensity);
            if (curve == null || curve.Count < 2) return null;

            try
            {
                // Power scales linearly with air density; for example, a site at 1.1 with a curve
                // at 1.225 scales every power value by about 0.898.
                double densityFactor = density / curveDensity;

                double totalEnergyWh = 0.0;

                for (int j = 0; j < curve.Count - 1; j++)
                {
                    double vi = curve[j].WindSpeed;
                    double vi1 = curve[j + 1].WindSpeed;

                    double pi = curve[j].Value * densityFactor;
                    double pi1 = curve[j + 1].Value * densityFactor;

                    double dv = vi1 - vi;
                    // Points that are not in strictly increasing wind-speed order contribute
                    // nothing, instead of adding negative or zero-width slices.
                    if (dv <= 0) continue;

                    double fi = WeibullPdf(vi, k, c);
                    double fi1 = WeibullPdf(vi1, k, c);

                    // The trapezoid covers the slice between two curve points. For example, points
                    // at 5 and 6 m/s give dv = 1, so the slice adds 8760 × (p5·f5 + p6·f6) / 2.
                    double energy = HoursPerYear * (pi * fi + pi1 * fi1) * dv / 2.0;
                    totalEnergyWh += energy;
                }

                // The summed energy is divided by 1,000,000 and rounded to 4 decimals.
                return Math.Round(totalEnergyWh / 1000000.0, 4);
            }
            catch { return null; }
        }

        private static double WeibullPdf(double v, double k, double c)
        {
            // Wind speeds of zero or less get probability 0, which also keeps Math.Pow from
            // receiving a zero or negative base with a negative exponent when k < 1.
            if (v <= 0 || k <= 0 || c <= 0) return 0;
            double x = v / c;
            // Weibull density (k/c)(v/c)^(k-1)e^-(v/c)^k; with k = 2 and v = c = 8 this is
            // (2/8)·1·e^-1 ≈ 0.092.
            return (k / c) * Math.Pow(x, k - 1) * Math.Exp(-Math.Pow(x, k));
        }

        // =============================================================
        //  工具
        // =============================================================

        private static int GetLastDataRow(ExcelInterop.Worksheet ws)
        {
            try
            {
                int maxRow = 1;
                for (int c = 1; c <= 5; c++)
                {
                    // Jumps up from the sheet's last row in each of columns A to E; the Value
                    // check skips a column whose jump lands on an empty top cell.
                    var lastCell = ws.Cells[ws.Rows.Count, c].End[ExcelInterop.XlDirection.xlUp];
                    if (lastCell.Value != null)
                    {
                        int row = lastCell.Row;
                        if (row > maxRow) maxRow = row;
                    }
                }
                return maxRow;
            }
            catch { return 1; }
        }

        private static double ToDouble(object value)
        {
            if (value == null) return 0;
            if (value is double d) return d;
            // Text is parsed with the current culture; unparseable values become 0, which
            // ComputeAep treats as invalid.
            if (double.TryParse(value.ToString(), out double r)) return r;
            return 0;
        }
    }
}
