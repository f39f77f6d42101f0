/*
 * Tests the turbine database service directly against the database DbHelper creates, using
 * generated .wtg XML files in a temporary folder for each test instance, which Dispose deletes.
 * Random model names keep rows from other tests and earlier runs from colliding. The count helpers
 * query the density, power and thrust tables by id with raw SQL, so cascading deletes and
 * whole-set replacement are checked without relying on the service's own read methods. The last
 * test also starts an Excel host to show that a sheet keeps cached curves until
 * FcfdlHelper.MarkCacheDirty is called before a refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EltaVex.Tests
{
    /// <summary>风机数据库：风机数据库窗口与导入WTG所走的 WtgDbService 调用（导入、覆盖、级联删除、曲线保存、风场发电量刷新）</summary>
    public class WtgDbTests : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique per test instance.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EltaVexDb_" + Guid.NewGuid().ToString("N"));

        public WtgDbTests()
        {
            Directory.CreateDirectory(_dir);
            // Must run before any WtgDbService call, since these tests start no host.
            DbHelper.CreateDbIfMissing();   // 插件启动时所做
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        #region 辅助

        /// <summary>WAsP .wtg：每个空气密度一个 PerformanceTable，功率为 (风速−2)×密度×100 kW，推力系数 0.9−风速/100</summary>
        private static string Wtg(string model, params double[] densities)
        {
            var sb = new StringBuilder();
            // The test expects RatedPower="3.6E+6" to be read back as 3.6.
            sb.Append($"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<WindTurbineGenerator Description=\"{model}\" RotorDiameter=\"140\" RatedPower=\"3.6E+6\">\n");
            sb.Append("  <SuggestedHeights><Height>100</Height></SuggestedHeights>\n");
            foreach (double d in densities)
            {
                // Each density gets its own table with cut-in 3 and cut-out 25.
                sb.Append($"  <PerformanceTable AirDensity=\"{d}\">\n    <StartStopStrategy LowSpeedCutIn=\"3\" HighSpeedCutOut=\"25\"/>\n    <DataTable>\n");
                for (int v = 3; v <= 6; v++)
                    sb.Append($"      <DataPoint WindSpeed=\"{v}\" PowerOutput=\"{(v - 2) * d * 100000}\" ThrustCoEfficient=\"{0.9 - v / 100.0}\"/>\n");
                sb.Append("    </DataTable>\n  </PerformanceTable>\n");
            }
            return sb.Append("</WindTurbineGenerator>\n").ToString();
        }

        private string WriteWtg(string model, params double[] densities)
        {
            string path = Path.Combine(_dir, model + ".wtg");
            File.WriteAllText(path, Wtg(model, densities), Encoding.UTF8);
            return path;
        }

        private static string NewModel() => "EV-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static long Count(string sql, int id)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@id", id);
                return (long)cmd.ExecuteScalar();
            }
        }

        private static long Groups(int turbineId) => Count("SELECT COUNT(*) FROM 空气密度 WHERE 风机ID=@id", turbineId);
        private static long Points(int groupId) =>
            Count("SELECT (SELECT COUNT(*) FROM 功率曲线 WHERE 空气密度ID=@id) + (SELECT COUNT(*) FROM 推力曲线 WHERE 空气密度ID=@id)", groupId);

        /// <summary>
        /// Tuples compare by value, so whole curves can be checked with one Equal.
        /// </summary>
        private static List<(double, double)> Pts(List<CurvePoint> c) => c.Select(p => (p.WindSpeed, p.Value)).ToList();

        #endregion

        [Fact]
        public void 导入WTG_两个空气密度_风机参数与两组功率推力曲线()
        {
            string model = NewModel();
            int id = WtgDbService.ImportFromWtgFile(WriteWtg(model, 1.225, 1.1));

            var wt = WtgDbService.GetTurbine(id);
            Assert.Equal(model, wt.Model);
            // HubHeight comes from SuggestedHeights and the rotor diameter from the root
            // attribute.
            Assert.Equal(new double[] { 3.6, 100, 140, 3, 25 },
                new[] { wt.RatedPower, wt.HubHeight, wt.RotorDiameter, wt.CutInSpeed, wt.CutOutSpeed });
            Assert.Contains(WtgDbService.GetAllTurbines(), t => t.Id == id && t.Model == model);

            var groups = WtgDbService.GetDensityGroupsWithCurves(id);
            // Groups are expected back in file order, 1.225 before 1.1.
            Assert.Equal(new[] { 1.225, 1.1 }, groups.Select(g => g.Density));
            Assert.Equal(new[] { (3.0, 110000.0), (4.0, 220000.0), (5.0, 330000.0), (6.0, 440000.0) }, Pts(groups[1].PowerCurve));
            // Worked: 1 × 1.225 × 100000 = 122500, checked to 6 decimals.
            Assert.Equal(122500, groups[0].PowerCurve[0].Value, 6);
            Assert.Equal(new[] { (3.0, 0.87), (4.0, 0.86), (5.0, 0.85), (6.0, 0.84) }, Pts(groups[1].ThrustCurve));

            // 逗号作小数点的区域设置下导入：文件中的点号数值照常读出
            string path = WriteWtg(NewModel(), 1.225, 1.1);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma decimal separator, so import must still read the file's
            // dot-decimal values.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // Restored in finally so later code does not run under de-DE.
            try { id = WtgDbService.ImportFromWtgFile(path); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(3.6, WtgDbService.GetTurbine(id).RatedPower);
            groups = WtgDbService.GetDensityGroupsWithCurves(id);
            Assert.Equal(new[] { 1.225, 1.1 }, groups.Select(g => g.Density));
            Assert.Equal(new[] { (3.0, 0.87), (4.0, 0.86), (5.0, 0.85), (6.0, 0.84) }, Pts(groups[1].ThrustCurve));
        }

        [Fact]
        public void 导入WTG_型号已存在_先询问_覆盖后替换旧风机()
        {
            string model = NewModel();
            string path = WriteWtg(model, 1.225, 1.1);
            int oldId = WtgDbService.ImportFromWtgFile(path);

            // Without overwrite the second import throws the question text and leaves both old
            // groups in place.
            var ex = Assert.Throws<Exception>(() => WtgDbService.ImportFromWtgFile(path));
            Assert.Equal($"风机型号「{model}」已存在，是否覆盖？", ex.Message);
            Assert.Equal(2, Groups(oldId));

            // The file is rewritten with a single density 1.0, so the new power values are
            // 100000..400000.
            File.WriteAllText(path, Wtg(model, 1.0), Encoding.UTF8);
            int newId = WtgDbService.ImportFromWtgFile(path, overwrite: true);

            // 旧风机连同其密度组和曲线删除（编号可能被重用，残留曲线会混入新组）
            Assert.Equal(newId, Assert.Single(WtgDbService.GetAllTurbines(), t => t.Model == model).Id);
            var g = Assert.Single(WtgDbService.GetDensityGroupsWithCurves(newId));
            Assert.Equal(1.0, g.Density);
            Assert.Equal(new[] { 100000.0, 200000.0, 300000.0, 400000.0 }, g.PowerCurve.Select(p => p.Value));
            Assert.Equal(4, g.ThrustCurve.Count);
        }

        [Fact]
        public void 删除空气密度组带走其曲线_删除风机带走全部密度组和曲线()
        {
            int id = WtgDbService.ImportFromWtgFile(WriteWtg(NewModel(), 1.225, 1.1));
            var groups = WtgDbService.GetDensityGroupsWithCurves(id);
            // Adds an empty third group, which the later deletion must not touch.
            int added = WtgDbService.AddDensityGroup(id, 1.3);
            Assert.Equal(3, Groups(id));
            Assert.Equal(8, Points(groups[0].Id));

            Assert.True(WtgDbService.DeleteDensityGroup(groups[0].Id));
            Assert.Equal(0, Points(groups[0].Id));
            // The remaining groups are the 1.1 group and the added one, in that order.
            Assert.Equal(new[] { groups[1].Id, added }, WtgDbService.GetDensityGroupsWithCurves(id).Select(g => g.Id));

            Assert.True(WtgDbService.DeleteTurbine(id));
            Assert.Null(WtgDbService.GetTurbine(id));
            Assert.Equal(0, Groups(id));
            // The turbine's remaining group loses its points as well.
            Assert.Equal(0, Points(groups[1].Id));
        }

        [Fact]
        public void 保存曲线_整组替换旧点_空列表清空()
        {
            int id = WtgDbService.ImportFromWtgFile(WriteWtg(NewModel(), 1.225));
            int gid = WtgDbService.GetDensityGroupsWithCurves(id)[0].Id;

            // Points are given out of order; they are expected back sorted by wind speed.
            WtgDbService.SavePowerCurve(gid, new List<CurvePoint>
            {
                new CurvePoint { WindSpeed = 8, Value = 2000000 },
                new CurvePoint { WindSpeed = 4, Value = 100000 },
            });
            // Saving an empty list clears the group's thrust curve entirely.
            WtgDbService.SaveThrustCurve(gid, new List<CurvePoint>());

            var g = Assert.Single(WtgDbService.GetDensityGroupsWithCurves(id));
            Assert.Equal(new[] { (4.0, 100000.0), (8.0, 2000000.0) }, Pts(g.PowerCurve));
            Assert.Empty(g.ThrustCurve);
        }

        [Fact]
        public void 风场发电量_曲线修改后标记缓存并刷新当前表_年发电量随之改变()
        {
            string model = NewModel();
            int id = WtgDbService.ImportFromWtgFile(WriteWtg(model, 1.225));
            FcfdlHelper.MarkCacheDirty();   // 窗口导入后所做
            using (var host = AddInHost.Start())
            {
                Excel.Worksheet ws = host.App.ActiveSheet;
                ws.Range["A1:B1"].Value = new object[,] { { "风机编号", "风机型号" } };
                // Adding a sheet activates it, so the later ws.Activate raises activation on ws.
                host.App.ActiveWorkbook.Worksheets.Add();
                ws.Activate();   // 风场发电量表头 → FcfdlHelper 接管
                // ws is active, so F2 is calculated as soon as the row is entered.
                ws.Range["A2:E2"].Value = new object[,] { { "T01", model, 2.0, 7.0, 1.225 } };
                double before = Convert.ToDouble(ws.Range["F2"].Value);
                Assert.True(before > 0);

                // 窗口保存曲线：功率翻倍
                var g = WtgDbService.GetDensityGroupsWithCurves(id)[0];
                WtgDbService.SavePowerCurve(g.Id, g.PowerCurve.Select(p => new CurvePoint { WindSpeed = p.WindSpeed, Value = p.Value * 2 }).ToList());
                FcfdlHelper.RefreshCurrentSheet();
                Assert.Equal(before, Convert.ToDouble(ws.Range["F2"].Value));   // 未标记：仍用缓存的旧曲线

                FcfdlHelper.MarkCacheDirty();
                FcfdlHelper.RefreshCurrentSheet();
                // Doubling every power point doubles F2 to within 0.001, so the result scales
                // linearly with power.
                Assert.Equal(2 * before, Convert.ToDouble(ws.Range["F2"].Value), 0.001);
            }
        }
    }
}
