/*
 * A WPF dialog for editing the turbine database through WtgDbService. It shows a turbine list, the
 * air-density groups of the chosen turbine, and a grid that pairs each group's power and thrust
 * points by wind speed. Selecting a turbine reloads its full record and its groups; selecting a
 * group rebuilds the grid rows. Each successful write calls AfterChange, then reloads the affected
 * list and reselects the written item by id. Service errors are shown in a message box and the
 * window stays open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EltaVex
{
    /// <summary>
    /// 风机数据库管理窗口：风机增删改、空气密度组增删、功率/推力曲线编辑、导入 .wtg
    /// <para>数据库操作委托给 WtgDbService；修改后通知风场发电量表刷新</para>
    /// </summary>
    public partial class WtgDbManagerWindow : Window
    {
        /// <summary>
        /// Full record from GetTurbine for the current list selection, or null; the update, delete
        /// and add-density buttons use its Id.
        /// </summary>
        private WtgInfo _selectedTurbine;
        private DensityGroup _selectedGroup;
        /// <summary>
        /// Rows bound to GridCurve. They are rebuilt on each group selection and read back on save,
        /// so cell edits land in these objects.
        /// </summary>
        private ObservableCollection<CurveRow> _rows;

        /// <summary>静态入口：在 STA 线程中打开窗口（风机数据库按钮）</summary>
        public static void Open()
        {
            // Each call starts its own STA thread, which ShowDialog then blocks, and the window is
            // owned by Excel's main window.
            var thread = new Thread(() =>
            {
                var win = new WtgDbManagerWindow();
                WindowOwnerHelper.SetOwner(win);
                win.ShowDialog();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public WtgDbManagerWindow()
        {
            InitializeComponent();
            LoadTurbines(null);
        }

        #region 加载

        /// <summary>加载全部风机，并选中指定风机</summary>
        private void LoadTurbines(int? selectId)
        {
            try
            {
                var list = WtgDbService.GetAllTurbines();
                LstTurbines.ItemsSource = list;
                // FirstOrDefault gives null when selectId is null or not in the list, so no
                // turbine ends up selected.
                LstTurbines.SelectedItem = list.FirstOrDefault(t => t.Id == selectId);
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载风机列表失败：" + ex.Message, "错误");
            }
        }

        /// <summary>加载选中风机的空气密度组（含曲线），并选中指定组</summary>
        private void LoadDensityGroups(int? selectId)
        {
            // The list is cleared first, so having no turbine or a failed load leaves it empty
            // instead of showing the previous turbine's groups.
            LstDensity.ItemsSource = null;
            if (_selectedTurbine == null) return;
            try
            {
                var groups = WtgDbService.GetDensityGroupsWithCurves(_selectedTurbine.Id);
                LstDensity.ItemsSource = groups;
                LstDensity.SelectedItem = groups.FirstOrDefault(g => g.Id == selectId);
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载空气密度组失败：" + ex.Message, "错误");
            }
        }

        private void LstTurbines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset before reading, so a failed GetTurbine leaves no turbine selected and the
            // fields below empty.
            _selectedTurbine = null;
            var item = LstTurbines.SelectedItem as WtgInfo;
            if (item != null)
            {
                try { _selectedTurbine = WtgDbService.GetTurbine(item.Id); }
                catch (Exception ex) { MessageBox.Show("读取风机失败：" + ex.Message, "错误"); }
            }

            var wt = _selectedTurbine;
            TxtModel.Text = wt?.Model ?? "";
            // When wt is null the whole expression wt?.RatedPower.ToString() is null, and ?? turns
            // that into an empty box.
            TxtRatedPower.Text = wt?.RatedPower.ToString() ?? "";
            TxtHubHeight.Text = wt?.HubHeight.ToString() ?? "";
            TxtRotor.Text = wt?.RotorDiameter.ToString() ?? "";
            TxtCutIn.Text = wt?.CutInSpeed.ToString() ?? "";
            TxtCutOut.Text = wt?.CutOutSpeed.ToString() ?? "";
            LoadDensityGroups(null);
        }

        /// <summary>密度组选中变化 → 功率/推力曲线按风速并排显示</summary>
        private void LstDensity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _selectedGroup = LstDensity.SelectedItem as DensityGroup;
            _rows = new ObservableCollection<CurveRow>();
            if (_selectedGroup != null)
            {
                // Union merges both curves' wind speeds without duplicates, then sorts them. For
                // example, power at 3,4,5 and thrust at 4,5,6 give rows 3 to 6, with Thrust null
                // at 3 and Power null at 6. The exact == lookups match because each speed was
                // taken from these same lists.
                var speeds = _selectedGroup.PowerCurve.Select(p => p.WindSpeed)
                    .Union(_selectedGroup.ThrustCurve.Select(p => p.WindSpeed))
                    .OrderBy(v => v);
                foreach (double v in speeds)
                {
                    _rows.Add(new CurveRow
                    {
                        WindSpeed = v,
                        Power = _selectedGroup.PowerCurve.FirstOrDefault(p => p.WindSpeed == v)?.Value,
                        Thrust = _selectedGroup.ThrustCurve.FirstOrDefault(p => p.WindSpeed == v)?.Value
                    });
                }
            }
            GridCurve.ItemsSource = _rows;
            GridCurve.IsEnabled = _selectedGroup != null;
        }

        #endregion

        #region 风机

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "WTG 文件 (*.wtg)|*.wtg",
                Title = "请选择WTG文件",
                Multiselect = true
            };
            // Only an explicit true proceeds; cancelling or closing the dialog gives false or null
            // and returns.
            if (dlg.ShowDialog(this) != true) return;

            // Id of the last file that imported, used to reselect it. If a later file fails or its
            // overwrite is declined, an earlier id or null remains.
            int? lastId = null;
            foreach (string file in dlg.FileNames)
            {
                try
                {
                    // The inner catch handles only a message ending in 是否覆盖？ and offers to
                    // overwrite. Any other failure, including one from the overwrite retry,
                    // reaches the outer catch, which reports that file and lets the loop go on.
                    try
                    {
                        lastId = WtgDbService.ImportFromWtgFile(file);
                    }
                    catch (Exception ex) when (ex.Message.EndsWith("是否覆盖？"))
                    {
                        // 型号已存在：询问后覆盖导入
                        if (MessageBox.Show(ex.Message, "导入WTG", MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
                            lastId = WtgDbService.ImportFromWtgFile(file, overwrite: true);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"导入 {System.IO.Path.GetFileName(file)} 失败：{ex.Message}", "错误");
                }
            }
            // Runs once after all files have been tried, even if every import failed or was
            // declined.
            AfterChange();
            LoadTurbines(lastId);
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtModel.Text))
            {
                MessageBox.Show("请输入风机型号", "提示");
                return;
            }
            try
            {
                // Num turns an empty or unparsable box into 0, so missing numbers are saved as
                // zero rather than rejected.
                int id = WtgDbService.AddTurbine(TxtModel.Text.Trim(), Num(TxtRatedPower), Num(TxtHubHeight),
                    Num(TxtRotor), Num(TxtCutIn), Num(TxtCutOut));
                AfterChange();
                LoadTurbines(id);
            }
            catch (Exception ex)
            {
                MessageBox.Show("新增风机失败：" + ex.Message, "错误");
            }
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedTurbine == null) return;
            try
            {
                int id = _selectedTurbine.Id;
                WtgDbService.UpdateTurbine(id, TxtModel.Text.Trim(), Num(TxtRatedPower), Num(TxtHubHeight),
                    Num(TxtRotor), Num(TxtCutIn), Num(TxtCutOut));
                AfterChange();
                LoadTurbines(id);
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存风机失败：" + ex.Message, "错误");
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedTurbine == null) return;
            if (MessageBox.Show($"确定删除风机「{_selectedTurbine.Model}」及其全部空气密度组和曲线？", "确认删除",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            try
            {
                WtgDbService.DeleteTurbine(_selectedTurbine.Id);
                AfterChange();
                LoadTurbines(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("删除风机失败：" + ex.Message, "错误");
            }
        }

        #endregion

        #region 空气密度组与曲线

        private void BtnAddDensity_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedTurbine == null) return;
            // The value must parse, using the current culture, to a positive number. For example,
            // 1.225 passes, while 0 or text shows the prompt.
            if (!double.TryParse(TxtDensity.Text.Trim(), out double density) || density <= 0)
            {
                MessageBox.Show("请输入空气密度（kg/m³）", "提示");
                return;
            }
            try
            {
                int id = WtgDbService.AddDensityGroup(_selectedTurbine.Id, density);
                AfterChange();
                LoadDensityGroups(id);
            }
            catch (Exception ex)
            {
                MessageBox.Show("添加空气密度组失败：" + ex.Message, "错误");
            }
        }

        private void BtnDeleteDensity_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedGroup == null) return;
            try
            {
                WtgDbService.DeleteDensityGroup(_selectedGroup.Id);
                AfterChange();
                LoadDensityGroups(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("删除空气密度组失败：" + ex.Message, "错误");
            }
        }

        /// <summary>表格中的曲线点写回数据库（功率、推力各自整组替换）</summary>
        private void BtnSaveCurve_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedGroup == null) return;
            // Commits a row that is still being edited, so its last typed value reaches _rows
            // before the rows are read; otherwise that edit would be lost.
            GridCurve.CommitEdit(DataGridEditingUnit.Row, true);
            // Sorted so that the saved points come out in ascending wind speed even if an edit
            // changed a row's speed.
            var rows = _rows.OrderBy(r => r.WindSpeed).ToList();
            try
            {
                int id = _selectedGroup.Id;
                // A row whose cell is empty is left out of that curve. A speed with only a thrust
                // value therefore adds no power point.
                WtgDbService.SavePowerCurve(id, rows.Where(r => r.Power.HasValue)
                    .Select(r => new CurvePoint { WindSpeed = r.WindSpeed, Value = r.Power.Value }).ToList());
                WtgDbService.SaveThrustCurve(id, rows.Where(r => r.Thrust.HasValue)
                    .Select(r => new CurvePoint { WindSpeed = r.WindSpeed, Value = r.Thrust.Value }).ToList());
                AfterChange();
                LoadDensityGroups(id);
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存曲线失败：" + ex.Message, "错误");
            }
        }

        #endregion

        #region 工具

        /// <summary>数据库变更后：风场发电量表重新读取风机库并重算</summary>
        private static void AfterChange()
        {
            FcfdlHelper.MarkCacheDirty();
            FcfdlHelper.RefreshCurrentSheet();
        }

        private static double Num(TextBox box)
        {
            // For example, " 12.5 " gives 12.5, and "" or "abc" gives 0; parsing follows the
            // current culture.
            return double.TryParse(box.Text.Trim(), out double v) ? v : 0;
        }

        /// <summary>曲线表格的一行：同一风速下的功率与推力系数</summary>
        private class CurveRow
        {
            /// <summary>
            /// Power and Thrust are nullable, so a speed that appears in only one curve shows an
            /// empty cell and is skipped when that curve is saved.
            /// </summary>
            public double WindSpeed { get; set; }
            public double? Power { get; set; }
            public double? Thrust { get; set; }
        }

        #endregion
    }
}
