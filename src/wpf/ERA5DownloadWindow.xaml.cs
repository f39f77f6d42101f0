/*
 * A WPF dialog that collects a point and a year-month range and then runs an ERA5 download into a
 * TXT file. Open starts the window on its own STA thread. The constructor fills the year and month
 * combos, shows the valid range and loads an embedded Leaflet page into a WebBrowser. Map clicks
 * come back through MapScriptHelper and fill the coordinate boxes. BtnDownload_Click checks the
 * API key and the inputs, asks for a target path, and runs ERA5Downloader on a worker task. It
 * relays status, progress and log events to the UI through the Dispatcher. _isDownloading, _cts
 * and _downloader hold the state of the one active download, which the cancel button, the finally
 * block and OnClosed all use.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace EltaVex
{
    public partial class ERA5DownloadWindow : Window
    {
        private ERA5Downloader _downloader;
        private CancellationTokenSource _cts;
        private bool _isDownloading;
        private string _mapHtmlContent;
        private bool _htmlReady;
        /// <summary>
        /// Process-wide flag, so SetBrowserEmulation does its registry work at most once for all
        /// windows.
        /// </summary>
        private static bool _browserEmulationSet;
        private static readonly DateTime Era5MinDate;
        private static readonly DateTime Era5MaxDate;

        static ERA5DownloadWindow()
        {
            Era5MinDate = new DateTime(1940, 1, 1);
            // 数据可用至上一个月
            Era5MaxDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
        }

        /// <summary>
        /// 将当前进程的浏览器仿真版本写入注册表，确保 WebBrowser 控件使用较新的 IE 引擎。
        /// 只执行一次，且只影响本进程自身（CurrentUser\Software\...）。
        /// </summary>
        private static void SetBrowserEmulation()
        {
            // The flag is set after the try, even if writing the registry failed. An early return
            // on a null key skips setting it, so a later call tries again.
            if (_browserEmulationSet) return;
            try
            {
                // 1) 指定 11001 = IE11 Edge 模式
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true))
                {
                    if (key == null) return;
                    string procName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                    // A missing value counts as 0, so the value is raised to 11001 only when it is
                    // absent or lower. A higher existing value is left alone.
                    int current = key.GetValue(procName) as int? ?? 0;
                    if (current < 11001)
                        key.SetValue(procName, 11001, Microsoft.Win32.RegistryValueKind.DWord);
                }

                // 2) 禁用 LocalMachine 锁定（允许本地 about:blank + NavigateToString 正常工作）
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_LOCALMACHINE_LOCKDOWN", true))
                {
                    if (key == null) return;
                    string procName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                    // A missing value is treated as lockdown on (1). Any nonzero value is
                    // overwritten with 0.
                    int current = key.GetValue(procName) as int? ?? 1; // 默认启用锁定
                    if (current != 0)
                        key.SetValue(procName, 0, Microsoft.Win32.RegistryValueKind.DWord);
                }
            }
            catch { /* 无权限时静默跳过 */ }
            _browserEmulationSet = true;
        }
        private MapScriptHelper _scriptHelper;

        public ERA5DownloadWindow()
        {
            InitializeComponent();
            InitializeDatePickers();
            UpdateDateRangeHint();
            LoadMap();
        }

        /// <summary>
        /// Each call opens a new window on a new thread. The caller returns at once and does not
        /// wait for the dialog to close.
        /// </summary>
        public static void Open()
        {
            // 强制在全新的 STA 线程中打开 WPF 窗口（Ribbon 按钮点击默认运行在 MTA 线程）
            var thread = new Thread(() =>
            {
                try
                {
                    var win = new ERA5DownloadWindow();
                    WindowOwnerHelper.SetOwner(win);
                    win.ShowDialog();

                }
                catch (ThreadAbortException)
                {
                    // .NET 线程中止时的正常现象（WPF 退出时常见），静默处理
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(
                        "ERA5窗口初始化失败:\n\n" + ex.GetType().Name + ": " + ex.Message + "\n\n堆栈:\n" + ex.StackTrace,
                        "初始化错误",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                }
                finally
                {
                    // Shuts down the dispatcher that ShowDialog ran on this thread, so the thread
                    // can finish once the dialog has closed or failed. FromThread returns null if
                    // no dispatcher was created.
                    System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread)?.InvokeShutdown();
                }
            });
            // WPF windows require an STA thread. As a background thread, it does not keep the
            // process alive on exit.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private void InitializeDatePickers()
        {
            int minYear = Era5MinDate.Year;
            int maxYear = Era5MaxDate.Year;

            // 填充年份下拉框
            CboStartYear.Items.Clear();
            CboEndYear.Items.Clear();
            for (int y = minYear; y <= maxYear; y++)
            {
                CboStartYear.Items.Add(y.ToString());
                CboEndYear.Items.Add(y.ToString());
            }

            // 默认：结束年 = 去年，起始年 = 结束年往前 29 年（共 30 年）
            int defaultEnd = DateTime.Now.Year - 1;
            int defaultStart = defaultEnd - 29;
            if (defaultEnd < minYear) defaultEnd = minYear;
            if (defaultStart < minYear) defaultStart = minYear;
            if (defaultEnd > maxYear) defaultEnd = maxYear;

            // 初始化月份：起始年=defaultStart 可选 1-12；结束年=defaultEnd 可选 1-maxMonth
            PopulateMonths(CboStartMonth, defaultStart);
            PopulateMonths(CboEndMonth, defaultEnd);

            CboEndYear.SelectedItem = defaultEnd.ToString();
            CboStartYear.SelectedItem = defaultStart.ToString();
            // 选中结束年的最后一个月份
            CboEndMonth.SelectedIndex = CboEndMonth.Items.Count - 1;
            CboStartMonth.SelectedIndex = 0; // 起始年选中1月
        }

        /// <summary>
        /// 为指定年份填充月份下拉框。
        /// 最大年(max_year)：1-max_month月，其余年份：1-12月；保留原选中的月份（超出范围时选最后一个月）
        /// </summary>
        private static void PopulateMonths(ComboBox monthCbo, int year)
        {
            int selected = monthCbo.SelectedIndex;
            monthCbo.Items.Clear();
            // Only the newest year is cut short. If Era5MaxDate is 2025-02, year 2025 lists 01月
            // and 02月, and every other year lists all twelve months.
            int maxM = year == Era5MaxDate.Year ? Era5MaxDate.Month : 12;
            for (int m = 1; m <= maxM; m++)
                monthCbo.Items.Add(m.ToString("D2") + "月");
            // Keeps the old position when it still fits. Index 11 in a list that now has 2 items
            // becomes 1. An old index of -1 stays -1, so nothing is selected.
            monthCbo.SelectedIndex = Math.Min(selected, monthCbo.Items.Count - 1);
        }

        /// <summary>
        /// 获取指定下拉框的字符串值，转换为年份数值
        /// </summary>
        private static int? GetSelectedYear(ComboBox yearCbo)
        {
            if (yearCbo.SelectedItem == null) return null;
            string s = yearCbo.SelectedItem.ToString();
            if (int.TryParse(s, out int y)) return y;
            return null;
        }

        /// <summary>
        /// 显示日期范围提示
        /// </summary>
        private void UpdateDateRangeHint()
        {
            TxtDateRangeHint.Text = $"ⓘ 可用: {Era5MinDate:yyyy-MM} ~ {Era5MaxDate:yyyy-MM}";
        }

        private void LoadMap()
        {
            SetBrowserEmulation();
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The page is read from an embedded manifest resource. If the resource is missing,
                // the map stays empty and only a log line is written.
                string resourceName = "EltaVex.WPF.MapResources.leaflet_map.html";

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        AppendLog("⚠️ 地图资源未找到");
                        return;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        _mapHtmlContent = reader.ReadToEnd();
                    }
                }

                // 创建 JS 回调辅助对象（JS 端通过 window.external 回调 C#）
                _scriptHelper = new MapScriptHelper(this);
                // Assigned before NavigateToString, so script on the page can call
                // window.external.OnMapClick as soon as it runs.
                MapBrowser.ObjectForScripting = _scriptHelper;

                // 加载含 Leaflet 地图 HTML
                MapBrowser.NavigateToString(_mapHtmlContent);
            }
            catch (Exception ex)
            {
                AppendLog("⚠️ 地图加载失败: " + ex.Message);
            }
        }

        private void MapBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // From now on, MapContainer_SizeChanged forwards resize notifications to the page.
            _htmlReady = true;
            // 仅同步地图中心，不修改默认值的格式
            if (TryParseCoords(out double lat, out double lng))
            {
                UpdateMapMarker(lat, lng);
            }
        }

        private void MapContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_htmlReady)
            {
                // 地图区域尺寸变化时通知 Leaflet 刷新
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try { MapBrowser.InvokeScript("onHostResize"); }
                    catch { }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void OnCoordInputChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // 输入框输入时不实时校验，点击定位按钮或地图上确认后再处理
        }

        private void BtnLocate_Click(object sender, RoutedEventArgs e)
        {
            if (TryParseCoords(out double lat, out double lng))
            {
                UpdateMapMarker(lat, lng);
            }
            else
            {
                System.Windows.MessageBox.Show("请输入有效的经纬度值", "提示",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        private bool TryParseCoords(out double lat, out double lng)
        {
            lat = 0; lng = 0;
            // TryParse uses the current culture, which matches the "F6" text that OnScriptMapClick
            // writes. Both ranges are inclusive, so 90 and -180 are accepted.
            return double.TryParse(TxtLatitude.Text.Trim(), out lat) &&
                   double.TryParse(TxtLongitude.Text.Trim(), out lng) &&
                   lat >= -90 && lat <= 90 && lng >= -180 && lng <= 180;
        }

        private void UpdateMapMarker(double lat, double lng)
        {
            try
            {
                // InvokeScript is called only after the control is loaded. Any script failure is
                // swallowed, so a bad page never blocks the coordinate input.
                if (MapBrowser.IsLoaded)
                    MapBrowser.InvokeScript("setMarker", lat, lng);
            }
            catch { }
        }

        /// <summary>由 window.external.OnMapClick 调用，在 WPF UI 线程中更新文本框</summary>
        internal void OnScriptMapClick(double lat, double lng)
        {
            // The script callback is marshalled onto the window's dispatcher before the text boxes
            // are touched. It only fills the boxes and does not move the marker.
            this.Dispatcher.Invoke(() =>
            {
                TxtLatitude.Text = lat.ToString("F6");
                TxtLongitude.Text = lng.ToString("F6");
            });
        }

        /// <summary>
        /// 年份或月份下拉框变化时：同步月份列表范围 + 跨年校验
        /// </summary>
        private void OnDateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 年份变化 → 更新月份下拉范围
            if (sender == CboStartYear)
            {
                int? year = GetSelectedYear(CboStartYear);
                if (year.HasValue) PopulateMonths(CboStartMonth, year.Value);
            }
            else if (sender == CboEndYear)
            {
                int? year = GetSelectedYear(CboEndYear);
                if (year.HasValue) PopulateMonths(CboEndMonth, year.Value);
            }
            // 跨年校验：起始日期不能晚于结束日期
            if (TryGetSelectedDate(CboStartYear, CboStartMonth, out DateTime startDt) &&
                TryGetSelectedDate(CboEndYear, CboEndMonth, out DateTime endDt))
            {
                // The end month is extended to its last day. For example, start 2024-03 and end
                // 2024-03 compare 03-01 with 03-31, which is valid.
                endDt = new DateTime(endDt.Year, endDt.Month, DateTime.DaysInMonth(endDt.Year, endDt.Month));
                if (startDt > endDt)
                {
                    TxtStatus.Text = "⚠️ 起始日期不能晚于结束日期";
                    TxtStatus.Foreground = System.Windows.Media.Brushes.Red;
                    return;
                }
            }
            TxtStatus.Text = "就绪";
            TxtStatus.Foreground = System.Windows.Media.Brushes.Gray;
        }

        /// <summary>
        /// Repeats the check in OnDateSelectionChanged, but returns a message that the download
        /// handler shows. On success, end is the last day of the end month.
        /// </summary>
        private bool IsDateRangeValid(out DateTime start, out DateTime end, out string error)
        {
            start = DateTime.MinValue; end = DateTime.MinValue;
            error = null;

            if (!TryGetSelectedDate(CboStartYear, CboStartMonth, out start))
            {
                error = "请选择有效的起始年月"; return false;
            }
            if (!TryGetSelectedDate(CboEndYear, CboEndMonth, out end))
            {
                error = "请选择有效的结束年月"; return false;
            }
            end = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month));
            if (start > end)
            {
                error = "起始日期不能晚于结束日期"; return false;
            }
            return true;
        }

        private static bool TryGetSelectedDate(ComboBox yearCbo, ComboBox monthCbo, out DateTime date)
        {
            date = DateTime.MinValue;
            if (yearCbo.SelectedItem == null || monthCbo.SelectedItem == null) return false;
            if (!int.TryParse(yearCbo.SelectedItem.ToString(), out int y)) return false;
            // Removes the "月" suffix that PopulateMonths adds, so "03月" parses as 3.
            string mStr = monthCbo.SelectedItem.ToString().Replace("月", "");
            if (!int.TryParse(mStr, out int m) || m < 1 || m > 12) return false;
            date = new DateTime(y, m, 1);
            return true;
        }

        private void OnUtcOffsetChanged(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before CboUtcOffset has been assigned.
            if (CboUtcOffset != null)
                CboUtcOffset.IsEnabled = ChkUtcOffset.IsChecked ?? false;
        }

        private async void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Prevents a second download from starting while one is already running.
            if (_isDownloading) return;

            // ===== 检查 API 密钥配置 =====
            if (!CDSConfigManager.HasApiKey)
            {
                var configResult = MessageBox.Show(
                    "首次使用需要配置 CDS-Beta API 密钥。\n\n请前往 https://cds.climate.copernicus.eu/how-to-api 获取个人访问令牌。\n\n是否现在配置？",
                    "CDS API 配置",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                if (configResult != MessageBoxResult.Yes) return;
                // Continues only if the user agrees and the configuration dialog reports success.
                if (!CDSConfigManager.ShowConfigDialog(this)) return;
            }

            // ===== 校验输入 =====
            if (!TryParseCoords(out double lat, out double lng))
            {
                MessageBox.Show("请输入有效的经纬度值（纬度: -90~90, 经度: -180~180）",
                    "参数错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!IsDateRangeValid(out DateTime startDate, out DateTime endDate, out string dateError))
            {
                MessageBox.Show(dateError, "日期错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // When the box is unchecked, times stay in UTC (offset 0). When it is checked, the
            // selected item's Tag replaces the default 8. If a Tag is present but does not parse,
            // TryParse leaves utcOffset at 0.
            int utcOffset = ChkUtcOffset.IsChecked == true ? 8 : 0; // 北京时间默认 UTC+8；不勾选时区转换则为 UTC
            if (ChkUtcOffset.IsChecked == true && CboUtcOffset.SelectedItem is System.Windows.Controls.ComboBoxItem offsetItem)
            {
                int.TryParse(offsetItem.Tag?.ToString(), out utcOffset);
            }

            // 保存对话框
            var saveDialog = new SaveFileDialog
            {
                Title = "保存 ERA5 数据文件",
                Filter = "文本文件 (*.txt)|*.txt",
                FileName = $"ERA5_100m_E{lng:F2}_N{lat:F2}_{startDate:yyyyMM}-{endDate:yyyyMM}.txt"
            };
            if (saveDialog.ShowDialog() != true) return;

            // The busy flag and the disabled controls are set before any await, so clicks during
            // the download cannot change its inputs.
            _isDownloading = true;
            SetUiDownloadState(true);

            _cts = new CancellationTokenSource();
            _downloader = new ERA5Downloader();

            // 事件订阅
            _downloader.OnStatusChanged += msg => this.Dispatcher.Invoke(() => TxtStatus.Text = msg);
            _downloader.OnProgressChanged += p => this.Dispatcher.Invoke(() => ProgressBar.Value = p);
            _downloader.OnLogMessage += msg => this.Dispatcher.Invoke(() => AppendLog(msg));

            try
            {
                // The download runs off the UI thread. The code after the await continues on the
                // UI thread, so it can set controls directly.
                await Task.Run(() => _downloader.DownloadAndSaveAsync(
                    lat, lng, startDate, endDate, saveDialog.FileName, utcOffset, _cts.Token));

                AppendLog("✅ 下载完成");
                var result = MessageBox.Show("下载完成！是否打开文件所在位置？", "完成",
                    MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                {
                    try { System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + saveDialog.FileName + "\""); }
                    catch { }
                }
            }
            catch (OperationCanceledException)
            {
                AppendLog("⏹️ 已取消");
                TxtStatus.Text = "已取消";
            }
            catch (Exception ex)
            {
                AppendLog("❌ 错误: " + ex.Message);
                TxtStatus.Text = "下载失败";
                MessageBox.Show("下载失败:\n" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success, cancel and error alike. It releases the downloader and
                // re-enables the inputs so a new download can start.
                _downloader?.Dispose();
                _downloader = null;
                _isDownloading = false;
                SetUiDownloadState(false);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the first click requests cancellation. The button stays disabled until
            // SetUiDownloadState(false) runs.
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
                AppendLog("正在取消...");
                BtnCancel.IsEnabled = false;
            }
        }

        private void SetUiDownloadState(bool downloading)
        {
            BtnDownload.IsEnabled = !downloading;
            BtnCancel.IsEnabled = downloading;
            BtnConfig.IsEnabled = !downloading;
            TxtLatitude.IsEnabled = !downloading;
            TxtLongitude.IsEnabled = !downloading;
            CboStartYear.IsEnabled = !downloading;
            CboStartMonth.IsEnabled = !downloading;
            CboEndYear.IsEnabled = !downloading;
            CboEndMonth.IsEnabled = !downloading;
            BtnLocate.IsEnabled = !downloading;
            // The progress bar is cleared only when a download ends.
            if (!downloading) ProgressBar.Value = 0;
        }

        private void AppendLog(string msg)
        {
            string time = DateTime.Now.ToString("HH:mm:ss");
            // The newest entry goes on top. Beyond 5000 characters the end is cut off, so the
            // oldest entries are lost first.
            TxtLog.Text = "[" + time + "] " + msg + "\n" + TxtLog.Text;
            if (TxtLog.Text.Length > 5000) TxtLog.Text = TxtLog.Text.Substring(0, 5000);
        }

        private void BtnClearLog_Click(object sender, RoutedEventArgs e) { TxtLog.Clear(); }

        private void BtnConfig_Click(object sender, RoutedEventArgs e)
        {
            CDSConfigManager.ShowConfigDialog(this);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "ERA5 数据下载工具\n\n" +
                "1. 点击地图选择位置，或手动输入经纬度\n" +
                "2. 选择起止年月（可用范围 1940-01 ~ 当前-1月）\n" +
                "3. 点击「开始下载」并按提示配置 CDS-Beta API 密钥（个人访问令牌）\n" +
                "4. 下载完成后保存为 TXT 文件\n\n" +
                "下载的数据包含 100m 高度风速的 U/V 分量，\n" +
                "已自动转换为风速(m/s)和风向(°)。\n\n" +
                "输出格式与「导入中尺度数据」兼容，可直接使用。\n\n" +
                "注：每个用户需使用自己的 CDS 免费账号。\n\n" +
                "⚠️ 首次使用前，请登录 CDS 网站\n(https://cds.climate.copernicus.eu)\n" +
                "搜索 ERA5 数据集并接受使用许可协议，\n否则 API 请求会失败。",
                "使用帮助", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Cancels any running download when the window closes, then releases the token source
            // and downloader.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            _downloader?.Dispose();
            _downloader = null;
            base.OnClosed(e);
        }
    }

    /// <summary>
    /// JS → C# 回调辅助类（通过 window.external 调用）
    /// </summary>
    [ComVisible(true)]
    public class MapScriptHelper
    {
        private readonly ERA5DownloadWindow _window;
        public MapScriptHelper(ERA5DownloadWindow window) { _window = window; }
        /// <summary>JS Leaflet 地图单击回调</summary>
        public void OnMapClick(double lat, double lng)
        {
            // Forwards the click to the window, which moves the call onto its own dispatcher.
            _window.OnScriptMapClick(lat, lng);
        }
    }
}
