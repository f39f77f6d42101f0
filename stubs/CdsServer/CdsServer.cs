// 替身：Copernicus 气候数据存储（CDS）数据检索 API 的本机替代（retrieve/v1，数据集 reanalysis-era5-single-levels-timeseries）。
// 真实的 CDS 在此机器上无法访问。本服务用 HttpListener 在 localhost 上提供同样的三个接口和结果下载：
//   POST {url}/retrieve/v1/processes/{数据集}/execution   提交任务（校验 PRIVATE-TOKEN），返回 jobID，状态 accepted
//   GET  {url}/retrieve/v1/jobs/{id}                      任务状态；每查询一次前进一步：accepted → running → successful / failed
//   GET  {url}/retrieve/v1/jobs/{id}/results              成功：asset.value.href 为下载地址；失败：400 与失败原因（title/detail）
//   GET  /download/{id}.zip                               ZIP 内含 CSV（valid_time,u100,v100,latitude,longitude），逐小时，按请求计算
// 本服务无法提供的请求（ERA5 时段以外的日期、非 csv 格式、其他变量）与 CDS 一样：任务被受理后失败并给出原因。
// 其中 {url} 为 http://localhost:端口/api（写入 .cdsapirc 的 url）。
// 启动：mono stubs/CdsServer/bin/Debug/net48/CdsServer.exe 端口 令牌
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace CdsStandIn
{
    public class CdsServer : IDisposable
    {
        private const string Dataset = "reanalysis-era5-single-levels-timeseries";

        /// <summary>本服务能计算的变量 → CSV 列名</summary>
        private static readonly Dictionary<string, string> Columns = new Dictionary<string, string>
        {
            ["100m_u_component_of_wind"] = "u100",
            ["100m_v_component_of_wind"] = "v100",
        };

        /// <summary>ERA5 数据起点；终点为当前日期前 5 天（ERA5 发布延迟）</summary>
        private static readonly DateTime Era5Start = new DateTime(1940, 1, 1);

        private class Job
        {
            public string Status = "accepted";
            public string Error;
            public double Lat, Lon;
            public DateTime Start, End;
            public List<string> Columns = new List<string>();
        }

        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Job> _jobs = new Dictionary<string, Job>();
        private readonly string _token;

        public CdsServer(int port, string token)
        {
            _token = token;
            _listener.Prefixes.Add($"http://localhost:{port}/");
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string token = args.Length > 1 ? args[1] : "test-token";
            new CdsServer(port, token);
            Console.WriteLine($"CDS 替身已启动: url: http://localhost:{port}/api  key: {token}");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { return; } // 已停止
                try { Handle(ctx); }
                catch (Exception ex) { Reply(ctx, 400, new { title = "Bad request", detail = ex.Message }); }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith("/download/"))
            {
                string id = Path.GetFileNameWithoutExtension(path);
                if (!_jobs.TryGetValue(id, out Job done) || done.Status != "successful")
                {
                    Reply(ctx, 404, new { title = "Not found" });
                    return;
                }
                byte[] zip = BuildZip(id, done);
                ctx.Response.ContentType = "application/zip";
                ctx.Response.ContentLength64 = zip.Length;
                ctx.Response.OutputStream.Write(zip, 0, zip.Length);
                ctx.Response.Close();
                return;
            }

            int i = path.IndexOf("/retrieve/v1/", StringComparison.Ordinal);
            if (i < 0)
            {
                Reply(ctx, 404, new { title = "Not found" });
                return;
            }
            if (ctx.Request.Headers["PRIVATE-TOKEN"] != _token)
            {
                Reply(ctx, 401, new { title = "Authentication failed", detail = "operation requires a valid PRIVATE-TOKEN" });
                return;
            }

            string[] parts = path.Substring(i + "/retrieve/v1/".Length).Split('/');
            if (ctx.Request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "processes" && parts[2] == "execution")
            {
                if (parts[1] != Dataset)
                {
                    Reply(ctx, 404, new { title = "Process not found", detail = $"process '{parts[1]}' is not available" });
                    return;
                }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var inputs = (Dictionary<string, object>)Json.Deserialize<Dictionary<string, object>>(body)["inputs"];
                string id = Guid.NewGuid().ToString();
                _jobs[id] = NewJob(inputs);
                Reply(ctx, 201, JobDoc(id, _jobs[id]));
                return;
            }

            if (ctx.Request.HttpMethod != "GET" || parts[0] != "jobs" || !_jobs.TryGetValue(parts[1], out Job job))
            {
                Reply(ctx, 404, new { title = "Not found" });
                return;
            }
            // Status moves one step per status request, so a job finishes on the second poll
            // however little time has passed; the real CDS moves jobs on as its queue works,
            // regardless of polling.
            if (parts.Length == 2)
            {
                // 每次查询前进一步
                if (job.Status == "accepted") job.Status = "running";
                else if (job.Status == "running") job.Status = job.Error == null ? "successful" : "failed";
                Reply(ctx, 200, JobDoc(parts[1], job));
            }
            else if (job.Status == "successful")
            {
                string href = $"http://{ctx.Request.Url.Authority}/download/{parts[1]}.zip";
                Reply(ctx, 200, new { asset = new { value = new Dictionary<string, object> { ["type"] = "application/zip", ["href"] = href } } });
            }
            else if (job.Status == "failed")
                Reply(ctx, 400, new { title = "The job has failed", detail = job.Error });
            else
                Reply(ctx, 404, new { title = "Results not ready", detail = "job status: " + job.Status });
        }

        /// <summary>受理请求；本服务无法提供的请求记下失败原因（任务照常受理，随后失败）</summary>
        private static Job NewJob(Dictionary<string, object> inputs)
        {
            var job = new Job();
            var location = (Dictionary<string, object>)inputs["location"];
            job.Lat = Convert.ToDouble(location["latitude"], CultureInfo.InvariantCulture);
            job.Lon = Convert.ToDouble(location["longitude"], CultureInfo.InvariantCulture);
            string[] dates = inputs["date"].ToString().Split('/');
            job.Start = DateTime.ParseExact(dates[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            job.End = DateTime.ParseExact(dates[dates.Length - 1], "yyyy-MM-dd", CultureInfo.InvariantCulture);

            string format = inputs.TryGetValue("data_format", out object f) ? f.ToString() : "netcdf";
            if (format != "csv")
                job.Error = $"data_format '{format}' is not available from this service (csv only)";
            // Only the two 100 m wind components are accepted, and any other variable makes the
            // job fail. The real dataset offers further variables.
            foreach (object v in (IEnumerable)inputs["variable"])
            {
                if (Columns.TryGetValue(v.ToString(), out string col)) job.Columns.Add(col);
                else job.Error = $"variable '{v}' is not available from this service";
            }
            if (job.Start < Era5Start || job.End > DateTime.Today.AddDays(-5) || job.Start > job.End)
                job.Error = "There is no data matching your request. Check that you have specified the correct fields and values.";
            return job;
        }

        private static object JobDoc(string id, Job job) =>
            new { processID = Dataset, type = "process", jobID = id, status = job.Status };

        /// <summary>生成结果 ZIP：逐小时数据，取最近的 0.25° 网格点，风速分量由时间与位置计算</summary>
        private static byte[] BuildZip(string id, Job job)
        {
            double lat = Math.Round(job.Lat * 4) / 4, lon = Math.Round(job.Lon * 4) / 4;
            var csv = new StringBuilder("valid_time," + string.Join(",", job.Columns) + ",latitude,longitude\n");
            var inv = CultureInfo.InvariantCulture;
            for (DateTime t = job.Start; t < job.End.AddDays(1); t = t.AddHours(1))
            {
                // The values are synthetic sums of sinusoids over the hours since Era5Start and
                // the rounded position, so the same request always gives the same numbers, unlike
                // the reanalysis data the real service returns.
                double h = (t - Era5Start).TotalHours;
                double u = 5 * Math.Cos(2 * Math.PI * h / 24 + lon * Math.PI / 180) + 3 * Math.Sin(2 * Math.PI * h / 8766);
                double v = 4 * Math.Sin(2 * Math.PI * h / 24 + lat * Math.PI / 180) + 2 * Math.Cos(2 * Math.PI * h / 240);
                csv.Append(t.ToString("yyyy-MM-dd HH:mm:ss", inv));
                foreach (string col in job.Columns)
                    csv.Append(',').Append((col == "u100" ? u : v).ToString("0.######", inv));
                csv.Append(',').Append(lat.ToString(inv)).Append(',').Append(lon.ToString(inv)).Append('\n');
            }

            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry($"{Dataset}-sfc-{id.Substring(0, 8)}.csv").Open()))
                    writer.Write(csv.ToString());
                return ms.ToArray();
            }
        }

        private static void Reply(HttpListenerContext ctx, int status, object doc)
        {
            byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(doc));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
