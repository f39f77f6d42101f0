/*
 * Tests LicenseHelper and Update against a LicenseServer on a free loopback port. A test that
 * needs the server starts it with optional JSON data in a per-instance directory. It then writes
 * the server's URL into the plug-in's own config file as LicenseServerUrl. Dispose stops the
 * server and writes the original URL back. LicenseHelper keeps its results in static members such
 * as NeedForceUpdate, LatestVersion and Announcements, which tests read after each call. Message
 * boxes raised by the license gate are read and closed by the timer in CheckGate.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using LicenseServerStandIn;
using Xunit;
using WinForms = System.Windows.Forms;

namespace EltaVex.Tests
{
    /// <summary>授权：功能授权检查、心跳（强制更新、公告）、已弹出公告记录、下载更新（本机授权服务器替身）</summary>
    public class LicenseTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EltaVexLicense_" + Guid.NewGuid().ToString("N"));
        private readonly string _originalUrl;
        private LicenseServer _server;

        public LicenseTests()
        {
            Directory.CreateDirectory(_dir);
            // Saved so Dispose can restore the setting, because SetServerUrl changes the config
            // file itself.
            _originalUrl = Config().AppSettings.Settings["LicenseServerUrl"].Value;
        }

        public void Dispose()
        {
            _server?.Dispose();
            SetServerUrl(_originalUrl);
        }

        #region 辅助

        /// <summary>插件配置文件 EltaVex.dll.config</summary>
        private static Configuration Config() => ConfigurationManager.OpenExeConfiguration(
            new Uri(typeof(LicenseHelper).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Save writes to the config file on disk, so the new URL persists beyond this object until
        /// Dispose restores it.
        /// </summary>
        private static void SetServerUrl(string url)
        {
            // Config opens the plug-in assembly's path plus ".config"; CodeBase is a URI, hence
            // the conversion to a local path.
            var config = Config();
            config.AppSettings.Settings["LicenseServerUrl"].Value = url;
            config.Save();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>启动替身服务器（数据文件 json 为 null 表示无新版本、无公告），并把插件配置指向它</summary>
        private void StartServer(string json)
        {
            string data = null;
            if (json != null)
            {
                data = Path.Combine(_dir, "data.json");
                File.WriteAllText(data, json, Encoding.UTF8);
            }
            _server = new LicenseServer(FreePort(), data);
            SetServerUrl(_server.Url);
        }

        private void StartServerWithVersion(int versionCode, bool forceUpdate, string minVersion, string announcements = "[]")
        {
            // The JSON is built by concatenation, so minVersion and announcements are inserted
            // exactly as given; the download URL inside it is only compared, never fetched.
            StartServer("{\"latestVersion\":{\"version\":\"1.2.0\",\"versionCode\":" + versionCode +
                        ",\"downloadUrl\":\"http://localhost/files/EltaVex_Setup_1.2.0.exe\",\"forceUpdate\":" +
                        (forceUpdate ? "true" : "false") + ",\"minVersion\":\"" + minVersion + "\"}," +
                        "\"announcements\":" + announcements + "}");
        }

        /// <summary>执行授权检查，用定时器读取并关闭弹出的消息框，返回（结果，消息框文字）</summary>
        private static (bool ok, string text) CheckGate()
        {
            string text = null;
            // A Forms timer ticks only while a message loop runs, here the loop of the modal
            // message box. So the handler runs while CheckLicenseAndForceUpdate is still blocked.
            using (var timer = new WinForms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The first open form is taken as the message box: its private msgbox_text is
                    // read, and setting DialogResult closes it. text stays null if no form ever
                    // appears.
                    foreach (WinForms.Form f in WinForms.Application.OpenForms)
                    {
                        text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string;
                        f.DialogResult = WinForms.DialogResult.OK;
                        return;
                    }
                };
                timer.Start();
                bool ok = LicenseHelper.CheckLicenseAndForceUpdate();
                return (ok, text);
            }
        }

        #endregion

        #region 功能授权检查

        [Fact]
        public void Gate_RefusesWithReason_ThroughStandInAndWhenNoServerAnswers()
        {
            StartServer(null);
            var (ok, text) = CheckGate();
            Assert.False(ok);
            Assert.Contains("未激活", text);
            Assert.Contains(LicenseHelper.MachineCode, text);   // 服务器答复的说明

            // From here the check gets no answer and falls back to the offline network error
            // status.
            _server.Dispose();   // 服务器不再应答
            (ok, text) = CheckGate();
            Assert.False(ok);
            Assert.Contains("网络异常（离线模式）", text);
            Assert.Equal(LicenseStatus.NetworkError, LicenseHelper.GetCurrentLicense().Status);
        }

        [Fact]
        public void Activate_IsRefusedByStandIn()
        {
            StartServer(null);
            var info = LicenseHelper.Activate("EVX-1234-5678");
            Assert.False(info.IsValid);
            Assert.Contains("EVX-1234-5678", info.Message);
        }

        #endregion

        #region 心跳：强制更新与公告

        [Fact]
        public void Heartbeat_BringsForcedUpdateAndAnnouncements()
        {
            StartServerWithVersion(10200, true, "", "[" +
                "{\"id\":7,\"title\":\"维护通知\",\"content\":\"今晚维护\",\"type\":\"warning\",\"isPopup\":true,\"showOnce\":true}," +
                "{\"id\":8,\"title\":\"普通公告\",\"content\":\"内容\",\"isPopup\":false,\"showOnce\":false}]");
            int raised = 0;
            // The event is static, so the handler is removed in finally to keep it from counting
            // in later tests.
            EventHandler onCompleted = (s, e) => raised++;
            LicenseHelper.HeartbeatCompleted += onCompleted;
            try { LicenseHelper.Heartbeat(); }
            finally { LicenseHelper.HeartbeatCompleted -= onCompleted; }

            // One Heartbeat call raises HeartbeatCompleted exactly once.
            Assert.Equal(1, raised);
            Assert.True(LicenseHelper.NeedForceUpdate);
            Assert.Equal("1.2.0", LicenseHelper.LatestVersion.Version);
            Assert.Equal("http://localhost/files/EltaVex_Setup_1.2.0.exe", LicenseHelper.LatestVersion.DownloadUrl);
            Assert.Equal(2, LicenseHelper.Announcements.Count);
            var a = LicenseHelper.Announcements[0];
            Assert.Equal((7, "维护通知", "今晚维护", "warning", true, true), (a.Id, a.Title, a.Content, a.Type, a.IsPopup, a.ShowOnce));
            Assert.False(LicenseHelper.Announcements[1].ShowOnce);
        }

        /// <summary>本插件 1.0.0（版本号 10000）：只有更新的版本才可能强制；未标强制时看最低可用版本</summary>
        [Theory]
        [InlineData(10200, false, "", false)]       // 有新版本，但非强制
        [InlineData(10200, false, "1.1.0", true)]   // 低于最低可用版本
        [InlineData(10000, true, "", false)]        // 已是最新版本
        public void NeedForceUpdate_FollowsVersionRules(int versionCode, bool forceUpdate, string minVersion, bool expected)
        {
            StartServerWithVersion(versionCode, forceUpdate, minVersion);
            // For the middle case, versionCode 10200 is not flagged as forced, but the plug-in's
            // 1.0.0 is below minVersion 1.1.0, so an update is still forced.
            LicenseHelper.Heartbeat();
            Assert.Equal(expected, LicenseHelper.NeedForceUpdate);
        }

        [Fact]
        public void ShownAnnouncementIds_SurviveReload()
        {
            // The ids go to the local data directory, which TestSetup redirects to a temporary
            // folder.
            LicenseHelper.SaveShownAnnouncementIds(new[] { 3, 7 });
            var ids = LicenseHelper.LoadShownAnnouncementIds();
            Assert.True(ids.Contains(3) && ids.Contains(7) && ids.Count == 2);
        }

        #endregion

        #region 下载更新

        [Fact]
        public async Task Update_DownloadsAndStartsInstaller()
        {
            StartServer("{}");
            // 无害的“安装程序”：一个立即退出的托管程序（Mono 下 Process.Start 用 mono 运行托管 exe）
            var name = new AssemblyName("EltaVexSetupStandIn");
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, _dir);
            var tb = ab.DefineDynamicModule(name.Name, "EltaVex_Setup_9.9.9.exe").DefineType("Setup");
            var main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            tb.CreateType();
            ab.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            ab.Save("EltaVex_Setup_9.9.9.exe");

            var (ok, message) = await Update.DownloadAndInstallAsync(_server.Url + "files/EltaVex_Setup_9.9.9.exe");
            Assert.True(ok, message);
            // The copy saved in the temporary directory must equal the served file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "EltaVex_Setup_9.9.9.exe")),
                File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "EltaVex_Setup_9.9.9.exe")));
        }

        /// <summary>服务器上没有该文件 → 下载失败；下载到的不是可执行程序（Linux/Mono 下无法启动）→ 启动失败</summary>
        [Theory]
        [InlineData("missing.exe", "下载更新失败")]
        [InlineData("readme.txt", "启动安装程序失败")]
        public async Task Update_FailsCleanly(string file, string expected)
        {
            StartServer("{}");
            File.WriteAllText(Path.Combine(_dir, "readme.txt"), "不是安装程序");
            var (ok, message) = await Update.DownloadAndInstallAsync(_server.Url + "files/" + file);
            Assert.False(ok);
            // The message prefix names the stage that failed, download or start.
            Assert.StartsWith(expected, message);
        }

        #endregion
    }
}
