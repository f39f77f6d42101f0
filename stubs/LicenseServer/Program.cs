// 替身：EltaVex 授权服务器的命令行入口（始终拒绝授权，见 LicenseServer.cs）
// 用法：mono LicenseServer.exe [--port 5180] [--data 数据文件.json]
using System;
using System.Threading;

namespace LicenseServerStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = 5180;   // 与 src/App.config 中 LicenseServerUrl 的默认端口一致
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
            }
            var server = new LicenseServer(port, data);
            Console.WriteLine($"授权服务器替身（始终拒绝）已启动：{server.Url}");
            Thread.Sleep(Timeout.Infinite);   // Ctrl+C 结束
        }
    }
}
