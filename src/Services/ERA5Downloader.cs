/*
 * Downloads ERA5 100 m wind components for one point and date range, then saves them as a TXT
 * file. The CDSApiClient does the work in three steps: submit a request, poll until a result URL
 * appears, then download into a per-call temp folder. The download is unzipped if needed, a raw
 * CSV copy is kept beside the output, and ERA5CsvParser parses the rows and writes the TXT.
 * Status, progress and log text reach callers only through the three events. EnsureConfigured is
 * the interactive gate to call first, because DownloadAndSaveAsync throws when no API key is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace EltaVex
{
    /// <summary>
    /// ERA5 数据下载服务
    /// </summary>
    public class ERA5Downloader : IDisposable
    {
        /// <summary>
        /// Created fresh for each download and cleared in its finally block; Dispose releases it if
        /// a download still holds it.
        /// </summary>
        private CDSApiClient _apiClient;

        public event Action<string> OnStatusChanged;
        public event Action<double> OnProgressChanged;
        public event Action<string> OnLogMessage;

        /// <summary>
        /// 确保 API 密钥已配置，未配置则弹窗引导
        /// </summary>
        public static bool EnsureConfigured(Window owner = null)
        {
            // Returns at once, without any dialog, when a key already exists.
            if (CDSConfigManager.HasApiKey) return true;

            var result = MessageBox.Show(
                "首次使用需要配置 CDS API 密钥。\n\n" +
                "请前往 https://cds.climate.copernicus.eu/how-to-api 获取个人访问令牌。\n\n" +
                "是否现在配置？", "CDS API 配置",
                MessageBoxButton.YesNo, MessageBoxImage.Information);

            // Declining returns false; accepting returns whatever the config dialog reports.
            if (result != MessageBoxResult.Yes) return false;
            return CDSConfigManager.ShowConfigDialog(owner);
        }

        /// <summary>
        /// 执行下载并保存为 TXT 文件
        /// </summary>
        public async Task DownloadAndSaveAsync(
            double latitude, double longitude,
            DateTime startDate, DateTime endDate,
            string outputPath, int utcOffset = 8,
            CancellationToken ct = default)
        {
            // Checked again because callers may skip EnsureConfigured; this method never shows a
            // dialog.
            if (!CDSConfigManager.HasApiKey)
                throw new InvalidOperationException("CDS API 未配置，请先配置密钥");

            // Equal dates are allowed and give a single-day range.
            if (startDate > endDate)
                throw new ArgumentException("起始日期不能晚于结束日期");

            LogMessage($"准备下载 ({startDate:yyyy-MM-dd} ~ {endDate:yyyy-MM-dd})");

            _apiClient = new CDSApiClient(CDSConfigManager.ApiKey);
            // Client messages are forwarded with a two-space indent so they appear nested under
            // this class's own log lines.
            _apiClient.OnTaskStatusChanged += msg => LogMessage("  " + msg);
            _apiClient.OnLogMessage += msg => LogMessage("  " + msg);

            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // and fixed file names like era5_data.dl never collide.
            string tempDir = Path.Combine(Path.GetTempPath(), "ERA5_Download_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);

            try
            {
                // Cancellation is checked before anything is submitted; later steps receive the
                // token themselves.
                ct.ThrowIfCancellationRequested();
                StatusMessage("正在提交请求...");

                var requestParams = BuildRequestParams(latitude, longitude, startDate, endDate);
                string taskId = await _apiClient.SubmitRequestAsync(requestParams, ct);

                StatusMessage("等待 CDS 处理...");
                string resultUrl = await _apiClient.PollTaskAsync(taskId, ct);

                StatusMessage("正在下载...");
                string dlPath = Path.Combine(tempDir, "era5_data.dl");
                // Progress<double> captures the synchronization context when it is built, so when
                // it is created on the UI thread the handler is posted back there; 42.37 is
                // reported as 42.4.
                var progress = new Progress<double>(p =>
                {
                    OnProgressChanged?.Invoke(Math.Round(p, 1));
                });
                await _apiClient.DownloadFileAsync(resultUrl, dlPath, progress, ct);

                // CDS 返回的 .dl 文件可能是 ZIP 包，尝试解压获取 CSV
                string csvPath = ExtractCsvFromDownload(dlPath, tempDir, "era5_data.csv");

                // 先将原始 CSV 另存到输出文件同目录（用户可手动解析确认）
                string rawCsvPath = Path.ChangeExtension(outputPath, ".csv");
                // For output "site.txt" the copy goes to "site.csv"; a failed copy is only logged,
                // and parsing continues from the temp file.
                try
                {
                    File.Copy(csvPath, rawCsvPath, overwrite: true);
                    LogMessage($"原始 CSV 已保留: {rawCsvPath}");
                }
                catch (Exception ex) { LogMessage($"原始 CSV 未能保留: {ex.Message}"); }

                // 打印前几行用于调试
                try
                {
                    // ReadLines is lazy, so only five lines are read; any error is swallowed
                    // because the preview is only diagnostic.
                    var previewLines = File.ReadLines(csvPath).Take(5).ToList();
                    foreach (var line in previewLines)
                        LogMessage($"  CSV行: {line}");
                }
                catch { }

                StatusMessage("正在解析数据...");
                var rows = ERA5CsvParser.ParseCsv(csvPath);

                // Zero parsed rows count as a failure; the finally block still removes the temp
                // folder.
                if (rows.Count == 0)
                    throw new InvalidOperationException("未下载到任何有效数据");

                StatusMessage("正在写入 TXT 文件...");
                ERA5CsvParser.WriteToTxt(rows, outputPath, latitude, longitude, utcOffset);

                LogMessage($"完成！共 {rows.Count} 条记录，已保存至: {outputPath}");
                StatusMessage("下载完成 ✓");
                // Reports 100 explicitly once the TXT file is written.
                OnProgressChanged?.Invoke(100);

                // 清理中间文件（保留 rawCsv 供用户分析）
                try { File.Delete(dlPath); } catch { }
                // When the download was not a ZIP, csvPath equals dlPath, which is already
                // deleted, so the second delete is skipped.
                try { if (csvPath != dlPath) File.Delete(csvPath); } catch { }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation sets a status; other exceptions propagate unchanged, while
                // finally still cleans up.
                StatusMessage("已取消");
                throw;
            }
            finally
            {
                // Recursive delete clears any leftovers on success, failure or cancellation;
                // errors are ignored.
                try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { }
                _apiClient?.Dispose();
                _apiClient = null;
            }
        }

        private Dictionary<string, object> BuildRequestParams(
            double latitude, double longitude, DateTime startDate, DateTime endDate)
        {
            string dateRange = $"{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}";
            // Request body for SubmitRequestAsync: two wind components at 100 m for a single
            // point, returned as CSV, with the dates joined by a slash.
            return new Dictionary<string, object>
            {
                ["variable"] = new List<string>
                {
                    "100m_u_component_of_wind",
                    "100m_v_component_of_wind"
                },
                ["location"] = new Dictionary<string, object>
                {
                    ["latitude"] = latitude,
                    ["longitude"] = longitude
                },
                ["date"] = dateRange,
                ["data_format"] = "csv"
            };
        }

        /// <summary>
        /// 尝试从 .dl 文件中提取 CSV。
        /// 如果 .dl 本身是 ZIP，从中取出 .csv；
        /// 如果已经是 CSV 文本，直接返回。
        /// </summary>
        private string ExtractCsvFromDownload(string dlPath, string tempDir, string csvName)
        {
            try
            {
                // ZipArchive throws InvalidDataException when the file is not a ZIP, and the file
                // is then treated as plain CSV.
                using (var fs = File.OpenRead(dlPath))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Takes the first entry ending in .csv (case-insensitive) and skips names
                        // starting with a dot; the extracted file overwrites csvName in tempDir.
                        if (entry.Name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) &&
                            !entry.Name.StartsWith("."))
                        {
                            string outPath = Path.Combine(tempDir, csvName);
                            using (var input = entry.Open())
                            using (var output = File.Create(outPath))
                                input.CopyTo(output);
                            LogMessage($"  从 ZIP 解压: {entry.Name}");
                            return outPath;
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                // 不是 ZIP（可能直接是 CSV）
                return dlPath;
            }
            // A ZIP without a matching entry falls through here, so the parser receives the raw
            // .dl file.
            return dlPath;
        }

        /// <summary>
        /// Both helpers do nothing when there are no subscribers.
        /// </summary>
        private void StatusMessage(string msg) => OnStatusChanged?.Invoke(msg);
        private void LogMessage(string msg) => OnLogMessage?.Invoke(msg);

        /// <summary>
        /// Does not cancel a running download; it only releases the client.
        /// </summary>
        public void Dispose()
        {
            _apiClient?.Dispose();
            _apiClient = null;
        }
    }
}
