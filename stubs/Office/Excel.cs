// 替身：Microsoft.Office.Interop.Excel（Excel 主互操作程序集）。仅含本插件用到的成员，工作于内存工作簿。
// 与真实 PIA 同形：返回 object 的成员给 dynamic，带参属性（Range[...]、Resize[...]、End[...]）给带索引器的对象；
// 事件按 Excel 的时机引发（Activate、EnableEvents 为真时的单元格写入、Select）。公式按文本保存，不计算。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using HarmonyLib;

namespace Microsoft.Office.Interop.Excel
{
    #region 枚举与委托
    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
    public enum XlCutCopyMode { xlCopy = 1, xlCut = 2 }
    public enum XlAutoFillType { xlFillDefault = 0, xlFillCopy = 1 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlVAlign { xlVAlignCenter = -4108 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlThin = 2 }
    public enum XlRgbColor { rgbBlack = 0, rgbRed = 255, rgbLightGreen = 9498256, rgbWhite = 16777215 }
    public enum XlColorIndex { xlColorIndexNone = -4142, xlColorIndexAutomatic = -4105 }
    public enum XlDVType { xlValidateList = 3 }
    public enum XlDVAlertStyle { xlValidAlertStop = 1 }

    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    #endregion

    #region Application
    /// <summary>Excel 应用程序。也是宿主交给外接程序的服务提供者（GetService(typeof(Application)) 返回自身）</summary>
    public class Application : IServiceProvider
    {
        static Application()
        {
            // 本替身的对象与 Excel 的 COM 对象一样可由 Marshal.ReleaseComObject 释放
            new Harmony("Microsoft.Office.StandIn").Patch(
                AccessTools.Method(typeof(Marshal), nameof(Marshal.ReleaseComObject)),
                prefix: new HarmonyMethod(typeof(Application), nameof(ReleasePrefix)));
        }

        private static bool ReleasePrefix(object __0, ref int __result)
        {
            if (__0 == null || __0.GetType().Assembly != typeof(Application).Assembly) return true;
            __result = 0;
            return false;
        }

