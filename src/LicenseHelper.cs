/*
 * Tracks the plugin's license state against a server using JSON HTTP POSTs: Heartbeat and Activate
 * send the machine fingerprint and version, and the parsed answer becomes a LicenseInfo kept in
 * _current. Heartbeat also replaces LatestVersion and Announcements, which NeedForceUpdate and
 * callers read afterwards. StartHeartbeat repeats Heartbeat on a timer. GetCurrentLicense reuses
 * _current only while it is valid and otherwise runs a heartbeat on the calling thread.
 * CheckLicenseAndForceUpdate combines both results into a gate that shows message boxes, and a
 * small JSON file in local app data records announcement ids.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace EltaVex
{
    /// <summary>
    /// Snapshot of one server answer, or of a failed call when Status is NetworkError; the text
    /// properties turn it into display strings.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseStatus Status { get; set; }
        public String Message { get; set; } = "";
        public DateTime? ExpireTime { get; set; }
        public long RemainSeconds { get; set; }
        public bool IsTrial { get; set; }

        public String StatusText
        {
            get
            {
                // The trial check runs before the switch because a trial license also has Status
                // Activated and would otherwise show as plain activated.
                if (Status == LicenseStatus.Activated && IsTrial) return "试用中";
                switch (Status)
                {
                    case LicenseStatus.Activated: return "已激活";
                    case LicenseStatus.Expired: return "已过期";
                    case LicenseStatus.NotActivated: return "未激活";
                    case LicenseStatus.NetworkError: return "网络异常（离线模式）";
                    case LicenseStatus.Banned: return "已被封禁";
                    default: return "未知";
                }
            }
        }

        public String ExpireText =>
            ExpireTime.HasValue
                ? ExpireTime.Value.ToString("yyyy-MM-dd HH:mm:ss")
                : "——";

        /// <summary>
        /// Only Activated counts as valid, so Expired, Banned, NotActivated and NetworkError
        /// (offline) all make CheckLicenseAndForceUpdate refuse.
        /// </summary>
        public Boolean IsValid => Status == LicenseStatus.Activated;
    }

    public class VersionInfo
    {
        public String Version { get; set; } = "";
        public Int32 VersionCode { get; set; }
        public String Title { get; set; } = "";
        public String Changelog { get; set; } = "";
        public String DownloadUrl { get; set; } = "";
        public String FileSize { get; set; } = "";
        public String FileMd5 { get; set; } = "";
        public Boolean ForceUpdate { get; set; }
        public String MinVersion { get; set; } = "";
    }

    /// <summary>
    /// Element type of the announcements list in a heartbeat answer; ShowOnce keeps its true
    /// default when the server sends no value for it.
    /// </summary>
    public class AnnouncementInfo
    {
        public Int32 Id { get; set; }
        public String Title { get; set; } = "";
        public String Content { get; set; } = "";
        public String Type { get; set; } = "notice";
        public Boolean IsPopup { get; set; }               // 是否弹窗展示
        public Boolean ShowOnce { get; set; } = true;
    }

    /// <summary>
    /// 授权助手：机器码、心跳（授权状态、最新版本、公告）、激活、功能授权检查
    /// <para>服务器地址取自插件配置文件 EltaVex.dll.config 的 appSettings「LicenseServerUrl」</para>
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// One client is shared by all calls, and its 8-second timeout bounds how long a
        /// synchronous Heartbeat or Activate can block its caller.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
        private static readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        /// <summary>
        /// Serializes Heartbeat so a timer tick and an on-demand call never interleave their writes
        /// to _current, LatestVersion and Announcements.
        /// </summary>
        private static readonly object _sync = new object();
        private static System.Threading.Timer _heartbeatTimer;
        private static LicenseInfo _current;          // 最近一次服务器应答；null 表示尚无应答

        /// <summary>心跳间隔</summary>
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(10);

        /// <summary>每次心跳结束后触发（任意线程）</summary>
        public static event EventHandler HeartbeatCompleted;

        /// <summary>最近一次心跳下发的最新版本（无则 null）</summary>
        public static VersionInfo LatestVersion { get; private set; }

        /// <summary>最近一次心跳下发的公告</summary>
        public static List<AnnouncementInfo> Announcements { get; private set; } = new List<AnnouncementInfo>();

        #region 版本

        /// <summary>插件自身版本（程序集版本，取 主.次.修订 三段）</summary>
        public static Version CurrentVersion
        {
            get
            {
                var v = typeof(LicenseHelper).Assembly.GetName().Version;
                return new Version(v.Major, v.Minor, v.Build);
            }
        }

        /// <summary>
        /// 插件自身版本号，与服务器的 VersionCode 比较：主×10000 + 次×100 + 修订（1.0.0 → 10000，1.2.3 → 10203）
        /// </summary>
        public static int CurrentVersionCode =>
            CurrentVersion.Major * 10000 + CurrentVersion.Minor * 100 + CurrentVersion.Build;

        /// <summary>
        /// 是否必须强制更新：最新版本比本插件新，且服务器要求强制更新或本插件低于最低可用版本
        /// </summary>
        public static bool NeedForceUpdate
        {
            get
            {
                var v = LatestVersion;
                // Example: plugin 1.2.3 (10203), server VersionCode 10300, ForceUpdate false,
                // MinVersion 1.2.5, so 1.2.3 < 1.2.5 gives true; with a server code of 10203 or
                // lower the result is false whatever the flags say.
                if (v == null || v.VersionCode <= CurrentVersionCode) return false;
                if (v.ForceUpdate) return true;
                return !string.IsNullOrEmpty(v.MinVersion) && CurrentVersion < Version.Parse(v.MinVersion);
            }
        }

        #endregion

        #region 机器码

        private static string _machineCode;

        /// <summary>本机机器码：机器名、处理器数量与型号、系统位数的 MD5（大写十六进制）</summary>
        public static string MachineCode
        {
            get
            {
                // Computed on first read and cached for every later read.
                if (_machineCode != null) return _machineCode;
                string facts = string.Join("|",
                    Environment.MachineName,
                    Environment.ProcessorCount,
                    Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"),
                    Environment.Is64BitOperatingSystem);
                using (var md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(facts));
                    // BitConverter gives dash-separated byte pairs; removing the dashes leaves 32
                    // uppercase hex characters.
                    _machineCode = BitConverter.ToString(hash).Replace("-", "");
                }
                return _machineCode;
            }
        }

        #endregion

        #region 心跳与激活

        /// <summary>启动定时心跳（首次立即在后台执行，不阻塞调用方）</summary>
        public static void StartHeartbeat()
        {
            // A second call does nothing; holding the timer in this static field also keeps it
            // from being garbage-collected.
            if (_heartbeatTimer != null) return;
            // Due time zero runs the first Heartbeat at once on a thread-pool thread, then once
            // every HeartbeatInterval.
            _heartbeatTimer = new System.Threading.Timer(_ => Heartbeat(), null, TimeSpan.Zero, HeartbeatInterval);
        }

        /// <summary>
        /// 当前授权：已有有效应答时直接返回；尚无应答或当前无效时立即同步心跳一次（尚无应答不算有效）
        /// </summary>
        public static LicenseInfo GetCurrentLicense()
        {
            var info = _current;
            // Expired or NetworkError results are invalid, so every call in that state costs a
            // blocking network round trip until a valid answer is stored.
            return info != null && info.IsValid ? info : Heartbeat();
        }

        /// <summary>心跳一次：更新授权状态、最新版本与公告，然后触发 HeartbeatCompleted</summary>
        public static LicenseInfo Heartbeat()
        {
            LicenseInfo info;
            lock (_sync)
            {
                try
                {
                    // Any failure from here on (unreadable server URL setting, HTTP error status,
                    // timeout, unparsable JSON or fields) lands in the catch and becomes a
                    // NetworkError result.
                    var answer = Post("api/heartbeat", new Dictionary<string, object>
                    {
                        ["machineCode"] = MachineCode,
                        ["version"] = CurrentVersion.ToString()
                    });
                    info = ToLicenseInfo(answer);

                    var ver = answer.GetValueOrDefaultNetFx("latestVersion");
                    // A null latestVersion clears LatestVersion, so NeedForceUpdate turns false
                    // after this heartbeat.
                    LatestVersion = ver == null ? null : _json.ConvertToType<VersionInfo>(ver);
                    var anns = answer.GetValueOrDefaultNetFx("announcements");
                    Announcements = anns == null
                        ? new List<AnnouncementInfo>()
                        : _json.ConvertToType<List<AnnouncementInfo>>(anns);
                }
                catch (Exception ex)
                {
                    // On failure LatestVersion and Announcements keep their previous values; only
                    // the license becomes NetworkError.
                    info = NetworkError(ex);
                }
                _current = info;
            }
            // Raised after the lock is released, on whichever thread ran the heartbeat, often a
            // timer thread, so UI handlers need to marshal to their own thread.
            HeartbeatCompleted?.Invoke(null, EventArgs.Empty);
            return info;
        }

        /// <summary>用激活码激活本机，返回服务器答复的新授权状态</summary>
        public static LicenseInfo Activate(string key)
        {
            LicenseInfo info;
            try
            {
                // Runs without _sync and leaves LatestVersion and Announcements untouched; the
                // answer, or a NetworkError on failure, simply replaces _current.
                info = ToLicenseInfo(Post("api/activate", new Dictionary<string, object>
                {
                    ["machineCode"] = MachineCode,
                    ["key"] = key,
                    ["version"] = CurrentVersion.ToString()
                }));
            }
            catch (Exception ex)
            {
                info = NetworkError(ex);
            }
            _current = info;
            return info;
        }

        /// <summary>授权服务器地址（每次读取配置文件，修改后无需重启）</summary>
        private static string ServerUrl
        {
            get
            {
                // CodeBase is a file URI; LocalPath turns it into a disk path, and
                // OpenExeConfiguration opens that path with .config appended.
                string dll = new Uri(typeof(LicenseHelper).Assembly.CodeBase).LocalPath;
                var config = System.Configuration.ConfigurationManager.OpenExeConfiguration(dll);
                // Trailing slashes collapse to exactly one, so appending api/heartbeat never
                // yields a double slash; a missing entry throws here, inside the callers' try.
                return config.AppSettings.Settings["LicenseServerUrl"].Value.TrimEnd('/') + "/";
            }
        }

        private static Dictionary<string, object> Post(string api, Dictionary<string, object> body)
        {
            var content = new StringContent(_json.Serialize(body), Encoding.UTF8, "application/json");
            // Blocks on .Result, so failures arrive wrapped in AggregateException, which
            // NetworkError unwraps.
            using (var resp = _http.PostAsync(ServerUrl + api, content).Result)
            {
                resp.EnsureSuccessStatusCode();
                return _json.Deserialize<Dictionary<string, object>>(resp.Content.ReadAsStringAsync().Result);
            }
        }

        private static LicenseInfo ToLicenseInfo(Dictionary<string, object> answer)
        {
            // The expiry is read as a string and parsed with invariant culture; a null or empty
            // value means no expiry.
            var expire = answer.GetValueOrDefaultNetFx("expireTime") as string;
            return new LicenseInfo
            {
                Status = (LicenseStatus)Convert.ToInt32(answer.GetValueOrDefaultNetFx("status")),
                Message = answer.GetValueOrDefaultNetFx("message") as string ?? "",
                ExpireTime = string.IsNullOrEmpty(expire)
                    ? (DateTime?)null
                    : DateTime.Parse(expire, System.Globalization.CultureInfo.InvariantCulture),
                RemainSeconds = Convert.ToInt64(answer.GetValueOrDefaultNetFx("remainSeconds")),
                IsTrial = Convert.ToBoolean(answer.GetValueOrDefaultNetFx("isTrial"))
            };
        }

        private static LicenseInfo NetworkError(Exception ex)
        {
            // GetBaseException reaches the innermost cause, e.g. the TaskCanceledException from a
            // timeout, so the message names the real error.
            var inner = ex is AggregateException ? ex.GetBaseException() : ex;
            return new LicenseInfo
            {
                Status = LicenseStatus.NetworkError,
                Message = "无法连接授权服务器：" + inner.Message
            };
        }

        #endregion

        #region 功能授权检查

        /// <summary>
        /// 功能使用前的授权检查：授权有效且无待执行的强制更新时返回 true；否则提示原因并返回 false
        /// </summary>
        public static bool CheckLicenseAndForceUpdate()
        {
            var info = GetCurrentLicense();
            // The license is checked first, so an unlicensed user sees only the license message
            // even when an update is also due.
            if (!info.IsValid)
            {
                System.Windows.Forms.MessageBox.Show(
                    $"授权状态：{info.StatusText}\n\n{info.Message}\n\n请在「授权管理」中激活后使用此功能。",
                    "授权验证",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            // LatestVersion is non-null inside this branch because NeedForceUpdate returns false
            // when it is null.
            if (NeedForceUpdate)
            {
                System.Windows.Forms.MessageBox.Show(
                    $"软件需要更新到 v{LatestVersion.Version} 才能继续使用。",
                    "强制更新",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }

        #endregion

        #region 已弹出公告记录

        /// <summary>已弹出的“只弹一次”公告 Id 记录文件：%LocalAppData%\EltaVex\shown_announcements.json</summary>
        private static string ShownIdsPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EltaVex", "shown_announcements.json");

        /// <summary>
        /// A missing file yields an empty set; the stored JSON int array is loaded into a set, so
        /// duplicate ids collapse.
        /// </summary>
        public static HashSet<int> LoadShownAnnouncementIds()
        {
            if (!File.Exists(ShownIdsPath)) return new HashSet<int>();
            return new HashSet<int>(_json.Deserialize<int[]>(File.ReadAllText(ShownIdsPath)));
        }

        /// <summary>
        /// Creates the folder first (no effect if it exists), then overwrites the whole file with
        /// the ids as a JSON array, the format the loader reads back.
        /// </summary>
        public static void SaveShownAnnouncementIds(IEnumerable<int> ids)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ShownIdsPath));
            File.WriteAllText(ShownIdsPath, _json.Serialize(ids));
        }

        #endregion
    }
}
