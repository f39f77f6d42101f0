/*
 * A WPF window for batch Gauss projection conversions that can be opened from a host with no WPF
 * Application. Open starts a new STA thread per window. The static constructor ensures an
 * Application exists that does not shut down when windows close. BtnConvert_Click splits the input
 * into lines and fields and parses each value as a decimal or DMS number. It sends each pair to
 * AppendForwardResult or AppendReverseResult according to the mode combo box. Both append one
 * result or error line to a shared StringBuilder, which is then shown with a summary.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace EltaVex
{
    /// <summary>
    /// 高斯投影坐标正反算转换窗口 — WPF 窗口，支持椭球选择和批量转换
    /// <para>每次打开创建新窗口，支持多窗口共存</para>
    /// <para>转换逻辑委托给 GaussConverter 静态类处理</para>
    /// </summary>
    public partial class GaussConverterWindow : Window
    {
        private const double EastOffset = 500000.0;
        private static bool _wpfAppCreated;

        /// <summary>
        /// Runs once before the first window is created. OnExplicitShutdown keeps the created
        /// Application alive after any window closes, so later windows can still open.
        /// </summary>
        static GaussConverterWindow()
        {
            if (_wpfAppCreated) return;
            if (System.Windows.Application.Current == null)
            {
                var app = new System.Windows.Application();
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
            _wpfAppCreated = true;
        }

        /// <summary>每次打开都创建新窗口，支持多个转换窗口并存</summary>
        public static void Open()
        {
            // WPF windows need an STA thread with its own dispatcher. ShowDialog runs this
            // thread's message loop until the window closes, so each call gets an independent
            // window and Open returns immediately.
            var thread = new Thread(() =>
            {
                var win = new GaussConverterWindow();
                WindowOwnerHelper.SetOwner(win);
                win.ShowDialog();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public GaussConverterWindow()
        {
            InitializeComponent();
        }

        // =====================================================================
        //  属性
        // =====================================================================

        /// <summary>当前选中的椭球类型</summary>
        private GaussConverter.Ellipsoid SelectedEllipsoid =>
            (GaussConverter.Ellipsoid)CboEllipsoid.SelectedIndex;

        /// <summary>当前是否为正算模式（经纬度→高斯）</summary>
        private bool IsForwardMode =>
            CboMode.SelectedIndex == 0;

        /// <summary>用户输入的中央子午线经度（度），默认120</summary>
        private double CentralMeridian
        {
            get
            {
                // Text that fails to parse, or a value of 0 or below, falls back to 120; reverse
                // conversions of 6-digit eastings use this value too.
                if (double.TryParse(TxtL0.Text.Trim(), out double v) && v > 0)
                    return v;
                return 120.0;
            }
        }

        /// <summary>是否输出带号（正算：在Y(东)坐标前加带号）</summary>
        private bool AddBandNo => ChkAddBand.IsChecked == true;

        // =====================================================================
        //  3度带计算
        // =====================================================================

        private (int zone, double l0) Calc3DegreeBand(double lon)
        {
            // For example, lon 118.6 gives floor(120.1 / 3) = 40 and meridian 120. The +1.5
            // centres each band on a multiple of 3, so 121.49 still maps to zone 40.
            int zone = (int)Math.Floor((lon + 1.5) / 3.0);
            double l0 = zone * 3.0;
            return (zone, l0);
        }

        // =====================================================================
        //  事件处理
        // =====================================================================

        private void CboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TxtInputHint == null) return; // WPF XAML 回调可能在组件初始化前触发

            if (IsForwardMode)
            {
                TxtInputHint.Text = "  （经度, 纬度，每行一组，支持度分秒）";
                TxtOutputHint.Text = "  （Y(东), X(北)，每行一组）";
            }
            else
            {
                TxtInputHint.Text = "  （Y(东), X(北)，每行一组）";
                TxtOutputHint.Text = "  （经度, 纬度，每行一组）";
            }
            // Band prefixes are only added in forward mode; reverse mode detects them from the
            // easting's digit count instead.
            ChkAddBand.IsEnabled = IsForwardMode; // 反算模式下禁用带号
        }

        private void BtnClearInput_Click(object sender, RoutedEventArgs e)
        {
            TxtInput.Clear();
            TxtOutput.Clear();
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(TxtOutput.Text))
            {
                try
                {
                    // Clipboard access can throw while another process holds the clipboard; the
                    // failure is ignored.
                    System.Windows.Clipboard.SetText(TxtOutput.Text);
                }
                catch { }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnConvert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string input = TxtInput.Text.Trim();
                if (string.IsNullOrEmpty(input))
                {
                    TxtOutput.Text = "请输入数据";
                    return;
                }

                // RemoveEmptyEntries drops blank lines and the empty piece left between a carriage
                // return and a line feed.
                string[] lines = input.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var sb = new StringBuilder();
                int okCount = 0, errCount = 0;

                foreach (string rawLine in lines)
                {
                    string line = rawLine.Trim();
                    if (string.IsNullOrEmpty(line)) continue;

                    // Fields may be separated by an ASCII comma, full-width comma, space or tab.
                    // Only the first two are used, and any further fields are ignored.
                    string[] parts = line.Split(new[] { ',', '，', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                    {
                        sb.AppendLine("[错误] 无法解析: " + line);
                        errCount++;
                        continue;
                    }

                    string p1s = parts[0].Trim();
                    string p2s = parts[1].Trim();

                    if (!TryParseDouble(p1s, out double p1) || !TryParseDouble(p2s, out double p2))
                    {
                        sb.AppendLine("[错误] 无法解析数值: " + line);
                        errCount++;
                        continue;
                    }

                    try
                    {
                        if (IsForwardMode)
                        {
                            // Input order is longitude then latitude, but AppendForwardResult
                            // takes latitude first, hence the swap.
                            AppendForwardResult(sb, p2, p1);
                        }
                        else
                        {
                            // AppendReverseResult has already written its own error line when it
                            // returns false, so only the counter changes here.
                            if (!AppendReverseResult(sb, p1, p2)) { errCount++; continue; }
                        }
                        okCount++;
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine("[错误] " + line + ": " + ex.Message);
                        errCount++;
                    }
                }

                // No summary is written when every line failed, so the output then holds only
                // error lines.
                if (okCount > 0 && errCount > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine($"── 共 {okCount + errCount} 条：成功 {okCount}，失败 {errCount} ──");
                }
                else if (okCount > 0)
                {
                    sb.AppendLine($"── 共 {okCount} 条，全部成功 ──");
                }

                TxtOutput.Text = sb.ToString().TrimEnd();
            }
            catch (Exception ex)
            {
                TxtOutput.Text = "转换异常: " + ex.Message;
            }
        }

        // =====================================================================
        //  正算输出
        // =====================================================================

        /// <summary>
        /// 正算：纬度 lat，经度 lon → 输出 Y(东), X(北)
        /// <para>使用 GaussConverter.ForwardPlain 计算高斯坐标</para>
        /// <para>  - 输出带号：Y 前加 带号 × 10⁶（带号 = 中央子午线 / 3）</para>
        /// <para>  - 不输出带号：输出纯高斯坐标</para>
        /// </summary>
        private void AppendForwardResult(StringBuilder sb, double lat, double lon)
        {
            double l0 = CentralMeridian;
            // ForwardPlain returns (east, north), so y is the easting and x the northing, matching
            // the Y, X output order.
            var (y, x) = GaussConverter.ForwardPlain(lat, lon, SelectedEllipsoid, l0, EastOffset);

            if (AddBandNo)
            {
                // The band number is always the meridian divided by 3: 120 gives 40, which turns
                // an easting of 512,345.678 into 40,512,345.678.
                int bandNo = (int)Math.Round(l0 / 3.0);
                y = bandNo * 1000000.0 + y;
            }
            sb.AppendLine($"{y:F3},\t{x:F3}");
        }

        /// <summary>
        /// 反算：输入 Y(东), X(北) → 输出 经度, 纬度（十进制度）
        /// <para>输入格式：</para>
        /// <para>  - 有带号: Y=19500000.015 或 Y=11374611.703（8位整数，前2位=带号）</para>
        /// <para>  - 无带号: Y=500000.015 或 Y=374611.703（6位整数），使用输入的中央子午线</para>
        /// </summary>
        /// <returns>格式错误（已写入错误行）时为 false</returns>
        private bool AppendReverseResult(StringBuilder sb, double y, double x)
        {
            // 校验格式：Y整数位 = 6(无带号)或8(含带号前缀), X整数位 = 7
            if (y <= 0)
            {
                sb.AppendLine($"[错误] Y={y} 应为正数");
                return false;
            }
            if (x <= 0)
            {
                sb.AppendLine($"[错误] X={x} 应为正数");
                return false;
            }

            // Digit counts come from the truncated integer part. The northing must lie between
            // 1,000,000 and 9,999,999.999 m, and the easting must have 6 digits (no prefix) or 8
            // digits (2-digit prefix).
            string xInt = ((long)x).ToString();
            if (xInt.Length != 7)
            {
                sb.AppendLine($"[错误] X={x} 整数部分为{xInt.Length}位，应为7位");
                return false;
            }

            string yInt = ((long)y).ToString();
            int yLen = yInt.Length;
            if (yLen != 6 && yLen != 8)
            {
                sb.AppendLine($"[错误] Y={y} 整数部分为{yLen}位，应为6位（不含带号）或8位（含带号）");
                return false;
            }

            double rawX = y;         // 反算公式坐标的东坐标
            double centralMeridian = CentralMeridian;

            if (yLen == 8)
            {
                // An 8-digit easting is split into zone and raw easting: 40,512,345.678 gives zone
                // 40, raw easting 512,345.678 and meridian 120, overriding the meridian typed in
                // the window.
                int detectedZone = int.Parse(yInt.Substring(0, 2));
                rawX = y - detectedZone * 1000000.0;
                centralMeridian = detectedZone * 3.0;
            }

            var (lat, lon) = GaussConverter.ReversePlain(rawX, x, SelectedEllipsoid, centralMeridian, EastOffset);
            // Longitude is written first, matching the forward-mode input order.
            sb.AppendLine($"{lon:F8},\t{lat:F8}");
            return true;
        }

        // =====================================================================
        //  辅助方法
        // =====================================================================

        /// <summary>
        /// 解析双精度浮点数，支持度分秒格式和十进制格式
        /// </summary>
        private bool TryParseDouble(string s, out double result)
        {
            result = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;

            // Any degree, minute or second marker sends the text to FromDms; if that yields NaN,
            // the plain number parse below runs instead.
            if (s.Contains("°") || s.Contains("′") || s.Contains("″") || s.Contains("'") || s.Contains("\""))
            {
                double dms = GaussConverter.FromDms(s);
                if (!double.IsNaN(dms)) { result = dms; return true; }
            }

            // Parsing uses the current culture's number format.
            return double.TryParse(s, out result);
        }
    }
}
