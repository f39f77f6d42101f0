/*
 * Makes the tests run one at a time and points the local data directory at a fresh temporary
 * folder before any test runs.
 */
using System;
using System.IO;
using Xunit;

// 插件使用静态状态（Globals、缓存），测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared under the framework namespace so [ModuleInitializer] can be used where the target
    /// framework lacks the attribute; C# finds it by its full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace EltaVex.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// 测试程序集加载时执行：本地数据目录（数据库、公告记录）指向临时目录，不触碰用户的真实数据
        /// （Mono 下 LocalApplicationData 跟随 XDG_DATA_HOME）
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            string dir = Path.Combine(Path.GetTempPath(), "EltaVexTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Process-wide and unique per run, so every test in the run shares this one data
            // directory.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }
    }
}
