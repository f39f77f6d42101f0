/*
 * Drives the add-in's worksheet behaviour through a live Excel host, then reads cell values back
 * to check the results. Ribbon clicks, helper classes and sheet events do the work. Each test gets
 * its own host, because xUnit builds a new class instance per test and Dispose closes it. Message
 * boxes and open-file dialogs are answered by responders that must be registered before the action
 * that shows them, and their captured results are read afterwards. The tests cover DMS parsing,
 * ERA5 record rejection and multi-year averages, line-list regeneration, recalculation on
 * activation, and button placement on selection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using WinForms = System.Windows.Forms;

namespace EltaVex.Tests
{
    /// <summary>工作表功能所依的规则与出错路径：度分秒解析、ERA5 记录筛选、线路列表重算、风场发电量激活时重算、发电单元按钮范围</summary>
    public class WorksheetRulesTests : IDisposable
    {
        private readonly AddInHost _host = AddInHost.Start();

        public void Dispose() { _host.Dispose(); }

        private Excel.Worksheet Active => (Excel.Worksheet)_host.App.ActiveSheet;
        /// <summary>
        /// Returns the raw Value, so numbers come back as double and empty cells as null, which the
        /// Null assertions depend on.
        /// </summary>
        private static object V(Excel.Worksheet ws, string cell) => ws.Range[cell].Value;

        [Fact]
        public void 度分秒解析_度与撇号写法_负号_缺秒不算度分秒_出错即停()
        {
            // Worked: 120 + 30/60 + 36/3600 = 120.51, negated by the leading minus, compared to 10
            // decimal places.
            Assert.Equal(-(120 + 30 / 60.0 + 36 / 3600.0), CoordinateConverter.DmsToDecimal("-120度30'36\""), 10);
            Assert.Equal(30 + 0.5 / 3600, CoordinateConverter.DmsToDecimal("30°0′0.5"), 10);
            // Degrees and minutes without seconds are not DMS, and neither is a decimal with only
            // a degree sign.
            Assert.False(CoordinateConverter.IsDmsFormat("120°14′"));
            Assert.False(CoordinateConverter.IsDmsFormat("120.5°"));

            var ws = Active;
            // A2 holds the string IsDmsFormat rejects, so conversion fails on the second cell.
            ws.Range["A1:A3"].Value = new object[,] { { -0.25 }, { "120°14′" }, { 45.5 } };
            ws.Range["A1:A3"].Select();
            // Registered before the click so the modal box is dismissed with OK and its text lands
            // in msg.Result.
            var msg = AddInHost.AnswerMessageBox(WinForms.DialogResult.OK);
            _host.Ribbon.btnZuoBiaoZH.PerformClick();
            Assert.Contains("请检查坐标格式", msg.Result);
            // -0.25 degrees is 15 minutes, written with four decimals on the seconds.
            Assert.Equal("-0°15′0.0000″", V(ws, "A1"));
            Assert.Equal(45.5, V(ws, "A3"));   // 出错单元格之后不再转换
        }

        [Fact]
        public void 导入ERA5数据_风向超出0至360或风速为负的记录不用_无有效记录时提示()
        {
            string path = Path.Combine(Path.GetTempPath(), "era5_bad_" + Guid.NewGuid().ToString("N") + ".txt");
            // Rejected rows: direction 361 is above 360, -1 is below 0, speed -0.1 is negative,
            // one date does not parse, and the last row has an empty direction field.
            File.WriteAllText(path, "Date/time\tDirection_100m [°]\tSpeed_100m [m/s]\tTemperature_100m [°C]\n" +
                "2020-01-01 00:00:00\t361\t5\n2020-01-01 01:00:00\t-1\t5\n2020-01-01 02:00:00\t90\t-0.1\nnot a date\t90\t5\n" +
                "2020-01-01 03:00:00\t\t5\t12\n", Encoding.UTF8);   // 末行缺风向：不得把风速、温度左移当作风向、风速
            try
            {
                var dlg = AddInHost.AnswerOpenFileDialog(path);
                var msg = AddInHost.AnswerMessageBox(WinForms.DialogResult.OK);
                new ERA5().ProcessMesoData();
                Assert.True(dlg.Result);
                Assert.Contains("未解析到有效风速/风向数据", msg.Result);
                // The sheet is still created and activated when nothing is valid, but no data row
                // is written.
                Assert.Equal("中尺度", Active.Name);
                Assert.Null(V(Active, "A3"));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void 导入ERA5数据_超过30年时逐月四个时段都取最近的年份()
        {
            // 1990~2024 共 35 年，每年风速 = 年份 - 1989（1~35）
            var sb = new StringBuilder("Date/time\tDirection_100m [°]\tSpeed_100m [m/s]\n");
            // One January record per year, with speed 1 for 1990 up to 35 for 2024.
            for (int y = 1990; y <= 2024; y++)
                sb.Append($"{y}-01-15 12:00:00\t90\t{y - 1989}\n");
            string path = Path.Combine(Path.GetTempPath(), "era5_35y_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
            try
            {
                var dlg = AddInHost.AnswerOpenFileDialog(path);
                new ERA5().ProcessMesoData();
                Assert.True(dlg.Result);
                // Worked: 30 years are 1995–2024, speeds 6..35, mean 20.5. 20 years give speeds
                // 16..35, mean 25.5. 10 years give 26..35, mean 30.5. 5 years give 31..35, mean
                // 33.
                Assert.Equal(20.5, V(Active, "L3"));   // 近 30 年：1995~2024
                Assert.Equal(25.5, V(Active, "L4"));   // 近 20 年
                Assert.Equal(30.5, V(Active, "L5"));   // 近 10 年
                Assert.Equal(33.0, V(Active, "L6"));   // 近 5 年
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void 生成线路列表_拓扑缩短后重算_旧行清除_关联设备沿链传递()
        {
            _host.Ribbon.sbtnJdxl.PerformClick();
            var ws = Active;
            // Node names alternate with "-" separators, giving the chain 升压站-A-B-C-D.
            ws.Range["C1:K1"].Value = new object[] { "升压站", "-", "A", "-", "B", "-", "C", "-", "D" };
            new CreatXllb().GenerateLineList(ws);
            // AE3 lists the chain from that row onward, so it must shrink once the tail is
            // removed.
            Assert.Equal("B,C,D", V(ws, "AE3"));
            Assert.NotNull(V(ws, "AF5"));

            // Clearing H1:K1 removes "-", "C", "-", "D".
            ws.Range["H1:K1"].ClearContents();   // 只剩 升压站-A-B
            new CreatXllb().GenerateLineList(ws);
            Assert.Equal("A,B", V(ws, "AE2"));
            Assert.Equal("B", V(ws, "AE3"));
            // Rows 4 and 5 from the longer run must be emptied, not left stale beside the shorter
            // list.
            Assert.Null(V(ws, "AB4"));
            Assert.Null(V(ws, "AE5"));
            Assert.Null(V(ws, "AF4"));
            Assert.Null(V(ws, "AH5"));
        }

        [Fact]
        public void 风场发电量_在他表时录入不算_激活该表时整表重算()
        {
            string model = "EVR-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            int id = WtgDbService.AddTurbine(model, 1, 80, 100, 3, 25);
            WtgDbService.SavePowerCurve(WtgDbService.AddDensityGroup(id, 1.225),
                Enumerable.Range(0, 51).Select(i => new CurvePoint { WindSpeed = i * 0.5, Value = 1e6 }).ToList());
            // Without this, a cached turbine list may not include the model just added.
            FcfdlHelper.MarkCacheDirty();

            _host.Ribbon.btnFcfdl.PerformClick();
            var ws = Active;
            ((Excel.Worksheet)_host.App.ActiveWorkbook.Worksheets["Sheet1"]).Activate();
            ws.Range["A2:E2"].Value = new object[] { "T01", model, 2, 7, 1.225 };
            Assert.Null(V(ws, "F2"));

            _host.Ribbon.btnFcfdl.PerformClick();
            // The expected value is 8760 times the Weibull probability of wind below 25 with shape
            // 2 and scale 7, about 8759.97. The 0.3% tolerance allows for the curve's discrete
            // steps.
            Assert.Equal(8760 * (1 - Math.Exp(-Math.Pow(25 / 7.0, 2))), Convert.ToDouble(V(ws, "F2")), 8760 * 0.003);
        }

        [Fact]
        public void 发电单元_按钮只在类型表头的单个单元格出现_移开即清除_他表不出现()
        {
            var user = Active;
            // The click creates and activates a new sheet; user keeps the original sheet.
            _host.Ribbon.btnFzxb.PerformClick();
            var ws = Active;
            ws.Range["G3"].Select();
            // Only a single selected cell in that position shows the text in G1. A multi-cell
            // selection or moving to G5 clears both G1 and H3.
            Assert.Equal("删除", V(ws, "G1"));
            ws.Range["G3:G4"].Select();
            Assert.Null(V(ws, "G1"));
            Assert.Null(V(ws, "H3"));
            ws.Range["G3"].Select();
            ws.Range["G5"].Select();
            Assert.Null(V(ws, "G1"));
            Assert.Null(V(ws, "H3"));

            ws.Range["G3"].Select();
            user.Activate();           // 切换到他表时清除本表的按钮
            Assert.Null(V(ws, "G1"));
            Assert.Null(V(ws, "H3"));
            // The user sheet was not set up by the button, so selecting G3 there writes nothing,
            // even with 直流侧容量 present.
            user.Range["H14"].Value = "直流侧容量";
            user.Range["G3"].Select();
            Assert.Null(V(user, "G1"));
            Assert.Null(V(user, "H3"));
        }
    }
}
