/*
 * A modal picker where the user chooses a turbine and then one of its air-density groups, and both
 * are handed back to the caller. Pick runs the window on its own STA thread and blocks until the
 * dialog closes. If the database check passes, the constructor loads every turbine, and the search
 * box filters that list by model. Selecting a turbine loads its density groups into the right-hand
 * list and clears any earlier group choice. OK is enabled only for a group whose power curve has
 * at least one point.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EltaVex
{
    public partial class WtgCurvePickerWindow : Window
    {
        // 私有状态
        private System.Collections.ObjectModel.ObservableCollection<WtgInfo> _allTurbines;
        /// <summary>
        /// Null whenever nothing is selected in the turbine list.
        /// </summary>
        private WtgInfo _selectedTurbine;
        /// <summary>
        /// Cleared on every turbine change, so a group never stays paired with a different turbine.
        /// </summary>
        private DensityGroup _selectedGroup;

        // 返回结果属性
        public WtgInfo SelectedTurbine => _selectedTurbine;
        public DensityGroup SelectedGroup => _selectedGroup;

        public WtgCurvePickerWindow()
        {
            // If the database is missing, the constructor returns before LoadTurbines, so
            // _allTurbines stays null and the search handler ignores input.
            InitializeComponent();

            // 确保数据库文件存在
            if (!DbHelper.EnsureDbExists())
            {
                MessageBox.Show("未找到数据库文件 EltaVexDB.db，请确认文件已部署到程序目录。",
                    "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            LoadTurbines();
        }

        /// <summary>
        /// 静态入口：在 STA 线程中弹出窗口，阻塞返回选中的风机和加载段
        /// </summary>
        public static (WtgInfo turbine, DensityGroup group) Pick()
        {
            // These captured locals are written on the dialog thread; Join below ensures they are
            // final before they are returned.
            WtgInfo turbine = null;
            DensityGroup group = null;

            // The window gets its own thread and dispatcher, so the caller's thread does not need
            // to be a WPF UI thread.
            var thread = new System.Threading.Thread(() =>
            {
                var win = new WtgCurvePickerWindow();
                WindowOwnerHelper.SetOwner(win);
                // Only a true result copies the selection; Cancel or closing the window returns
                // two nulls.
                if (win.ShowDialog() == true)
                {
                    turbine = win.SelectedTurbine;
                    group = win.SelectedGroup;
                }
                // Stops this thread's dispatcher once the dialog has closed.
                win.Dispatcher.InvokeShutdown();
            });

            // WPF windows require STA, and the apartment state must be set before Start.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();

            return (turbine, group);
        }

        /// <summary>加载全部风机</summary>
        private void LoadTurbines()
        {
            try
            {
                // The full list is kept so that search always filters from the complete set, not
                // from an earlier result.
                _allTurbines = new System.Collections.ObjectModel.ObservableCollection<WtgInfo>(
                    WtgDbService.GetAllTurbines());
                LstTurbines.ItemsSource = _allTurbines;
            }
            catch (Exception ex)
            {
                // If loading throws, _allTurbines stays null and search does nothing.
                MessageBox.Show("加载风机列表失败：" + ex.Message, "错误");
            }
        }

        /// <summary>加载选中风机的空气密度组列表</summary>
        private void LoadDensityGroups(int turbineId)
        {
            try
            {
                // A group with a null PowerCurve becomes a wrapper with CurvePointCount 0.
                var groups = WtgDbService.GetDensityGroupsWithCurves(turbineId);

                // 转换为 UI 用的包装类型
                var displayList = new System.Collections.ObjectModel.ObservableCollection<DensityGroupPicker>(
                    groups.Select(g => new DensityGroupPicker
                    {
                        Id = g.Id,
                        Density = g.Density,
                        CurvePointCount = g.PowerCurve?.Count ?? 0,
                        FullData = g
                    }));

                LstDensity.ItemsSource = displayList;
                // No group is preselected, so OK stays disabled until the user picks one.
                LstDensity.SelectedIndex = -1;

                // 切换右侧视图
                TxtNoTurbineHint.Visibility = Visibility.Collapsed;
                LstDensity.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载空气密度组失败：" + ex.Message, "错误");
            }
        }

        /// <summary>搜索框文本改变 → 过滤风机列表</summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_allTurbines == null)
                return;

            // Matching ignores case and surrounding spaces; for example, "  ABC " becomes "abc"
            // and matches the model "XABC-1".
            string keyword = TxtSearch.Text.Trim().ToLower();
            // An empty keyword restores the original collection instead of a copy.
            var filtered = string.IsNullOrEmpty(keyword)
                ? _allTurbines
                : new System.Collections.ObjectModel.ObservableCollection<WtgInfo>(
                    _allTurbines.Where(t => t.Model.ToLower().Contains(keyword)));

            LstTurbines.ItemsSource = filtered;
        }

        /// <summary>风机选中变化 → 加载右侧 + 重置密度组选择</summary>
        private void LstTurbines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _selectedTurbine = LstTurbines.SelectedItem as WtgInfo;
            _selectedGroup = null;
            BtnOk.IsEnabled = false;

            if (_selectedTurbine != null)
            {
                LoadDensityGroups(_selectedTurbine.Id);
            }
            else
            {
                TxtNoTurbineHint.Visibility = Visibility.Visible;
                LstDensity.Visibility = Visibility.Collapsed;
                // Drops the previous turbine's groups so they are not shown or selectable.
                LstDensity.ItemsSource = null;
            }
        }

        /// <summary>密度组选中变化 → 更新选中状态 + OK 按钮</summary>
        private void LstDensity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var picker = LstDensity.SelectedItem as DensityGroupPicker;
            if (picker != null)
            {
                _selectedGroup = picker.FullData;
                // A null curve makes the comparison false, so groups with a null or empty curve
                // keep OK disabled.
                BtnOk.IsEnabled = (_selectedGroup?.PowerCurve?.Count > 0);
            }
            else
            {
                _selectedGroup = null;
                BtnOk.IsEnabled = false;
            }
        }

        /// <summary>双击密度组项 → 快捷确认</summary>
        private void LstDensity_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reuses OK's enabled state, so a double-click cannot confirm a group that has no
            // curve points.
            if (LstDensity.SelectedIndex >= 0 && BtnOk.IsEnabled)
            {
                // Setting DialogResult closes the dialog, and ShowDialog in Pick then returns
                // true.
                DialogResult = true;
            }
        }

        /// <summary>OK → 返回结果</summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Both selections are checked again before the dialog is accepted.
            if (_selectedTurbine != null && _selectedGroup != null)
            {
                DialogResult = true;
            }
        }

        /// <summary>Cancel → 关闭</summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// UI 用的密度组包装（解决 XAML 绑定到嵌套字段的问题）
        /// </summary>
        private class DensityGroupPicker : System.ComponentModel.INotifyPropertyChanged
        {
            public int Id { get; set; }
            public double Density { get; set; }

            /// <summary>
            /// Only CurvePointCount raises change notification; Id, Density and FullData are set
            /// once, when the wrapper is built.
            /// </summary>
            private int _curvePointCount;
            public int CurvePointCount
            {
                get => _curvePointCount;
                set { _curvePointCount = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CurvePointCount))); }
            }

            public DensityGroup FullData { get; set; }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }
    }
}
