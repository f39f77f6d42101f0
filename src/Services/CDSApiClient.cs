/*
 * Talks to the CDS retrieve API in three steps that a caller makes in order. SubmitRequestAsync
 * posts the inputs and returns a job ID, PollTaskAsync waits on that job and returns the result
 * link, and DownloadFileAsync streams that link to a file. All requests share one HttpClient
 * carrying the access token, which Dispose releases. Progress goes out as text through the two
 * events, and a failed HTTP answer becomes an InvalidOperationException whose text ReadErrorAsync
 * builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace EltaVex
{
    /// <summary>
    /// CDS 数据检索 API 客户端（retrieve/v1）：提交任务、轮询状态、下载结果。
    /// API 地址取自 CDSConfigManager.ApiUrl
    /// </summary>
    public class CDSApiClient : IDisposable
    {
        /// <summary>
        /// Every job is started on this one dataset process; only the inputs vary.
        /// </summary>
        private const string Dataset = "reanalysis-era5-single-levels-timeseries";
        /// <summary>
        /// Parsed JSON objects come back as Dictionary&lt;string, object&gt;, nested ones too,
        /// which the casts on the job results rely on.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public event Action<string> OnTaskStatusChanged;
        public event Action<string> OnLogMessage;

        public CDSApiClient(string apiKey)
        {
            _baseUrl = CDSConfigManager.ApiUrl.TrimEnd('/') + "/retrieve/v1";
            _http = new HttpClient();
            // The header goes on every request, the result download included.
            _http.DefaultRequestHeaders.Add("PRIVATE-TOKEN", apiKey);
        }

        /// <summary>提交检索请求，返回任务 ID</summary>
        public async Task<string> SubmitRequestAsync(Dictionary<string, object> inputs, CancellationToken ct)
        {
            // The body is {"inputs": {...}}, with the caller's dictionary as the value.
            string body = Json.Serialize(new Dictionary<string, object> { ["inputs"] = inputs });
            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (var resp = await _http.PostAsync($"{_baseUrl}/processes/{Dataset}/execution", content, ct))
            {
                if (!resp.IsSuccessStatusCode)
                    throw new InvalidOperationException("提交请求失败: " + await ReadErrorAsync(resp));
                var job = Json.Deserialize<Dictionary<string, object>>(await resp.Content.ReadAsStringAsync());
                string jobId = job["jobID"].ToString();
                OnLogMessage?.Invoke("已提交请求，任务 ID: " + jobId);
                OnTaskStatusChanged?.Invoke("任务状态: " + job["status"]);
                return jobId;
            }
        }

        /// <summary>轮询任务直至完成，返回结果文件下载地址；任务失败时抛出服务器给出的原因</summary>
        public async Task<string> PollTaskAsync(string jobId, CancellationToken ct)
        {
            // Starts at "accepted" so that a first poll which still says accepted raises no second
            // status event.
            string lastStatus = "accepted";
            // The waits grow 1, 1.5, 2.25, 3.375 s and so on; the twelfth is about 86.5 s, and
            // from the thirteenth on they stay at 120 s.
            double delay = 1;
            // The loop ends only by returning the link, by throwing, or when ct cancels a request
            // or a wait.
            while (true)
            {
                string status = (await GetJsonAsync($"{_baseUrl}/jobs/{jobId}", ct))["status"].ToString();
                if (status != lastStatus)
                {
                    OnTaskStatusChanged?.Invoke("任务状态: " + status);
                    lastStatus = status;
                }

                if (status == "successful")
                {
                    var results = await GetJsonAsync($"{_baseUrl}/jobs/{jobId}/results", ct);
                    // The link sits at results → asset → value → href.
                    var asset = (Dictionary<string, object>)results["asset"];
                    string href = ((Dictionary<string, object>)asset["value"])["href"].ToString();
                    OnLogMessage?.Invoke("结果地址: " + href);
                    return href;
                }
                // Any status other than successful, failed or rejected keeps the polling going.
                if (status == "failed" || status == "rejected")
                {
                    // 失败原因由 results 接口返回
                    using (var resp = await _http.GetAsync($"{_baseUrl}/jobs/{jobId}/results", ct))
                        throw new InvalidOperationException("CDS 任务失败: " + await ReadErrorAsync(resp));
                }

                // 与官方客户端相同：间隔从 1 秒起按 1.5 倍递增，最长 120 秒
                await Task.Delay(TimeSpan.FromSeconds(delay), ct);
                delay = Math.Min(delay * 1.5, 120);
            }
        }

        /// <summary>下载结果文件，progress 报告百分比</summary>
        public async Task DownloadFileAsync(string url, string path, IProgress<double> progress, CancellationToken ct)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is copied in
            // 80 KB chunks instead of being buffered whole.
            using (var resp = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                if (!resp.IsSuccessStatusCode)
                    throw new InvalidOperationException("下载失败: " + await ReadErrorAsync(resp));
                // Without a Content-Length, total is -1 and no progress is reported. With 163840
                // bytes in total, 40960 bytes done reports 25.
                long total = resp.Content.Headers.ContentLength ?? -1;
                long done = 0;
                var buffer = new byte[81920];
                using (var input = await resp.Content.ReadAsStreamAsync())
                using (var output = File.Create(path))
                {
                    int n;
                    while ((n = await input.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, n, ct);
                        done += n;
                        if (total > 0) progress?.Report(done * 100.0 / total);
                    }
                }
                OnLogMessage?.Invoke($"已下载 {done / 1024.0:F1} KB");
            }
        }

        private async Task<Dictionary<string, object>> GetJsonAsync(string url, CancellationToken ct)
        {
            using (var resp = await _http.GetAsync(url, ct))
            {
                if (!resp.IsSuccessStatusCode)
                    throw new InvalidOperationException("CDS API 请求失败: " + await ReadErrorAsync(resp));
                return Json.Deserialize<Dictionary<string, object>>(await resp.Content.ReadAsStringAsync());
            }
        }

        /// <summary>错误应答：CDS 以 JSON 返回 title 与 detail</summary>
        private static async Task<string> ReadErrorAsync(HttpResponseMessage resp)
        {
            // For example, {"title":"Unauthorized","detail":"bad token"} with status 401 gives
            // "HTTP 401 Unauthorized: bad token". A body that is not JSON is appended as it is.
            string text = await resp.Content.ReadAsStringAsync();
            string msg = $"HTTP {(int)resp.StatusCode}";
            try
            {
                var err = Json.Deserialize<Dictionary<string, object>>(text);
                if (err.TryGetValue("title", out object title)) msg += " " + title;
                if (err.TryGetValue("detail", out object detail)) msg += ": " + detail;
            }
            catch { msg += " " + text; }
            return msg;
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
