// 替身：EltaVex 授权服务器（真实服务器不可得）。运行于本机 localhost，接口与 LicenseHelper 调用的一致：
//   POST /api/heartbeat {machineCode, version}      → {status, message, expireTime, remainSeconds, isTrial, latestVersion, announcements}
//   POST /api/activate  {machineCode, key, version} → {status, message, expireTime, remainSeconds, isTrial}
//   GET  /files/{文件名}                            → 数据文件所在目录中的文件（安装包下载）
// status 为 EltaVex.LicenseStatus 的数值，expireTime 为 "yyyy-MM-dd HH:mm:ss" 或 null。
// 始终拒绝：任何心跳都答“未激活”（status 3），任何激活码都被拒绝。
// 最新版本与公告取自启动时指定的 JSON 数据文件：{"latestVersion": {...}, "announcements": [...]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace LicenseServerStandIn
{
    public class LicenseServer : IDisposable
    {
        private const int NotActivated = 3;   // 与 EltaVex.LicenseStatus.NotActivated 的值一致

        private readonly HttpListener _listener = new HttpListener();
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private readonly object _latestVersion;
        private readonly object _announcements;
        private readonly string _filesDir;

        public string Url { get; }

        /// <param name="dataFile">数据文件（最新版本、公告）；null 表示无新版本、无公告</param>
        public LicenseServer(int port, string dataFile)
        {
            if (dataFile != null)
            {
                var data = (Dictionary<string, object>)_json.DeserializeObject(File.ReadAllText(dataFile, Encoding.UTF8));
                data.TryGetValue("latestVersion", out _latestVersion);
                data.TryGetValue("announcements", out _announcements);
                _filesDir = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            }
            Url = $"http://localhost:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { return; }   // 已停止
                try { Handle(ctx); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
                finally { ctx.Response.Close(); }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.HttpMethod} {path}");

            if (path.StartsWith("/files/") && _filesDir != null)
            {
                string file = Path.Combine(_filesDir, Path.GetFileName(Uri.UnescapeDataString(path)));
                if (!File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
                byte[] bytes = File.ReadAllBytes(file);
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }

            if (ctx.Request.HttpMethod != "POST") { ctx.Response.StatusCode = 404; return; }
            Dictionary<string, object> req;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                req = _json.Deserialize<Dictionary<string, object>>(reader.ReadToEnd());
            req.TryGetValue("machineCode", out object machineCode);

            var answer = new Dictionary<string, object>
            {
                ["status"] = NotActivated,
                ["expireTime"] = null,
                ["remainSeconds"] = 0,
                ["isTrial"] = false
            };
            if (path == "/api/heartbeat")
            {
                answer["message"] = $"本机（机器码 {machineCode}）未激活，请在「授权管理」中输入激活码";
                answer["latestVersion"] = _latestVersion;
                answer["announcements"] = _announcements ?? new object[0];
            }
            else if (path == "/api/activate")
            {
                req.TryGetValue("key", out object key);
                answer["message"] = $"激活码「{key}」无效，激活被拒绝";
            }
            else { ctx.Response.StatusCode = 404; return; }

            byte[] body = Encoding.UTF8.GetBytes(_json.Serialize(answer));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() => _listener.Close();
    }
}
