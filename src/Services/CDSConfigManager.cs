/*
 * Keeps the CDS address and access token in a text file of "name: value" lines. The properties
 * reread the file on every access, so nothing is cached and a change on disk is seen at once.
 * SaveApiKey rewrites the whole file with just the url and key lines, and ShowConfigDialog lets
 * the user do that through CDSConfigWindow.
 */
using System;
using System.IO;
using System.Windows;

namespace EltaVex
{
    /// <summary>
    /// CDS API 配置管理：API 地址与个人访问令牌保存在 CDS 官方客户端的配置文件中
    /// （~/.cdsapirc，格式为 "url: …" 与 "key: …" 两行；与官方 cdsapi 一样可用环境变量 CDSAPI_RC 指定文件位置）
    /// </summary>
    public static class CDSConfigManager
    {
        /// <summary>公共 CDS API 地址（配置文件未写 url 时使用）</summary>
        public const string DefaultApiUrl = "https://cds.climate.copernicus.eu/api";

        /// <summary>配置文件路径</summary>
        public static string ConfigPath =>
            Environment.GetEnvironmentVariable("CDSAPI_RC") is string rc && rc.Length > 0
                ? rc
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cdsapirc");

        /// <summary>是否已配置密钥</summary>
        public static bool HasApiKey => !string.IsNullOrWhiteSpace(ApiKey);

        /// <summary>个人访问令牌</summary>
        public static string ApiKey => ReadValue("key");

        /// <summary>API 地址</summary>
        public static string ApiUrl => ReadValue("url") ?? DefaultApiUrl;

        /// <summary>读取配置文件中某一项（"名称: 值"），未找到返回 null</summary>
        private static string ReadValue(string name)
        {
            // A missing file makes every value null, so ApiUrl falls back to DefaultApiUrl and
            // HasApiKey is false.
            if (!File.Exists(ConfigPath)) return null;
            foreach (string line in File.ReadAllLines(ConfigPath))
            {
                int i = line.IndexOf(':');
                if (i > 0 && line.Substring(0, i).Trim() == name)
                {
                    string value = line.Substring(i + 1).Trim();
                    return value.Length > 0 ? value : null;
                }
            }
            return null;
        }

        /// <summary>保存密钥（API 地址保持不变）</summary>
        public static void SaveApiKey(string key)
        {
            // ApiUrl is read before the file is replaced, so the stored url, or the default, is
            // kept. Any other lines are dropped.
            File.WriteAllText(ConfigPath, $"url: {ApiUrl}\nkey: {key.Trim()}\n");
        }

        /// <summary>弹出配置窗口，输入并保存个人访问令牌；取消返回 false</summary>
        public static bool ShowConfigDialog(Window owner)
        {
            var win = new CDSConfigWindow();
            if (owner != null) win.Owner = owner;
            else WindowOwnerHelper.SetOwner(win);
            return win.ShowDialog() == true;
        }
    }
}
