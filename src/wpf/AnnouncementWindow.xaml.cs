/*
 * Shows pop-up announcements in a modal WPF window inside the add-in. ShowAnnouncements keeps only
 * the pop-up items and makes sure the window is shown on an STA thread. ShowInternal wraps each
 * item in an AnnouncementDisplayItem, whose computed properties supply the badge text and colours,
 * then binds the list and blocks until the window is closed. The constructor first ensures a WPF
 * Application exists, creating one if there is none.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;

namespace EltaVex
{
    /// <summary>
    /// 系统公告弹窗：插件启动时若有 popup=true 的公告，弹出此窗口。
    /// </summary>
    public partial class AnnouncementWindow : Window
    {
        /// <summary>
        /// This flag is static, so the Application check happens once for the whole process, across
        /// all threads.
        /// </summary>
        private static bool _wpfAppCreated = false;

        public AnnouncementWindow()
        {
            EnsureWpfApp();
            InitializeComponent();
        }

        /// <summary>
        /// 静态方法：在 STA 线程上弹出公告（线程安全）
        /// </summary>
        public static void ShowAnnouncements(List<AnnouncementInfo> announcements)
        {
            if (announcements == null || announcements.Count == 0) return;

            var popupAnns = announcements.FindAll(a => a.IsPopup);
            if (popupAnns.Count == 0) return;

            var current = Thread.CurrentThread;
            // WPF windows need an STA thread. On any other thread, a dedicated STA thread shows
            // the window, and Join blocks the caller until it closes.
            if (current.GetApartmentState() == ApartmentState.STA)
            {
                ShowInternal(popupAnns);
            }
            else
            {
                var staThread = new Thread(() => ShowInternal(popupAnns));
                staThread.SetApartmentState(ApartmentState.STA);
                staThread.Start();
                staThread.Join();
            }
        }

        private static void ShowInternal(List<AnnouncementInfo> anns)
        {
            var win = new AnnouncementWindow();
            WindowOwnerHelper.SetOwner(win);

            var items = new List<AnnouncementDisplayItem>();
            foreach (var a in anns)
            {
                items.Add(new AnnouncementDisplayItem
                {
                    Title   = a.Title,
                    Content = a.Content,
                    Type    = a.Type
                });
            }
            // The list is bound to display items rather than the raw announcements, so the badge
            // properties are available to the template.
            win.AnnList.ItemsSource = items;
            // The title shows the count only when there is more than one item; for example, 3
            // items give 系统公告（共 3 条）.
            win.Title = anns.Count == 1 ? "系统公告" : $"系统公告（共 {anns.Count} 条）";
            win.ShowDialog();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private static void EnsureWpfApp()
        {
            if (_wpfAppCreated) return;
            // Only one Application may exist per AppDomain, so an existing one is reused.
            // OnExplicitShutdown keeps a newly created one alive after this window closes, so
            // later windows can still open.
            if (Application.Current == null)
            {
                var app = new Application();
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }
            _wpfAppCreated = true;
        }
    }

    /// <summary>
    /// 公告弹窗条目显示模型（将服务器返回的 Type 映射为本地化显示文本与颜色）
    /// </summary>
    public class AnnouncementDisplayItem
    {
        public string Title   { get; set; } = "";
        public string Content { get; set; } = "";
        public string Type    { get; set; } = "notice";

        public System.Windows.Media.Brush TypeBadgeBg
        {
            get
            {
                // Any Type other than "warning" or "important", including null, falls to the
                // default notice styling. Each read creates a new brush.
                switch (Type)
                {
                    case "warning":   return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(255, 255, 243, 224));
                    case "important": return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(255, 252, 228, 236));
                    default:          return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(255, 232, 240, 254));
                }
            }
        }

        public string TypeBadgeText
        {
            get
            {
                // For example, "warning" yields the ⚠ label with a light orange background and an
                // orange foreground.
                switch (Type)
                {
                    case "warning":   return "⚠ 警告";
                    case "important": return "❗ 重要";
                    default:          return "ℹ 通知";
                }
            }
        }

        public System.Windows.Media.Brush TypeBadgeFg
        {
            get
            {
                switch (Type)
                {
                    case "warning":   return System.Windows.Media.Brushes.Orange;
                    case "important": return System.Windows.Media.Brushes.Red;
                    default:          return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(26, 115, 232));
                }
            }
        }
    }
}
