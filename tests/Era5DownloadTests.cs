/*
 * Runs ERA5Downloader end to end against a CdsServer on a free loopback port. The CDS key file
 * sits in a per-instance temporary directory and is reached through the CDSAPI_RC variable. The
 * constructor picks the port, starts the server and writes the key file. Dispose clears the
 * variable, stops the server and deletes the directory. Each test calls Download, which collects
 * log lines into _log and can cancel on a status change. The test then checks the TXT, the CSV
 * kept beside it, the months the TXT parses into, or the exception raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CdsStandIn;
using Xunit;

namespace EltaVex.Tests
{
    /// <summary>
    /// 下载ERA5数据：ERA5Downloader 经 CDSApiClient 向本机 CDS 替身提交、轮询、下载并写出 TXT。
    /// CDS 配置文件由 CDSAPI_RC 指向临时文件，不触碰用户的 ~/.cdsapirc
    /// </summary>
    public class Era5DownloadTests : IDisposable
    {
        /// <summary>
        /// The server and the key file get the same token, so requests authenticate until a test
        /// rewrites the file with another key.
        /// </summary>
        private const string Token = "test-token";
        private readonly CdsServer _server;
        private readonly string _dir;
        private readonly string _rc;
        private readonly int _port;
        /// <summary>
        /// Filled by OnLogMessage during every download; tests search it for task state lines and
        /// for the note about the kept CSV.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        public Era5DownloadTests()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped at
            // once so CdsServer can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new CdsServer(_port, Token);

            _dir = Path.Combine(Path.GetTempPath(), "Era5Dl_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            _rc = Path.Combine(_dir, ".cdsapirc");
            WriteRc(Token);
            // The variable is process-wide, so these tests depend on the assembly setting in
            // TestSetup that runs tests one at a time.
            Environment.SetEnvironmentVariable("CDSAPI_RC", _rc);
        }

        public void Dispose()
        {
            // Cleared first so nothing reads a key file from a directory about to be deleted; a
            // failing delete is ignored so cleanup cannot fail the test.
            Environment.SetEnvironmentVariable("CDSAPI_RC", null);
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>
        /// Points the client at the local server's /api path; the key line is what the server
        /// compares with its token.
        /// </summary>
        private void WriteRc(string key) =>
            File.WriteAllText(_rc, $"url: http://localhost:{_port}/api\nkey: {key}\n");

        /// <summary>
        /// Every download uses the same point and a UTC offset of 8. With a token source, the
        /// handler cancels as soon as the status reports waiting for CDS, so cancellation lands
        /// while the job is being polled. Without one, the token is CancellationToken.None.
        /// </summary>
        private Task Download(DateTime start, DateTime end, string txt, CancellationTokenSource cts = null)
        {
            var downloader = new ERA5Downloader();
            downloader.OnLogMessage += _log.Add;
            if (cts != null)
                downloader.OnStatusChanged += s => { if (s == "等待 CDS 处理...") cts.Cancel(); };
            return downloader.DownloadAndSaveAsync(39.9042, 116.4074, start, end, txt, 8, cts?.Token ?? default);
        }

        [Fact]
        public async Task TwoMonths_WritesLocalTimeTxtThatImportReads_AndKeepsRawCsv()
        {
            string txt = Path.Combine(_dir, "era5.txt");
            await Download(new DateTime(2020, 1, 1), new DateTime(2020, 2, 29), txt);

            var lines = File.ReadAllLines(txt);
            // The header must exist and must not be the first line, since metadata such as the UTC
            // offset comes before it.
            int header = Array.IndexOf(lines, "Date/time\tDirection_100m [°]\tSpeed_100m [m/s]");
            Assert.True(header > 0);
            Assert.Contains("UTC_offset: 8", lines);
            var rows = lines.Skip(header + 1).ToList();
            // 1 January to 29 February 2020 is 31 + 29 = 60 days of hourly values, so 1440 rows.
            Assert.Equal(60 * 24, rows.Count);
            // Times are shifted to local time: the first UTC hour, 00:00 on 1 January, plus 8
            // gives 08:00, and 23:00 on 29 February becomes 07:00 on 1 March.
            Assert.StartsWith("2020-01-01 08:00:00\t", rows[0]);
            Assert.StartsWith("2020-03-01 07:00:00\t", rows[rows.Count - 1]);

            // 原始 CSV 保留在 TXT 旁；TXT 的风速是 CSV 中 U/V 的合成
            var csv = File.ReadAllLines(Path.ChangeExtension(txt, ".csv"));
            Assert.Equal("valid_time,u100,v100,latitude,longitude", csv[0]);
            Assert.Equal(60 * 24 + 1, csv.Length);
            var uv = csv[1].Split(',').Skip(1).Take(2).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // The speed from the first CSV row's u100 and v100, parsed with invariant culture,
            // must match the TXT speed to 5 decimals; u = 3 and v = 4 would give 5.
            Assert.Equal(Math.Sqrt(uv[0] * uv[0] + uv[1] * uv[1]), double.Parse(rows[0].Split('\t')[2]), 5);

            // 导入ERA5数据 的读取：按当地时间分到 1、2、3 月
            var parsed = (Tuple<Dictionary<int, Dictionary<int, List<double>>>, List<double>>)typeof(ERA5)
                .GetMethod("ParseFileWithDirection", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new ERA5(), new object[] { txt });
            Assert.Equal(60 * 24, parsed.Item2.Count);
            // Local times split into January 31 × 24 − 8 = 736 rows (starting at 08:00), February
            // 29 × 24 = 696, and March 8 rows from 00:00 to 07:00, totalling 1440.
            Assert.Equal(new[] { 736, 696, 8 }, parsed.Item1[2020].OrderBy(m => m.Key).Select(m => m.Value.Count));

            // CSV 数据行有无法解析的字段（如空单元格）时报错，不悄悄跳过
            string rawCsv = Path.ChangeExtension(txt, ".csv");
            File.AppendAllText(rawCsv, "2020-03-01 00:00:00,,1.5,39.9042,116.4074\n");
            Assert.Throws<InvalidDataException>(() => ERA5CsvParser.ParseCsv(rawCsv));

            // 小数点为逗号的区域设置下 TXT 仍按固定格式写出并读入；原始 CSV 被占用时日志不称已保留
            var culture = Thread.CurrentThread.CurrentCulture;
            // The latitude line must still read 39.904200 with a dot, showing the TXT is written
            // independently of the thread culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The one-day download must still succeed and write a TXT of 24 hourly rows,
                // although the old CSV cannot be replaced.
                using (File.Open(rawCsv, FileMode.Open, FileAccess.Read, FileShare.None))
                    await Download(new DateTime(2020, 1, 1), new DateTime(2020, 1, 1), txt);
                Assert.Contains("Latitude : 39.904200", File.ReadAllLines(txt));
                Assert.Equal(24, ((Tuple<Dictionary<int, Dictionary<int, List<double>>>, List<double>>)typeof(ERA5)
                    .GetMethod("ParseFileWithDirection", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new ERA5(), new object[] { txt })).Item2.Count);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            // Only the first download may log that the CSV was kept; the second, whose CSV was
            // locked, must not.
            Assert.Single(_log, l => l.Contains("原始 CSV 已保留"));
        }

        [Fact]
        public async Task WrongToken_IsRefusedWithServerMessage()
        {
            // The server rejects this key with a 401, whose status and text must reach the
            // exception message, and no TXT may be left behind.
            WriteRc("wrong-token");
            string txt = Path.Combine(_dir, "era5.txt");
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Download(new DateTime(2020, 1, 1), new DateTime(2020, 1, 31), txt));
            Assert.Contains("401", ex.Message);
            Assert.Contains("Authentication failed", ex.Message);
            Assert.False(File.Exists(txt));
        }

        [Fact]
        public async Task FailedJob_ThrowsServerReason()
        {
            // 1940 年以前没有 ERA5 数据：CDS 受理后任务失败
            string txt = Path.Combine(_dir, "era5.txt");
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Download(new DateTime(1939, 1, 1), new DateTime(1939, 1, 31), txt));
            Assert.Contains("There is no data matching your request", ex.Message);
            // Both states must be logged, showing the job was accepted and polled before it
            // failed.
            Assert.Contains(_log, l => l.Contains("任务状态: running"));
            Assert.Contains(_log, l => l.Contains("任务状态: failed"));
            Assert.False(File.Exists(txt));
        }

        [Fact]
        public async Task Cancel_WhileWaitingForCds_StopsWithoutOutput()
        {
            string txt = Path.Combine(_dir, "era5.txt");
            var cts = new CancellationTokenSource();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Download(new DateTime(2020, 1, 1), new DateTime(2020, 1, 31), txt, cts));
            Assert.DoesNotContain(_log, l => l.Contains("任务状态: successful"));
            Assert.False(File.Exists(txt));
        }

        [Fact]
        public async Task RefusesBeforeSubmitting_WhenNoKeyOrStartAfterEnd()
        {
            string txt = Path.Combine(_dir, "era5.txt");
            // The date check throws even though a valid key file is present, so the request is
            // never sent.
            await Assert.ThrowsAsync<ArgumentException>(() => Download(new DateTime(2020, 2, 1), new DateTime(2020, 1, 31), txt));

            // With the key file gone, the downloader refuses with a not-configured message instead
            // of contacting the server.
            File.Delete(_rc);
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Download(new DateTime(2020, 1, 1), new DateTime(2020, 1, 31), txt));
            Assert.Contains("未配置", ex.Message);
        }
    }
}
