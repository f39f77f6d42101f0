/*
 * Hooks the add-in into the host's lifecycle. On Startup it registers the two worksheet event
 * helpers with the Excel application, creates the local turbine database if it is missing, and
 * starts the license heartbeat. On Shutdown it cleans up the ribbon, then the templates, then the
 * database.
 */
using System;

namespace EltaVex
{
    public partial class ThisAddIn
    {
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // 工作表事件：风场发电量、发电单元
            FcfdlHelper.Register(Application);
            Fddy.Register(Application);

            // 本地风机数据库（缺失时按内置结构创建）
            DbHelper.CreateDbIfMissing();

            // 授权心跳
            LicenseHelper.StartHeartbeat();
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            ETRibbon.Cleanup();
            TemplateHelper.CleanupOnExcelClose();
            DbHelper.Shutdown();
        }

        #region VSTO 生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InternalStartup()
        {
            // Without these two subscriptions neither handler would run, because the host only
            // raises the Startup and Shutdown events.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
