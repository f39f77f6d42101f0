/*
 * Shows the current license from LicenseHelper in a WPF dialog and lets the user copy the machine
 * code or activate with a key. Each dialog runs on its own STA thread and is owned by Excel's
 * window. The static constructor makes sure a WPF Application exists that shuts down only
 * explicitly, so closing the dialog does not end it. Both construction and activation draw their
 * results through ShowLicense.
 */
using System;
using System.Threading;
using System.Windows;

namespace EltaVex
{
    /// <summary>
    /// 授权管理窗口：显示授权状态、到期与剩余时间、机器码，输入激活码激活
    /// </summary>
    public partial class LicenseWindow : Window
    {
        private static bool _wpfAppCreated;

        static LicenseWindow()
        {
            if (_wpfAppCreated) return;
            // An Application that already exists is reused rather than a second one being created,
            // because WPF allows only one Application per AppDomain.
            if (System.Windows.Application.Current == null)
            {
                var app = new System.Windows.Application();
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
            _wpfAppCreated = true;
        }

        /// <summary>在独立 STA 线程中打开授权管理窗口</summary>
        public static void OpenLicenseWindow()
        {
            // Each call starts a new thread, so several windows can be open at once. ShowDialog
            // blocks only that thread, not the caller's.
            var thread = new Thread(() =>
            {
                var win = new LicenseWindow();
                WindowOwnerHelper.SetOwner(win);
                win.ShowDialog();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public LicenseWindow()
        {
            InitializeComponent();
            TxtMachineCode.Text = LicenseHelper.MachineCode;
            ShowLicense(LicenseHelper.GetCurrentLicense());
        }

        /// <summary>显示授权信息</summary>
        private void ShowLicense(LicenseInfo info)
        {
            TxtStatus.Text = info.StatusText;
            TxtStatus.Foreground = info.IsValid ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Red;
            TxtExpire.Text = info.ExpireText;
            // Math.Max keeps FromSeconds from getting a negative span. For example, 90061 seconds
            // shows "1 天 1 小时 1 分", while zero or a negative value shows a dash.
            var remain = TimeSpan.FromSeconds(Math.Max(0, info.RemainSeconds));
            TxtRemain.Text = info.RemainSeconds > 0 ? $"{(int)remain.TotalDays} 天 {remain.Hours} 小时 {remain.Minutes} 分" : "——";
            TxtMessage.Text = info.Message;
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(TxtMachineCode.Text);
                MessageBox.Show("机器码已复制到剪贴板。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("复制失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            string key = TxtKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                MessageBox.Show("请输入激活码。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var info = LicenseHelper.Activate(key);
            ShowLicense(info);
            if (info.IsValid)
                MessageBox.Show("激活成功！", "授权管理", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show($"激活失败（{info.StatusText}）：{info.Message}", "授权管理", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