        public Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public dynamic Selection => ActiveWorkbook?.ActiveSheet?.SelectionRange;
        /// <summary>
        /// ScreenUpdating, DisplayAlerts and Calculation are only stored in this stub and nothing
        /// reads them. In Excel they stop screen redraws, hide prompts and set the recalculation
        /// mode.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        /// <summary>状态栏文字；设为 false 恢复默认</summary>
        public dynamic StatusBar { get; set; } = false;
        public bool DisplayAlerts { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public bool EnableEvents { get; set; } = true;
        public XlCutCopyMode CutCopyMode { get; set; }
        /// <summary>主窗口句柄（宿主设置）</summary>
        public int Hwnd { get; set; }

        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        /// <summary>Quit 被调用（宿主据此关闭）</summary>
        public event EventHandler QuitRequested;

        public Range Union(Range Arg1, Range Arg2, params Range[] Args) =>
            new Range(Arg1.Worksheet, new[] { Arg1, Arg2 }.Concat(Args).SelectMany(r => r.Areas).ToList(), RangeKind.Cells);

        /// <summary>
        /// Quit here only raises QuitRequested and keeps the workbooks in memory, whereas Excel's
        /// Quit closes the application.
        /// </summary>
        public void Quit() => QuitRequested?.Invoke(this, EventArgs.Empty);

        object IServiceProvider.GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        internal Range Clipboard;

        internal void RaiseSheetActivate(Worksheet ws) { if (EnableEvents) SheetActivate?.Invoke(ws); }
        internal void RaiseSheetDeactivate(Worksheet ws) { if (EnableEvents && ws != null) SheetDeactivate?.Invoke(ws); }
        internal void RaiseSheetChange(Range target) { if (EnableEvents) SheetChange?.Invoke(target.Worksheet, target); }
        internal void RaiseSelectionChange(Range target) { if (EnableEvents) SheetSelectionChange?.Invoke(target.Worksheet, target); }

        /// <summary>工作簿关闭或窗口隐藏后，激活另一个窗口可见的工作簿</summary>
        internal void ActivateOtherWorkbook(Workbook except) =>
            ActiveWorkbook = Workbooks.List.LastOrDefault(w => w != except && w.Windows[0].Visible);
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _app;
        internal readonly List<Workbook> List = new List<Workbook>();
        private int _newCount;

        internal Workbooks(Application app) { _app = app; }

        public int Count => List.Count;
        /// <summary>
        /// A name must match with exact case here, and a missing one throws
        /// InvalidOperationException. Excel matches workbook names regardless of case and raises a
        /// COM error instead.
        /// </summary>
        public Workbook this[object Index] => Index is string s ? List.First(w => w.Name == s) : List[Convert.ToInt32(Index) - 1];

        /// <summary>新建工作簿（一张 Sheet1）并激活</summary>
        public Workbook Add(object Template = null)
        {
            var wb = new Workbook(_app, "工作簿" + (++_newCount));
            wb.Worksheets.List.Add(new Worksheet(wb, "Sheet1"));
            return Activate(wb);
        }

        /// <summary>打开 .xlsx：值与公式全部读入内存（之后文件可删除），并激活</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
            => Activate(XlsxReader.Read(_app, Filename));

        private Workbook Activate(Workbook wb)
        {
            List.Add(wb);
            _app.ActiveWorkbook = wb;
            return wb;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }
    #endregion

    #region Workbook / Window / Sheets
    public class Workbook
    {
        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
            Windows = new[] { new Window(this) };
        }

        public Application Application { get; }
        public string Name { get; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Window[] Windows { get; }
        public bool Saved { get; set; } = true;

        internal Worksheet ActiveSheet
        {
            get => _active ?? Worksheets.List.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible);
            set => _active = value;
        }
        private Worksheet _active;

        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is written to disk, whereas Excel saves
        /// the workbook when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Application.Workbooks.List.Remove(this);
            if (Application.ActiveWorkbook == this) Application.ActivateOtherWorkbook(this);
        }

        /// <summary>活动表被隐藏或删除时，激活其后（或其前）的可见表</summary>
        internal void ActivateNext(Worksheet from)
        {
            if (Application.ActiveWorkbook == this) Application.RaiseSheetDeactivate(from);
            int i = Worksheets.List.IndexOf(from);
            var next = Worksheets.List.Skip(i + 1).Concat(Worksheets.List.Take(i).Reverse())
                .FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible);
            _active = next;
            if (next != null && Application.ActiveWorkbook == this) Application.RaiseSheetActivate(next);
        }
    }

    public class Window
    {
        private readonly Workbook _wb;
        private bool _visible = true;
        internal Window(Workbook wb) { _wb = wb; }

        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                if (!value && _wb.Application.ActiveWorkbook == _wb) _wb.Application.ActivateOtherWorkbook(_wb);
            }
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _wb;
        internal readonly List<Worksheet> List = new List<Worksheet>();
        internal Sheets(Workbook wb) { _wb = wb; }

        public int Count => List.Count;

        /// <summary>按名称（不分大小写）或从 1 起的序号；不存在时与 Excel 一样抛出</summary>
        public dynamic this[object Index]
        {
            get
            {
                var ws = Index is string s
                    ? List.FirstOrDefault(w => string.Equals(w.Name, s, StringComparison.OrdinalIgnoreCase))
                    : List.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return ws ?? throw new COMException("下标越界", unchecked((int)0x8002000B));
            }
        }

