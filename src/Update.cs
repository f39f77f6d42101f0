/*
 * Fetches an installer over HTTP into the temp folder and opens it through the shell. A failure in
 * either step comes back as (false, reason) instead of an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EltaVex
{
    /// <summary>
    /// 软件更新：下载安装程序到临时目录并启动
    /// </summary>
    public static class Update
    {
        /// <summary>
        /// 下载安装程序并启动；ok = 已启动安装程序，下载或启动失败时 ok = false，message 说明原因
        /// </summary>
        public static async Task<(bool ok, string message)> DownloadAndInstallAsync(string url)
        {
            string file;
            try
            {
                file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
                using (var http = new HttpClient())
                using (var resp = await http.GetAsync(url).ConfigureAwait(false))
                {
                    resp.EnsureSuccessStatusCode();
                    // The whole file is held in memory before it is written.
                    File.WriteAllBytes(file, await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                }
            }
            catch (Exception ex)
            {
                return (false, "下载更新失败：" + ex.Message);
            }

            try
            {
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
                return (true, "安装程序已启动：" + file);
            }
            catch (Exception ex)
            {
                return (false, "启动安装程序失败：" + ex.Message);
            }
        }
    }
}
