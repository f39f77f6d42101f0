/*
 * Drives worksheet features through the ribbon and the add-in's entry points. xUnit builds a new
 * instance per test, so each test starts its own AddInHost and workbook, and Dispose shuts it
 * down. Input files are written to a per-instance temporary directory. Dialogs are answered
 * through AddInHost.AnswerMessageBox or AnswerOpenFileDialog, which are set up before the action
 * that raises them; their Result is read afterwards. Tests then check cell values, formulas,
 * formats, sheet names and visibility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using WinForms = System.Windows.Forms;

namespace EltaVex.Tests
{
    /// <summary>工作表功能：模板按钮、关闭/清空功能表、度分秒↔度、导入ERA5数据、导入WTG、选择功率曲线的写表、生成线路列表、风场发电量、发电单元</summary>
    public class WorksheetJobsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EltaVexSheets_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Started in the field initializer, so Excel and the ribbon are running before any test
        /// body.
        /// </summary>
        private readonly AddInHost _host = AddInHost.Start();

        public WorksheetJobsTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { _host.Dispose(); }

        #region 辅助

        private Excel.Application App => _host.App;
        private ETRibbon Ribbon => _host.Ribbon;
        private Excel.Workbook Wb => App.ActiveWorkbook;
        private Excel.Worksheet Active => (Excel.Worksheet)App.ActiveSheet;

        /// <summary>
        /// V returns the raw value, null for an empty cell; D converts it to double, where an empty
        /// cell gives 0.
        /// </summary>
        private static object V(Excel.Worksheet ws, string cell) => ws.Range[cell].Value;
        private static double D(Excel.Worksheet ws, string cell) => Convert.ToDouble(ws.Range[cell].Value);

        private List<string> SheetNames() => Wb.Worksheets.Cast<Excel.Worksheet>().Select(s => s.Name).ToList();

        private bool Visible(string name) => ((Excel.Worksheet)Wb.Worksheets[name]).Visible == Excel.XlSheetVisibility.xlSheetVisible;

        /// <summary>功能区上所有 Click 为 CommonButton_Click 的控件</summary>
        private List<RibbonControl> TemplateButtons()
        {
            // Template buttons are found by handler: the private Click field's invocation list
            // must contain CommonButton_Click. Each button's Tag holds its template sheet name.
            var click = typeof(RibbonControl).GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic);
            IEnumerable<RibbonControl> Walk(RibbonControl c)
            {
                yield return c;
                var items = c.GetType().GetProperty("Items")?.GetValue(c) as IEnumerable<RibbonControl>;
                foreach (var i in items ?? Enumerable.Empty<RibbonControl>())
                    foreach (var x in Walk(i)) yield return x;
            }
            return Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(Walk)
                .Where(c => (click.GetValue(c) as Delegate)?.GetInvocationList().Any(d => d.Method.Name == "CommonButton_Click") == true)
                .ToList();
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            // UTF-8 keeps the Chinese text and degree signs intact in the fixture files.
            File.WriteAllText(path, text, Encoding.UTF8);
            return path;
        }

        #endregion

        #region 模板表

        [Fact]
        public void 模板按钮_复制模板表并隐藏其余_再点显示已有表_无工作簿时提示()
        {
            var buttons = TemplateButtons();
            // The tags must list the cached template names in the same order.
            Assert.Equal(TemplateHelper.GetCachedTemplateNames(), buttons.Select(b => (string)b.Tag));
            Assert.Equal(28, buttons.Count);

            var tags = buttons.Select(b => (string)b.Tag).ToList();
            foreach (var b in buttons)
            {
                // Each click copies its template, activates it and hides every other template,
                // leaving exactly one template visible.
                b.PerformClick();
                Assert.Equal((string)b.Tag, Active.Name);
                Assert.Equal(new[] { (string)b.Tag }, SheetNames().Where(n => tags.Contains(n) && Visible(n)));
            }
            // 28 templates plus the original Sheet1 make 29 sheets.
            Assert.Equal(29, Wb.Worksheets.Count);
            Assert.Equal("风机型号", V((Excel.Worksheet)Wb.Worksheets["风机发电量"], "B2"));

            // kqmd is the 空气密度 template button; the count staying at 29 proves no second copy was
            // made.
            Ribbon.kqmd.PerformClick();   // 已有：显示，不再复制
            Assert.Equal("空气密度", Active.Name);
            Assert.True(Visible("空气密度"));
            Assert.Equal(29, Wb.Worksheets.Count);

            Wb.Close(false);
            // The answer is armed before the click because the prompt blocks; with no workbook
            // open, the click only prompts.
            var msg = AddInHost.AnswerMessageBox(WinForms.DialogResult.OK);
            Ribbon.kqmd.PerformClick();
            Assert.Contains("请先新建或打开一个工作簿", msg.Result);
        }

        [Fact]
        public void 关闭功能表_隐藏全部模板表()
        {
            Ribbon.kqmd.PerformClick();
            Ribbon.sBtnZcd.PerformClick();
            App.ScreenUpdating = false;   // 之前关闭的屏幕刷新应恢复为关闭
            Ribbon.btnClose.PerformClick();
            Assert.False(App.ScreenUpdating);
            Assert.False(Visible("空气密度"));
            Assert.False(Visible("中尺度"));
            // Sheet1 is not a template, so it stays visible and becomes the active sheet.
            Assert.True(Visible("Sheet1"));
            Assert.Equal("Sheet1", Active.Name);
        }

        [Fact]
        public void 清空功能表_确认后删除模板表_取消则保留()
        {
            Ribbon.kqmd.PerformClick();
            Ribbon.btnYear.PerformClick();
            Ribbon.btnClose.PerformClick();

            var msg = AddInHost.AnswerMessageBox(WinForms.DialogResult.No);
            // Answering No keeps both templates, though they are hidden, and the sheet order stays
            // as created.
            Ribbon.btnClean.PerformClick();
            Assert.Contains("确定要清空所有模板工作表吗", msg.Result);
            Assert.Equal(new[] { "Sheet1", "空气密度", "年变化" }, SheetNames());

            AddInHost.AnswerMessageBox(WinForms.DialogResult.Yes);
            App.ScreenUpdating = false;
            // Answering Yes deletes only the template sheets, and ScreenUpdating again returns to
            // the false it was set to.
            Ribbon.btnClean.PerformClick();
            Assert.Equal(new[] { "Sheet1" }, SheetNames());
            Assert.False(App.ScreenUpdating);
        }

        #endregion

        #region 度分秒↔度

        [Fact]
        public void 度分秒与度_选中单元格双向转换_格式错误提示()
        {
            var ws = Active;
            ws.Range["A1"].Value = "120°14′25″";
            ws.Range["A2"].Value = 30.5;
            // 0.99999999° is 59.9999994′. The remaining 0.9999994′ is 59.99996″, which rounds to
            // 60.0000 at four decimals, so it carries to 31°0′0.0000″.
            ws.Range["A3"].Value = 30.99999999;      // 秒数显示为 60.0000 时进位到分、度
            // From the stored value: 0.391234567° × 60 = 23.474074′, and 0.474074′ × 60 =
            // 28.4444″.
            ws.Range["A4"].Value = 116.391234567;    // 按存储值转换，不按显示的两位小数
            ws.Range["A4"].NumberFormat = "0.00";
            ws.Range["A1:A4"].Select();
            Ribbon.btnZuoBiaoZH.PerformClick();
            Assert.Equal(120 + 14 / 60.0 + 25 / 3600.0, D(ws, "A1"), 8);
            Assert.Equal("30°30′0.0000″", V(ws, "A2"));
            Assert.Equal("31°0′0.0000″", V(ws, "A3"));
            Assert.Equal("116°23′28.4444″", V(ws, "A4"));

            // Text that cannot be parsed raises a prompt and is left unchanged.
            ws.Range["B1"].Value = "东经120度";
            ws.Range["B1"].Select();
            var msg = AddInHost.AnswerMessageBox(WinForms.DialogResult.OK);
            Ribbon.btnZuoBiaoZH.PerformClick();
            Assert.Contains("请检查坐标格式", msg.Result);
            Assert.Equal("东经120度", V(ws, "B1"));
        }

        #endregion

        #region 导入ERA5数据

        /// <summary>ERA5CsvParser.WriteToTxt 写出的格式</summary>
        private static string Era5Txt(IEnumerable<string> rows) =>
            "ERA5 data downloaded from CDS on 2025-01-01 00:00:00\n\nData set ERA5\nUTC_offset: 8\n\n" +
            "Date/time\tDirection_100m [°]\tSpeed_100m [m/s]\n" + string.Join("\n", rows) + "\n";

        [Fact]
        public void 导入ERA5数据_年均_四个时段逐月_16向频率写入中尺度表()
        {
            // 2000~2021 共 22 年，每月一条：风速 = 年序号 + 月/10；风向绕正北
            double[] dirs = { 0, 360, 5, 355, 11.24, 11.25, 348.75, 348.74 };
            var rows = new List<string>();
            int i = 0;
            for (int y = 2000; y <= 2021; y++)
                for (int m = 1; m <= 12; m++)
                    rows.Add($"{y}-{m:00}-15 12:00:00\t{dirs[i++ % 8]:F6}\t{y - 1999 + m / 10.0:F6}");
            string path = Write("era5.txt", Era5Txt(rows));

            var user = Active;
            // The file dialog answer is armed before the call; its Result shows the dialog was
            // answered with the path.
            var dlg = AddInHost.AnswerOpenFileDialog(path);
            new ERA5().ProcessMesoData();
            Assert.True(dlg.Result);

            var ws = Active;
            Assert.Equal("中尺度", ws.Name);
            // The import writes to its own sheet, not to the sheet active when it started.
            Assert.Null(V(user, "A3"));
            // 年均风速：22 行
            Assert.Equal(2000, D(ws, "A3"));
            // 2000 averages 1 + (0.1 + … + 1.2)/12 = 1 + 0.65 = 1.65, and 2021 likewise gives
            // 22.65.
            Assert.Equal(1.65, D(ws, "B3"), 6);
            Assert.Equal(2021, D(ws, "A24"));
            Assert.Equal(22.65, D(ws, "B24"), 6);
            Assert.Null(V(ws, "A25"));
            // 逐月：30 年（全部 22 年）、近 20 年（2002~）、近 10 年（2012~）、近 5 年（2017~）
            Assert.Equal(11.5 + 0.1, D(ws, "L3"), 6);
            Assert.Equal(12.5 + 0.1, D(ws, "L4"), 6);
            Assert.Equal(17.5 + 0.1, D(ws, "L5"), 6);
            Assert.Equal(20 + 1.2, D(ws, "W6"), 6);
            // 16 向：0、360、5、355、11.24、348.75 归 N；11.25 归 NNE；348.74 归 NNW
            Assert.Equal(75, D(ws, "Z3"), 6);
            Assert.Equal(12.5, D(ws, "AA3"), 6);
            Assert.Equal(12.5, D(ws, "AG5"), 6);
            Assert.Equal(0, D(ws, "Z5"), 6);
        }

        #endregion

        #region 风机发电量：导入WTG、选择功率曲线

        private const string OneDensityWtg = @"<?xml version=""1.0"" encoding=""utf-8""?>
<WindTurbineGenerator Description=""EV-2000/121"" RotorDiameter=""121"" RatedPower=""2.0E+6"">
  <SuggestedHeights><Height>90</Height></SuggestedHeights>
  <PerformanceTable AirDensity=""1.225"">
    <StartStopStrategy LowSpeedCutIn=""3"" HighSpeedCutOut=""25""/>
    <DataTable>
      <DataPoint WindSpeed=""3"" PowerOutput=""50000"" ThrustCoEfficient=""0.85""/>
      <DataPoint WindSpeed=""5"" PowerOutput=""450000"" ThrustCoEfficient=""0.8""/>
      <DataPoint WindSpeed=""8"" PowerOutput=""1600000"" ThrustCoEfficient=""0.7""/>
      <DataPoint WindSpeed=""10"" PowerOutput=""2000000"" ThrustCoEfficient=""0.5""/>
      <DataPoint WindSpeed=""25"" PowerOutput=""2000000"" ThrustCoEfficient=""0.1""/>
    </DataTable>
  </PerformanceTable>
</WindTurbineGenerator>";

        [Fact]
        public void 导入WTG_单一空气密度_参数与曲线写入风机发电量表并填充公式()
        {
            string path = Write("one.wtg", OneDensityWtg);
            var user = Active;
            var dlg = AddInHost.AnswerOpenFileDialog(path);
            inputWTG.ImportWTG();
            Assert.True(dlg.Result);

            var ws = Active;
            Assert.Equal("风机发电量", ws.Name);
            Assert.Null(V(user, "C2"));
            Assert.Equal("EV-2000/121", V(ws, "C2"));
            // RatedPower 2.0E+6 W is written as 2, that is, in MW.
            Assert.Equal(new[] { 121, 2, 90, 1.225, 3, 25 }, new[] { "C3", "C4", "C5", "C6", "C7", "C8" }.Select(c => D(ws, c)));
            Assert.Equal(new double[] { 3, 5, 8, 10, 25 }, Enumerable.Range(3, 5).Select(r => D(ws, "F" + r)));
            Assert.Equal(2000000, D(ws, "G7"));
            // H、I 填到末行，J:L 为区间，填到末行前一行
            Assert.Equal("=IF($C$6>0,G7*$C$10/$C$6,0)", V(ws, "H7"));
            Assert.StartsWith("=IF(F7>0,", (string)V(ws, "I7"));
            Assert.Equal("=IF(J6>0,8760*K6*J6/1000000,0)", V(ws, "L6"));
            Assert.Null(V(ws, "J7"));

            // 逗号作小数点的区域设置下再导入：额定功率 2.0E+6 W 仍为 2 MW
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // Under de-DE the comma is the decimal separator, yet the file's dot decimals must
            // parse the same.
            try { dlg = AddInHost.AnswerOpenFileDialog(path); inputWTG.ImportWTG(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.True(dlg.Result);
            Assert.Equal(2, D(ws, "C4"));
        }

        [Fact]
        public void 选择功率曲线_写入机型与所选密度组曲线_再次写入替换旧曲线()
        {
            var wt = new WtgInfo { Model = "EV-3000", RotorDiameter = 140, RatedPower = 3, HubHeight = 100, CutInSpeed = 3, CutOutSpeed = 22 };
            var g = new DensityGroup { Density = 1.12, PowerCurve = new List<CurvePoint>() };
            // Points at 3, 4, 5 and 6 m/s land in rows 3 to 6, so G6 holds 6 × 100000.
            for (int v = 3; v <= 6; v++) g.PowerCurve.Add(new CurvePoint { WindSpeed = v, Value = v * 100000 });

            WtgCurveWriter.WriteToSheet(wt, g);
            var ws = Active;
            Assert.Equal("风机发电量", ws.Name);
            Assert.Equal(new object[] { "EV-3000", 140.0, 3.0, 100.0, 1.12, 3.0, 22.0 },
                new[] { "C2", "C3", "C4", "C5", "C6", "C7", "C8" }.Select(c => V(ws, c)));
            Assert.Equal(600000, D(ws, "G6"));
            Assert.Equal("=F6-F5", V(ws, "J5"));
            Assert.Null(V(ws, "J6"));

            // Dropping the 6 m/s point leaves rows 3 to 5, so the second write must clear the old
            // row 6 and the interval in J5.
            g.PowerCurve.RemoveAt(3);
            WtgCurveWriter.WriteToSheet(new WtgInfo { Model = "EV-2500" }, g);
            // The existing sheet is reused rather than copied again; unset fields such as
            // RotorDiameter come through as 0.
            Assert.Same(ws, Active);
            Assert.Equal(2, Wb.Worksheets.Count);
            Assert.Equal("EV-2500", V(ws, "C2"));
            Assert.Equal(0.0, V(ws, "C3"));
            Assert.Null(V(ws, "F6"));
            Assert.Null(V(ws, "H6"));
            Assert.Null(V(ws, "J5"));
            Assert.Equal("=F5-F4", V(ws, "J4"));
        }

        #endregion

        #region 集电线路

        [Fact]
        public void 生成线路列表_带分支的拓扑_线路与关联设备及公式()
        {
            Ribbon.sbtnJdxl.PerformClick();
            var ws = Active;
            // 升压站-1-2-3，2 向下接 4，4-5
            ws.Range["C1:I1"].Value = new object[] { "升压站", "-", 1, "-", 2, "-", 3 };
            ws.Range["G2"].Value = "|";
            ws.Range["G3:I3"].Value = new object[] { 4, "-", 5 };
            // Both settings are changed before the run so the test can see them returned to these
            // values afterwards.
            App.Calculation = Excel.XlCalculation.xlCalculationManual;   // 用户原有设置运行后恢复
            App.ScreenUpdating = false;

            new CreatXllb().GenerateLineList(ws);
            Assert.Equal(Excel.XlCalculation.xlCalculationManual, App.Calculation);
            Assert.False(App.ScreenUpdating);

            Assert.Equal(new object[] { "线路编号", "起点", "终点", "关联设备集合" }, new[] { "AB1", "AC1", "AD1", "AE1" }.Select(c => V(ws, c)));
            // 按列扫描：D1、F1、G2、H1、H3
            var lines = Enumerable.Range(2, 5).Select(r => $"{V(ws, "AB" + r)} {V(ws, "AC" + r)} {V(ws, "AD" + r)}").ToList();
            Assert.Equal(new[] { "J升压站-1 升压站 1", "J1-2 1 2", "J2-4 2 4", "J2-3 2 3", "J4-5 4 5" }, lines);
            // Device lists are sorted before comparing, so only their contents count. Each list
            // holds the equipment reached through the line; J2-4, for example, carries 4 and 5.
            string Set(int r) => string.Join(",", Convert.ToString(V(ws, "AE" + r)).Split(',').OrderBy(x => x));
            Assert.Equal(new[] { "1,2,3,4,5", "2,3,4,5", "4,5", "3", "5" }, Enumerable.Range(2, 5).Select(Set));
            Assert.Null(V(ws, "AB7"));
            // AF2:AH2 的公式填到末行
            Assert.Equal("=AF6*$AK$1", V(ws, "AG6"));
            Assert.StartsWith("=IF(AE6=", (string)V(ws, "AF6"));
            Assert.Null(V(ws, "AF7"));
            Assert.Equal("0.00", ws.Range["AG6"].NumberFormat);
        }

        [Fact]
        public void 生成线路列表_无连接符时提示完成拓扑图()
        {
            Ribbon.sbtnJdxl.PerformClick();
            var ws = Active;
            ws.Range["C1"].Value = "升压站";
            var msg = AddInHost.AnswerMessageBox(WinForms.DialogResult.OK);
            // A lone substation has no connector, so the generator prompts and writes no line.
            new CreatXllb().GenerateLineList(ws);
            Assert.Contains("需要完成拓扑图", msg.Result);
            Assert.Null(V(ws, "AB2"));
        }

        #endregion

        #region 风场发电量

        /// <summary>机型两个密度组：1.225 为恒定 1 MW，1.0 为恒定 2 MW（0~25 m/s，步长 0.5）</summary>
        private static string AddTurbine()
        {
            // The random suffix keeps names unique, because the turbine database persists across
            // tests in the run.
            string model = "EVT-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            int id = WtgDbService.AddTurbine(model, 2, 90, 121, 3, 25);
            foreach (var (density, power) in new[] { (1.225, 1e6), (1.0, 2e6) })
            {
                int gid = WtgDbService.AddDensityGroup(id, density);
                // 51 points cover 0 to 25 m/s in steps of 0.5 at constant power.
                WtgDbService.SavePowerCurve(gid, Enumerable.Range(0, 51).Select(i => new CurvePoint { WindSpeed = i * 0.5, Value = power }).ToList());
            }
            // Marks cached turbine data stale so the sheet reads the new model.
            FcfdlHelper.MarkCacheDirty();
            return model;
        }

        /// <summary>恒定功率 P 时的年发电量（MWh）：8760·P·∫₀²⁵ f(v)dv = 8760·P·(1 − e^−(25/c)^k)</summary>
        private static double Aep(double powerW, double k, double c) => 8760 * powerW * (1 - Math.Exp(-Math.Pow(25 / c, k))) / 1e6;

        [Fact]
        public void 风场发电量_取最接近密度组并按密度比修正_型号下拉列表()
        {
            string model = AddTurbine();
            Ribbon.btnFcfdl.PerformClick();
            var ws = Active;
            Assert.Equal("风场发电量", ws.Name);
            Assert.Contains(model, ws.Range["B2"].Validation.Formula1.Split(','));
            Assert.Equal(ws.Range["B2"].Validation.Formula1, ws.Range["B500"].Validation.Formula1);

            // Columns C and D hold 2 and 7, used as k and c in Aep. With k = 2 and c = 7, (25/7)²
            // ≈ 12.76, so the factor is nearly 1 and 1 MW yields about 8760 MWh.
            ws.Range["A2:E5"].Value = new object[,]
            {
                { "T01", model, 2, 7, 1.1 },    // 1.0 组：2 MW × 1.1/1.0
                { "T02", model, 2, 7, 1.2 },    // 1.225 组：1 MW × 1.2/1.225
                { "T03", "未知型号", 2, 7, 1.2 },
                { "T04", model, 0, 7, 1.2 },
            };
            // Density 1.1 is 0.1 from group 1.0 and 0.125 from group 1.225, so the 2 MW curve is
            // scaled by 1.1/1.0. Density 1.2 is nearer 1.225. The tolerance is 0.3% of the
            // unscaled energy.
            Assert.Equal(Aep(2e6 * 1.1, 2, 7), D(ws, "F2"), Aep(2e6, 2, 7) * 0.003);
            Assert.Equal(Aep(1e6 * 1.2 / 1.225, 2, 7), D(ws, "F3"), Aep(1e6, 2, 7) * 0.003);
            // An unknown model or a zero in C leaves F empty.
            Assert.Null(V(ws, "F4"));
            Assert.Null(V(ws, "F5"));

            // An exact density match gives a ratio of 1, so the 1 MW curve is used unscaled.
            ws.Range["E2"].Value = 1.225;
            Assert.Equal(Aep(1e6, 2, 7), D(ws, "F2"), Aep(1e6, 2, 7) * 0.003);

            // 型号列表超过 255 字符：写入隐藏的 Z 列，下拉列表引用该区域
            for (int i = 0; i < 3; i++) WtgDbService.AddTurbine(model + new string('X', 90) + i, 2, 90, 121, 3, 25);
            FcfdlHelper.MarkCacheDirty();
            FcfdlHelper.RefreshCurrentSheet();
            // Reads the Z column down to the first empty cell to learn how many names were
            // written.
            var names = Enumerable.Range(1, 500).Select(r => V(ws, "Z" + r)).TakeWhile(v => v != null).ToList();
            Assert.Equal($"=$Z$1:$Z${names.Count}", ws.Range["B2"].Validation.Formula1);
            Assert.Contains(model + new string('X', 90) + 2, names);
            Assert.True((bool)ws.Columns[26].Hidden);
        }

        #endregion

        #region 发电单元

        [Fact]
        public void 发电单元_选类型列显示按钮_新增类型_删除()
        {
            // Opens the power unit template sheet.
            Ribbon.btnFzxb.PerformClick();
            var ws = Active;
            ws.Range["G4"].Value = 580;
            ws.Range["G8"].Value = 10;

            ws.Range["G3"].Select();
            Assert.Equal("删除", V(ws, "G1"));
            Assert.Equal("新增类型", V(ws, "H3"));
            // The font check proves G1 is no longer white once the button text is cleared.
            ws.Range["A5"].Select();   // 移开：按钮清除，字体恢复自动颜色
            Assert.Null(V(ws, "G1"));
            Assert.NotEqual(Excel.XlRgbColor.rgbWhite, ws.Range["G1"].Font.Color);
            ws.Range["G3"].Select();

            // Afterwards 580 from G4 sits in H4, the label 方阵类型 appears in both columns, G6
            // outside the input rows keeps its content, and 直流侧容量 moves one column right to I14.
            ws.Range["H3"].Select();   // 新增：复制 G 列插入其前，清空输入行
            Assert.Equal("方阵类型", V(ws, "G3"));
            Assert.Equal("方阵类型", V(ws, "H3"));
            Assert.Null(V(ws, "G4"));
            Assert.Null(V(ws, "G8"));
            Assert.Equal(580, D(ws, "H4"));
            Assert.NotNull(V(ws, "G6"));
            Assert.Equal("直流侧容量", V(ws, "I14"));
            // After the insert the add button follows to I3, and H1 stays empty, since only the
            // selected column gets the delete label.
            Assert.Equal("删除", V(ws, "G1"));   // 选区回到点击前的 G3，按钮随之显示
            Assert.Equal("新增类型", V(ws, "I3"));
            Assert.Null(V(ws, "H1"));

            // The original column returns to G, so 580 is back in G4 and 直流侧容量 in H14.
            ws.Range["G1"].Select();   // 删除新插入的 G 列
            Assert.Equal("直流侧容量", V(ws, "H14"));
            Assert.Equal(580, D(ws, "G4"));
            Assert.Equal("方阵类型", V(ws, "G3"));
            Assert.Equal("删除", V(ws, "G1"));   // 选区仍在 G3
            Assert.Equal("新增类型", V(ws, "H3"));

            // Selecting G3 and then H3 repeats the add click, so the insert is attempted on the
            // protected sheet.
            ws.Protect();              // 受保护的表上插入列失败：事件、计算方式与屏幕刷新仍须恢复
            ws.Range["G3"].Select();
            ws.Range["H3"].Select();
            Assert.True(App.EnableEvents && App.ScreenUpdating);
            Assert.Equal(Excel.XlCalculation.xlCalculationAutomatic, App.Calculation);
        }

        #endregion
    }
}
