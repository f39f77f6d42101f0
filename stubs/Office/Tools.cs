// 替身：VSTO 运行时（Microsoft.Office.Tools、Microsoft.Office.Tools.Ribbon、Microsoft.Office.Tools.Excel、Microsoft.Office.Core）
// 仅含本插件用到的成员：外接程序生命周期（宿主通过 IEntryPoint 驱动）、功能区对象模型（宿主可引发 Load 与 Click）
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>宿主（VSTO 运行时）驱动外接程序的入口：创建 ThisAddIn 后依次调用 Initialize、FinishInitialization；创建功能区；关闭时 OnShutdown</summary>
    public interface IEntryPoint
    {
        void Initialize();
        void FinishInitialization();
        RibbonBase[] CreateRibbonObjects();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools
{
    public class Factory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();
        public RibbonFactory GetRibbonFactory() => _ribbonFactory;
    }

    public class AddInBase : Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint
    {
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// The factory, primaryCookie and identifier are ignored, and only the service provider is
        /// kept. VSTO's AddInBase uses them to bind the add-in to its host.
        /// </summary>
        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// primaryCookie is ignored, and the item is looked up by type alone from the constructor's
        /// service provider; VSTO also passes the cookie to identify the host item.
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)_serviceProvider.GetService(type);

        /// <summary>与 VSTO 默认实现相同：创建外接程序程序集中的全部 RibbonBase 类型</summary>
        protected virtual RibbonBase[] CreateRibbonObjects()
        {
            Type[] types;
            try { types = GetType().Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }   // 无 WPF 的平台（Mono）上 WPF 窗口类型载入失败
            return types.Where(IsRibbon).Select(t => (RibbonBase)Activator.CreateInstance(t)).ToArray();
        }

        private static bool IsRibbon(Type t)
        {
            try { return t != null && !t.IsAbstract && typeof(RibbonBase).IsAssignableFrom(t); }
            catch (TypeLoadException) { return false; }
        }

        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.Initialize() => Initialize();
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.FinishInitialization() => FinishInitialization();
        RibbonBase[] Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.CreateRibbonObjects() => CreateRibbonObjects();
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.OnShutdown() => OnShutdown();
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory : Microsoft.Office.Tools.Factory { }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControl Control { get; internal set; }
    }

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonBase Ribbon { get; internal set; }
    }

    public enum RibbonControlIdType { Custom = 0, Office = 1 }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
    }

    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonSplitButton CreateRibbonSplitButton() => new RibbonSplitButton();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
        public RibbonBox CreateRibbonBox() => new RibbonBox();
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// These layout methods have empty bodies here, whereas in VSTO they suspend and resume the
        /// component's layout logic.
        /// </summary>
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonControl : RibbonComponent
    {
        public string Label { get; set; }
        public System.Drawing.Image Image { get; set; }
        public bool ShowImage { get; set; }
        public Microsoft.Office.Core.RibbonControlSize ControlSize { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string KeyTip { get; set; }
        public string OfficeImageId { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>宿主引发 Click（用户点击该控件）</summary>
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs { Control = this });
    }

    public class RibbonButton : RibbonControl { }
    public class RibbonSplitButton : RibbonControl { public IList<RibbonControl> Items { get; } = new List<RibbonControl>(); }
    public class RibbonMenu : RibbonControl { public IList<RibbonControl> Items { get; } = new List<RibbonControl>(); }
    public class RibbonBox : RibbonControl { public IList<RibbonControl> Items { get; } = new List<RibbonControl>(); }
    public class RibbonGroup : RibbonControl { public IList<RibbonControl> Items { get; } = new List<RibbonControl>(); }

    public class RibbonTab : RibbonComponent
    {
        public string Label { get; set; }
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonBase : Component
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public event RibbonUIEventHandler Load;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }

        /// <summary>宿主在功能区加载时引发 Load</summary>
        public void PerformLoad() => Load?.Invoke(this, new RibbonUIEventArgs { Ribbon = this });
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory _factory;
        protected RibbonCollectionBase(RibbonFactory factory) { _factory = factory; }
        protected T GetRibbon<T>() where T : RibbonBase => _factory.Ribbons.OfType<T>().FirstOrDefault();
    }
}
