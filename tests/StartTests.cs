/*
 * Starts the add-in through AddInHost and checks the ribbon it builds, the worksheet events it
 * hooks, and the HeartbeatCompleted subscription it drops on Dispose. Sheet adds a sheet with
 * marker cells and re-activates it, so the add-in's activation handling decides whether to take
 * that sheet over. The second test uses near-miss markers and expects no takeover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EltaVex.Tests
{
    /// <summary>启动：功能区（组、按钮、图片、Click）、工作表事件注册、关闭时的清理</summary>
    public class StartTests
    {
        /// <summary>
        /// Yields the control, then every control under it, depth first. Containers are found
        /// through an Items property read by reflection, so controls without one are leaves.
        /// </summary>
        private static IEnumerable<RibbonControl> Walk(RibbonControl c) =>
            new[] { c }.Concat(((c.GetType().GetProperty("Items")?.GetValue(c) as IEnumerable<RibbonControl>) ?? new RibbonControl[0]).SelectMany(Walk));

        /// <summary>
        /// Reads the private field holding an event's delegate, which is null when no handler is
        /// attached; static events pass null as owner.
        /// </summary>
        private static Delegate Handlers(Type type, object owner, string name) =>
            type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(owner) as Delegate;

        /// <summary>新建一张表，写入给定单元格后重新激活它（引发 SheetActivate）</summary>
        private static Excel.Worksheet Sheet(Excel.Application app, params (string cell, object value)[] cells)
        {
            Excel.Worksheet ws = app.ActiveWorkbook.Worksheets.Add();
            foreach (var (cell, value) in cells) ws.Range[cell].Value = value;
            ((Excel.Worksheet)app.ActiveWorkbook.Worksheets["Sheet1"]).Activate();
            // Activating Sheet1 and then the new sheet fires SheetActivate after the values are
            // written, so the markers are present when it runs.
            ws.Activate();
            return ws;
        }

        [Fact]
        public void 启动_功能区全部控件与图片_工作表事件接管_关闭时取消心跳订阅()
        {
            var host = AddInHost.Start();
            var ribbon = host.Ribbon;
            Assert.Same(ribbon, Globals.Ribbons.ETRibbon);

            var tab = Assert.Single(ribbon.Tabs);
            Assert.Equal("EltaVex", tab.Label);
            Assert.Equal(new[] { "groupDB", "groupFeng", "groupGuang", "groupC", "groupX", "groupB", "groupG", "grpTool", "groupBiao", "groupAbout" },
                tab.Groups.Select(g => g.Name));
            var buttons = tab.Groups.SelectMany(Walk).Where(c => c is RibbonButton || c is RibbonSplitButton).ToList();
            Assert.Equal(39, buttons.Count);
            Assert.Equal(34, buttons.Count(b => b.ShowImage));
            Assert.All(buttons, b =>
            {
                // Each button that shows an image must have one, and every button must have a
                // Click handler.
                Assert.True(!b.ShowImage || b.Image != null);
                Assert.NotNull(Handlers(typeof(RibbonControl), b, "Click"));
            });

            // 风场发电量表（A1 风机编号、B1 风机型号）激活即接管：按 B~E 列重算 F 列
            var fcfdl = Sheet(host.App, ("A1", "风机编号"), ("B1", "风机型号"), ("A2", "T1"), ("F2", "旧值"));
            // Row 2 has a turbine id but no model, so the recalculation leaves F2 empty instead of
            // keeping the placeholder.
            Assert.Null(fcfdl.Range["F2"].Value);

            // 发电单元表（D5 组件数量、D8 方阵数量）：选中第 3 行类型列显示删除/新增按钮
            var fddy = Sheet(host.App, ("D5", "组件数量"), ("D8", "方阵数量"), ("J14", "直流侧容量"));
            // Selecting the type cell in row 3 makes the sheet write its delete button text in G1
            // and its add button text in J3.
            fddy.Range["G3"].Select();
            Assert.Equal("删除", fddy.Range["G1"].Value);
            Assert.Equal("新增类型", fddy.Range["J3"].Value);

            var heartbeat = typeof(LicenseHelper);
            Assert.Contains(Handlers(heartbeat, null, "HeartbeatCompleted").GetInvocationList(), d => d.Method.DeclaringType == typeof(ETRibbon));
            host.Dispose();
            // After Dispose no ETRibbon handler may remain; a null field means no subscribers at
            // all.
            Assert.DoesNotContain(Handlers(heartbeat, null, "HeartbeatCompleted")?.GetInvocationList() ?? new Delegate[0], d => d.Method.DeclaringType == typeof(ETRibbon));
        }

        [Fact]
        public void 其他工作表不被接管()
        {
            using (var host = AddInHost.Start())
            {
                // The markers are close but wrong: A1 says 编号 rather than 风机编号 and D8 is empty. So
                // neither sheet kind is recognised and nothing changes.
                var ws = Sheet(host.App, ("A1", "编号"), ("B1", "风机型号"), ("A2", "T1"), ("F2", "旧值"), ("D5", "组件数量"), ("J14", "直流侧容量"));
                Assert.Equal("旧值", ws.Range["F2"].Value);
                ws.Range["G3"].Select();
                Assert.Null(ws.Range["G1"].Value);
                Assert.Null(ws.Range["J3"].Value);
            }
        }
    }
}