        /// <summary>新建工作表（默认在活动表之前）并激活</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int n = 1;
            while (List.Any(w => w.Name == "Sheet" + n)) n++;
            var ws = new Worksheet(_wb, "Sheet" + n);
            List.Insert(After is Worksheet a ? List.IndexOf(a) + 1 : List.IndexOf((Before as Worksheet) ?? _wb.ActiveSheet), ws);
            ws.Activate();
            return ws;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }
    #endregion

    #region Worksheet
    public class Worksheet
    {
        internal const int MaxRows = 1048576, MaxCols = 16384;
        internal readonly Dictionary<(int r, int c), object> Data = new Dictionary<(int r, int c), object>();
        internal readonly List<(Area area, string key, object value)> Formats = new List<(Area, string, object)>();
        internal readonly Dictionary<(int r, int c), string> ValidationLists = new Dictionary<(int r, int c), string>();
        internal Range SelectionRange;
        private XlSheetVisibility _visible = XlSheetVisibility.xlSheetVisible;

        internal Worksheet(Workbook wb, string name)
        {
            Parent = wb;
            Name = name;
            SelectionRange = new Range(this, new Area(1, 1, 1, 1));
        }

        public Workbook Parent { get; private set; }
        public Application Application => Parent.Application;
        public string Name { get; set; }
        public bool ProtectContents { get; internal set; }

        public XlSheetVisibility Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                if (value != XlSheetVisibility.xlSheetVisible && Parent.ActiveSheet == this) Parent.ActivateNext(this);
            }
        }

        /// <summary>
        /// The password is not kept, so Unprotect succeeds with any password, whereas Excel raises
        /// an error when the password is wrong.
        /// </summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null)
            => ProtectContents = Contents == null || Convert.ToBoolean(Contents);
        public void Unprotect(object Password = null) => ProtectContents = false;

        public RangeIndexer Range => new RangeIndexer((a, b) =>
        {
            var r1 = ToRange(a);
            if (b == null) return r1;
            var r2 = ToRange(b).Areas.Last();
            return new Range(this, new Area(r1.Row, r1.Column, r2.R2, r2.C2));
        });
        public Range Cells => new Range(this, Area.Sheet, RangeKind.Cells);
        public Range Rows => new Range(this, Area.Sheet, RangeKind.Rows);
        public Range Columns => new Range(this, Area.Sheet, RangeKind.Columns);

        public void Activate()
        {
            if (Application.ActiveWorkbook == Parent && Parent.ActiveSheet == this) return;
            if (Application.ActiveWorkbook == Parent) Application.RaiseSheetDeactivate(Parent.ActiveSheet);
            Application.ActiveWorkbook = Parent;
            Parent.ActiveSheet = this;
            Application.RaiseSheetActivate(this);
        }

        /// <summary>
        /// No confirmation is asked here even with DisplayAlerts true, whereas Excel asks before
        /// deleting a sheet.
        /// </summary>
        public void Delete()
        {
            if (!Parent.Worksheets.List.Any(s => s != this && s.Visible == XlSheetVisibility.xlSheetVisible))
                throw new COMException("工作簿至少应含有一张可见工作表");
            if (Parent.ActiveSheet == this) Parent.ActivateNext(this);
            Parent.Worksheets.List.Remove(this);
        }

        /// <summary>复制到 Before/After 所在工作簿的该位置，副本成为活动表</summary>
        public void Copy(object Before = null, object After = null)
        {
            var anchor = (Worksheet)(After ?? Before);
            var wb = anchor.Parent;
            string name = Name;
            for (int n = 2; wb.Worksheets.List.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
                name = $"{Name} ({n})";
            var copy = new Worksheet(wb, name) { ProtectContents = ProtectContents, _visible = _visible };
            foreach (var kv in Data) copy.Data[kv.Key] = kv.Value;
            foreach (var kv in ValidationLists) copy.ValidationLists[kv.Key] = kv.Value;
            copy.Formats.AddRange(Formats);
            wb.Worksheets.List.Insert(wb.Worksheets.List.IndexOf(anchor) + (After != null ? 1 : 0), copy);
            copy.Activate();
        }

        #region 内部
        internal object Get(int r, int c) => Data.TryGetValue((r, c), out var v) ? v : null;

        /// <summary>按 Excel 的规则存值：空串即清空；数值一律为 double；能解析为数的文本（非文本格式单元格）存为数</summary>
        internal void Put(int r, int c, object v)
        {
            if (v is string s)
            {
                if (s.Length == 0) v = null;
                else if (!s.StartsWith("=") && !"@".Equals(GetFormat(r, c, "NumberFormat"))
                    && double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double d)
                    && !double.IsNaN(d) && !double.IsInfinity(d)) v = d;
            }
            else if (v is int || v is long || v is short || v is byte || v is float || v is decimal || v is uint) v = Convert.ToDouble(v);
            if (v == null) Data.Remove((r, c)); else Data[(r, c)] = v;
        }

        internal object GetFormat(int r, int c, string key)
        {
            for (int i = Formats.Count - 1; i >= 0; i--)
            {
                var f = Formats[i];
                if (f.area.Contains(r, c) && (f.key == key || f.key == "*")) return f.value;
            }
            return null;
        }

        internal Range ToRange(object x) => x as Range ?? new Range(this, Area.Parse((string)x));


        /// <summary>Ctrl+方向键：在数据块内走到块尾，否则走到下一个非空单元格或表边</summary>
        internal Range End(int row, int col, XlDirection d)
        {
            int dr = d == XlDirection.xlUp ? -1 : d == XlDirection.xlDown ? 1 : 0;
            int dc = d == XlDirection.xlToLeft ? -1 : d == XlDirection.xlToRight ? 1 : 0;
            var filled = new HashSet<int>(Data.Keys.Where(k => dr != 0 ? k.c == col : k.r == row).Select(k => dr != 0 ? k.r : k.c));
            int pos = dr != 0 ? row : col, step = dr + dc, max = dr != 0 ? MaxRows : MaxCols;
            if (filled.Contains(pos) && filled.Contains(pos + step))
                while (filled.Contains(pos + step)) pos += step;
            else
            {
                var ahead = filled.Where(p => (p - pos) * step > 0).ToList();
                pos = ahead.Count == 0 ? (step > 0 ? max : 1) : (step > 0 ? ahead.Min() : ahead.Max());
            }
            return dr != 0 ? new Range(this, new Area(pos, col, pos, col)) : new Range(this, new Area(row, pos, row, pos));
        }

        /// <summary>移动整列：from 列起的数据、格式与有效性右移 n 列（n 为负则左移，盖掉被删的列）</summary>
        internal void ShiftColumns(int from, int n)
        {
            Shift(Data, from, n);
            Shift(ValidationLists, from, n);
            for (int i = 0; i < Formats.Count; i++)
            {
                var f = Formats[i];
                if (f.area.C1 >= from) Formats[i] = (new Area(f.area.R1, f.area.C1 + n, f.area.R2, f.area.C2 + n), f.key, f.value);
            }
        }

        private static void Shift<T>(Dictionary<(int r, int c), T> d, int from, int n)
        {
            var moved = d.Where(kv => kv.Key.c >= from + Math.Min(n, 0)).ToList();
            foreach (var kv in moved) d.Remove(kv.Key);
            foreach (var kv in moved) if (kv.Key.c >= from) d[(kv.Key.r, kv.Key.c + n)] = kv.Value;
        }
        #endregion
    }
    #endregion

    #region Range
    internal enum RangeKind { Cells, Rows, Columns }

    /// <summary>矩形区域（行列从 1 起）</summary>
    internal struct Area
    {
        public readonly int R1, C1, R2, C2;
        public Area(int r1, int c1, int r2, int c2) { R1 = Math.Min(r1, r2); C1 = Math.Min(c1, c2); R2 = Math.Max(r1, r2); C2 = Math.Max(c1, c2); }
        public static Area Sheet => new Area(1, 1, Worksheet.MaxRows, Worksheet.MaxCols);
        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;

        private static readonly Regex A1 = new Regex(@"^\$?([A-Z]*)\$?(\d*)$", RegexOptions.IgnoreCase);

        /// <summary>"A1"、"A1:B2"、"AB:AH"、"1:3"</summary>
        public static Area Parse(string address)
        {
            var parts = address.Split(':');
            var a = A1.Match(parts[0].Trim());
            var b = A1.Match(parts[parts.Length - 1].Trim());
            int r1 = a.Groups[2].Length > 0 ? int.Parse(a.Groups[2].Value) : 1;
            int c1 = a.Groups[1].Length > 0 ? ColumnNumber(a.Groups[1].Value) : 1;
            int r2 = b.Groups[2].Length > 0 ? int.Parse(b.Groups[2].Value) : (a.Groups[2].Length > 0 && parts.Length == 1 ? r1 : Worksheet.MaxRows);
            int c2 = b.Groups[1].Length > 0 ? ColumnNumber(b.Groups[1].Value) : Worksheet.MaxCols;
            return new Area(r1, c1, r2, c2);
        }

        public static int ColumnNumber(string letters) =>
            letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

        public static string ColumnLetters(int col)
        {
            string s = "";
            for (; col > 0; col = (col - 1) / 26) s = (char)('A' + (col - 1) % 26) + s;
            return s;
        }
    }

    /// <summary>带参属性（Range[...]、Resize[...]、End[...]）的形状：一个或两个参数的索引器</summary>
    public class RangeIndexer
    {
        private readonly Func<object, object, Range> _get;
        internal RangeIndexer(Func<object, object, Range> get) { _get = get; }
        public Range this[object Arg1] => _get(Arg1, null);
        public Range this[object Arg1, object Arg2] => _get(Arg1, Arg2);
    }

    public class Range : IEnumerable
    {
        internal readonly List<Area> Areas;
        private readonly RangeKind _kind;

        internal Range(Worksheet ws, List<Area> areas, RangeKind kind) { Worksheet = ws; Areas = areas; _kind = kind; }
        internal Range(Worksheet ws, Area area, RangeKind kind = RangeKind.Cells) : this(ws, new List<Area> { area }, kind) { }

        private Area A => Areas[0];

        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        public int Row => A.R1;
        public int Column => A.C1;
        public int Count => (int)Areas.Sum(a => _kind == RangeKind.Rows ? a.Rows : _kind == RangeKind.Columns ? a.Cols : (long)a.Rows * a.Cols);
        public Range Rows => new Range(Worksheet, Areas, RangeKind.Rows);
        public Range Columns => new Range(Worksheet, Areas, RangeKind.Columns);
        public Range Cells => new Range(Worksheet, Areas, RangeKind.Cells);

        /// <summary>默认成员：[行, 列]（相对左上角，列可为字母）；单参数时为第 n 行/列/单元格。赋值即写 Value</summary>
        public dynamic this[object RowIndex] { get => At(RowIndex, null); set => At(RowIndex, null).Value = value; }
        public dynamic this[object RowIndex, object ColumnIndex] { get => At(RowIndex, ColumnIndex); set => At(RowIndex, ColumnIndex).Value = value; }

        private Range At(object row, object col)
        {
            if (col == null)
            {
                if (_kind == RangeKind.Columns)
                {
                    int c = row is string s ? Area.ColumnNumber(s) : A.C1 + Convert.ToInt32(row) - 1;
                    return new Range(Worksheet, new Area(A.R1, c, A.R2, c), RangeKind.Columns);
                }
                int i = Convert.ToInt32(row) - 1;
                if (_kind == RangeKind.Rows) return new Range(Worksheet, new Area(A.R1 + i, A.C1, A.R1 + i, A.C2), RangeKind.Rows);
                return Cell(A.R1 + i / A.Cols, A.C1 + i % A.Cols);
            }
            int cc = col is string letters ? Area.ColumnNumber(letters) : Convert.ToInt32(col);
            return Cell(A.R1 + Convert.ToInt32(row) - 1, A.C1 + cc - 1);
        }

        private Range Cell(int r, int c) => new Range(Worksheet, new Area(r, c, r, c));

        public RangeIndexer Resize => new RangeIndexer((rows, cols) => new Range(Worksheet,
            new Area(A.R1, A.C1, A.R1 + (rows == null ? A.Rows : Convert.ToInt32(rows)) - 1, A.C1 + (cols == null ? A.Cols : Convert.ToInt32(cols)) - 1)));

        public RangeIndexer End => new RangeIndexer((d, _) => Worksheet.End(A.R1, A.C1, (XlDirection)d));

        #region 值
        /// <summary>单个单元格为其值；多个单元格为从 1 起的 object[,]</summary>
        public dynamic Value { get => GetValue(); set => SetValue(value); }
        public dynamic Value2 { get => GetValue(); set => SetValue(value); }

        /// <summary>显示文本（按数字格式）</summary>
        public dynamic Text
        {
            get
            {
                object v = Worksheet.Get(A.R1, A.C1);
                if (!(v is double d)) return Convert.ToString(v);
                string nf = Worksheet.GetFormat(A.R1, A.C1, "NumberFormat") as string;
                return nf == null || nf == "General" || nf == "@" ? d.ToString("G10") : d.ToString(nf);
            }
        }

        private object GetValue()
        {
            if (A.Rows == 1 && A.Cols == 1) return Worksheet.Get(A.R1, A.C1);
            var arr = (object[,])Array.CreateInstance(typeof(object), new[] { A.Rows, A.Cols }, new[] { 1, 1 });
            foreach (var kv in Worksheet.Data)
                if (A.Contains(kv.Key.r, kv.Key.c)) arr[kv.Key.r - A.R1 + 1, kv.Key.c - A.C1 + 1] = kv.Value;
            return arr;
        }

        /// <summary>二维数组（任意下界）按位置写入，超出部分为 #N/A；一维数组写入每一行；单值写入每个单元格</summary>
        private void SetValue(object v)
        {
            foreach (var a in Areas)
            {
                if (v is Array arr)
                {
                    bool two = arr.Rank == 2;
                    int rows = two ? arr.GetLength(0) : 1, cols = arr.GetLength(two ? 1 : 0);
                    for (int r = 0; r < a.Rows; r++)
                        for (int c = 0; c < a.Cols; c++)
                            Worksheet.Put(a.R1 + r, a.C1 + c, (two ? r < rows : true) && c < cols
                                ? (two ? arr.GetValue(arr.GetLowerBound(0) + r, arr.GetLowerBound(1) + c) : arr.GetValue(arr.GetLowerBound(0) + c))
                                : "#N/A");
                }
                else if (v == null || "".Equals(v)) Clear(a);
                else
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) Worksheet.Put(r, c, v);
            }
            Application.RaiseSheetChange(this);
        }

        private void Clear(Area a)
        {
            foreach (var k in Worksheet.Data.Keys.Where(k => a.Contains(k.r, k.c)).ToList()) Worksheet.Data.Remove(k);
        }

        public object ClearContents()
        {
            Areas.ForEach(Clear);
            Application.RaiseSheetChange(this);
            return true;
        }

        public object ClearFormats()
        {
            foreach (var a in Areas) Worksheet.Formats.Add((a, "*", null));
            return true;
        }
        #endregion

        #region 操作
        /// <summary>
        /// The sheet need not be active here, whereas Excel fails to select a range on a sheet that
        /// is not active.
        /// </summary>
        public object Select()
        {
            Worksheet.SelectionRange = this;
            Application.RaiseSelectionChange(this);
            return true;
        }

        /// <summary>整列删除：右侧各列左移</summary>
        public object Delete()
        {
            Worksheet.ShiftColumns(A.C2 + 1, -A.Cols);
            Application.RaiseSheetChange(this);
            return true;
        }

        /// <summary>无目标时复制到剪贴板（复制模式）</summary>
        public object Copy(object Destination = null)
        {
            var snap = new Worksheet(Worksheet.Parent, "");
            foreach (var kv in Worksheet.Data) if (A.Contains(kv.Key.r, kv.Key.c)) snap.Data[kv.Key] = kv.Value;
            Application.Clipboard = new Range(snap, A);
            Application.CutCopyMode = XlCutCopyMode.xlCopy;
            return true;
        }

        /// <summary>整列插入：本列起右移；剪贴板有复制的列时插入其内容（公式中相对引用随位置平移）</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            if (Worksheet.ProtectContents) throw new COMException("Range 类的 Insert 方法无效（工作表受保护）");
            Worksheet.ShiftColumns(A.C1, A.Cols);
            var clip = Application.Clipboard;
            if (clip != null && Application.CutCopyMode == XlCutCopyMode.xlCopy)
            {
                var s = clip.A;
                foreach (var kv in clip.Worksheet.Data)
                    Worksheet.Put(kv.Key.r - s.R1 + A.R1, kv.Key.c - s.C1 + A.C1, Formula.Shift(kv.Value, 0, A.C1 - s.C1));
            }
            Application.RaiseSheetChange(this);
            return true;
        }

        /// <summary>以本区域为样板填充目标区域；公式中的相对引用按偏移平移（按文本，不计算）</summary>
        public object AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault)
        {
            var d = Destination.A;
            int Mod(int x, int m) => ((x % m) + m) % m;
            for (int r = d.R1; r <= d.R2; r++)
                for (int c = d.C1; c <= d.C2; c++)
                {
                    int sr = A.R1 + Mod(r - A.R1, A.Rows), sc = A.C1 + Mod(c - A.C1, A.Cols);
                    Worksheet.Put(r, c, Formula.Shift(Worksheet.Get(sr, sc), r - sr, c - sc));
                }
            Application.RaiseSheetChange(Destination);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in Areas)
            {
                if (_kind == RangeKind.Columns)
                    for (int c = a.C1; c <= a.C2; c++) yield return new Range(Worksheet, new Area(a.R1, c, a.R2, c), RangeKind.Columns);
                else if (_kind == RangeKind.Rows)
                    for (int r = a.R1; r <= a.R2; r++) yield return new Range(Worksheet, new Area(r, a.C1, r, a.C2), RangeKind.Rows);
                else
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) yield return Cell(r, c);
            }
        }
        #endregion

        #region 格式（记录于工作表，读取取最后一次设置）
        internal object GetFormat(string key) => Worksheet.GetFormat(A.R1, A.C1, key);
        internal void SetFormat(string key, object value) { foreach (var a in Areas) Worksheet.Formats.Add((a, key, value)); }

        public object NumberFormat { get => GetFormat("NumberFormat") ?? "General"; set => SetFormat("NumberFormat", value); }
        public object HorizontalAlignment { get => GetFormat("HorizontalAlignment"); set => SetFormat("HorizontalAlignment", value); }
        public object VerticalAlignment { get => GetFormat("VerticalAlignment"); set => SetFormat("VerticalAlignment", value); }
        public object RowHeight { get => GetFormat("RowHeight"); set => SetFormat("RowHeight", value); }
        public object Hidden { get => GetFormat("Hidden") ?? false; set => SetFormat("Hidden", value); }
        public Font Font => new Font(this);
        public Interior Interior => new Interior(this);
        public Borders Borders => new Borders(this);
        public Validation Validation => new Validation(this);
        /// <summary>
        /// AutoFit does nothing in this stub, whereas Excel resizes the rows or columns to fit
        /// their contents.
        /// </summary>
        public object AutoFit() => true;
        #endregion
    }

    public class Font
    {
        private readonly Range _r;
        internal Font(Range r) { _r = r; }
        public object Name { get => _r.GetFormat("Font.Name"); set => _r.SetFormat("Font.Name", value); }
        public object Size { get => _r.GetFormat("Font.Size"); set => _r.SetFormat("Font.Size", value); }
        public object Bold { get => _r.GetFormat("Font.Bold") ?? false; set => _r.SetFormat("Font.Bold", value); }
        public object Color { get => _r.GetFormat("Font.Color"); set => _r.SetFormat("Font.Color", value); }
        /// <summary>设为 xlColorIndexAutomatic 即恢复自动字体颜色</summary>
        public object ColorIndex { get => _r.GetFormat("Font.ColorIndex"); set { _r.SetFormat("Font.ColorIndex", value); _r.SetFormat("Font.Color", null); } }
    }

    public class Interior
    {
        private readonly Range _r;
        internal Interior(Range r) { _r = r; }
        public object Color { get => _r.GetFormat("Interior.Color"); set => _r.SetFormat("Interior.Color", value); }
        /// <summary>设为 xlColorIndexNone 即去掉填充色</summary>
        public object ColorIndex { get => _r.GetFormat("Interior.ColorIndex"); set { _r.SetFormat("Interior.ColorIndex", value); _r.SetFormat("Interior.Color", null); } }
    }

    public class Borders
    {
        private readonly Range _r;
        internal Borders(Range r) { _r = r; }
        public object LineStyle { get => _r.GetFormat("Borders.LineStyle"); set => _r.SetFormat("Borders.LineStyle", value); }
        public object Weight { get => _r.GetFormat("Borders.Weight"); set => _r.SetFormat("Borders.Weight", value); }
    }

    /// <summary>数据有效性：序列的来源（Formula1）按单元格保存</summary>
    public class Validation
    {
        private readonly Range _r;
        internal Validation(Range r) { _r = r; }

        public string Formula1 => _r.Worksheet.ValidationLists.TryGetValue((_r.Row, _r.Column), out var f) ? f : null;

        /// <summary>
        /// An existing rule is overwritten here, and Type, AlertStyle, Operator and Formula2 are
        /// ignored. Excel instead raises an error when the range already has validation.
        /// </summary>
        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            // 与 Excel 相同：逗号分隔的列表最长 255 个字符
            string f1 = Convert.ToString(Formula1);
            if (!f1.StartsWith("=") && f1.Length > 255) throw new COMException("应用程序定义或对象定义错误");
            foreach (var a in _r.Areas)
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++) _r.Worksheet.ValidationLists[(r, c)] = Convert.ToString(Formula1);
        }

        public void Delete()
        {
            foreach (var k in _r.Worksheet.ValidationLists.Keys.Where(k => _r.Areas.Any(a => a.Contains(k.r, k.c))).ToList())
                _r.Worksheet.ValidationLists.Remove(k);
        }
    }
    #endregion

    /// <summary>公式文本中 A1 引用的平移（$ 锁定的行/列不动，引号内文字不动）</summary>
    internal static class Formula
    {
        private static readonly Regex Ref = new Regex(
            "\"[^\"]*\"|(?<![A-Za-z0-9_.$])(\\$?)([A-Z]{1,3})(\\$?)([0-9]+)(?![A-Za-z0-9_(])");

        internal static object Shift(object value, int dr, int dc)
        {
            if (!(value is string f) || !f.StartsWith("=") || (dr == 0 && dc == 0)) return value;
            return Ref.Replace(f, m =>
            {
                if (!m.Groups[2].Success) return m.Value;
                int col = Area.ColumnNumber(m.Groups[2].Value), row = int.Parse(m.Groups[4].Value);
                if (m.Groups[1].Length == 0) col += dc;
                if (m.Groups[3].Length == 0) row += dr;
                return m.Groups[1].Value + Area.ColumnLetters(col) + m.Groups[3].Value + row;
            });
        }
    }
}
