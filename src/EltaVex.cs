/*
 * Builds the add-in's Excel ribbon tab and routes each button click to its handler. Most
 * calculation buttons share CommonButton_Click, which reads the button's Tag as a template name
 * and passes it to TemplateHelper.CopyTemplateSheet. The other buttons open windows or run
 * importers, and several of them first pass LicenseHelper.CheckLicenseAndForceUpdate. On load, the
 * ribbon captures the UI SynchronizationContext and subscribes to
 * LicenseHelper.HeartbeatCompleted, whose handler posts a forced-update check and an announcement
 * check back to that context. Cleanup removes that static subscription. The clean and close
 * buttons turn screen updating off, act on the active workbook's template sheets, and restore the
 * previous setting in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using System.Net.Http;
using EltaVex.Properties;

namespace EltaVex
{
    public partial class ETRibbon : RibbonBase
    {
        // UI 线程的 SynchronizationContext，用于从后台线程安全回调到 UI 线程
        private static System.Threading.SynchronizationContext _uiContext;

        /// <summary>
        /// Dispose only disposes this container when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Every control field is created, configured and attached to its parent group or menu in
        /// InitializeComponent.
        /// </summary>
        internal RibbonTab tab1;
        internal RibbonGroup groupFeng;
        internal RibbonGroup groupGuang;
        internal RibbonGroup groupC;
        internal RibbonGroup groupX;
        internal RibbonGroup groupB;
        internal RibbonGroup groupG;
        internal RibbonGroup groupBiao;
        internal RibbonGroup grpTool;
        internal RibbonBox box1;
        internal RibbonGroup groupAbout;
        internal RibbonGroup groupDB;
        internal RibbonBox box2;
        internal RibbonButton btnDB;
        internal RibbonButton kqmd;
        internal RibbonSplitButton sBtnZcd;
        internal RibbonButton btnDownloadERA5;
        internal RibbonButton btnERA5;
        internal RibbonMenu menuTable;
        internal RibbonButton btnYear;
        internal RibbonButton btnDay;
        internal RibbonButton btnZft;
        internal RibbonButton btnRose;
        internal RibbonButton btnWeibull;
        internal RibbonButton btnMaxWind;
        internal RibbonButton btnFcfdl;
        internal RibbonSplitButton sbtnFjfdl;
        internal RibbonButton btnSelctwtg;
        internal RibbonButton inputwtg;
        internal RibbonButton btnZcsl;
        internal RibbonButton btnZljj;
        internal RibbonButton btnFzxb;
        internal RibbonButton btnZcfp;
        internal RibbonButton btnHlfp;
        internal RibbonSplitButton sBtnGfdl;
        internal RibbonButton btnXtxl;
        internal RibbonButton btnCndl;
        internal RibbonButton btnDydl;
        internal RibbonButton btn10kVDL;
        internal RibbonButton btn35kVDL;
        internal RibbonSplitButton sbtnJdxl;
        internal RibbonButton btnJdxl;
        internal RibbonButton btnDldl;
        internal RibbonButton btnRwd;
        internal RibbonButton btnCTrl;
        internal RibbonButton btnJcdy;
        internal RibbonButton btn接地电阻;
        internal RibbonButton btnJdb;
        internal RibbonButton btnZuoBiaoZH;
        internal RibbonButton btnCGCS2000;
        internal RibbonButton btnClose;
        internal RibbonButton btnClean;
        internal RibbonButton btnAct;

        /// <summary>
        /// The base constructor receives the ribbon factory from Globals, and the this.Factory
        /// calls in InitializeComponent use it to create every control.
        /// </summary>
        public ETRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This runs on the UI thread, so Current is the context that OnHeartbeatCompleted later
        /// posts to. Until this runs, _uiContext is null.
        /// </summary>
        private void ETRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            // 捕获 Ribbon 加载时的 UI 线程上下文
            _uiContext = System.Threading.SynchronizationContext.Current;

            // 订阅心跳完成事件
            LicenseHelper.HeartbeatCompleted += OnHeartbeatCompleted;
        }

        /// <summary>
        /// 心跳完成回调（可能在任意线程池线程上执行）
        /// </summary>
        private static void OnHeartbeatCompleted(object sender, EventArgs e)
        {
            // Post queues the check asynchronously on the UI thread. If Load has not captured a
            // context yet, the null-conditional makes the heartbeat do nothing.
            _uiContext?.Post(_ =>
            {
                CheckAnnouncementsAndForceUpdate();
            }, null);
        }

        /// <summary>
        /// 卸载事件取消订阅，防止内存泄漏
        /// </summary>
        public static void Cleanup()
        {
            // The handler is static and the event is on the static LicenseHelper, so this line is
            // what detaches the ribbon from heartbeats.
            LicenseHelper.HeartbeatCompleted -= OnHeartbeatCompleted;
        }

        /// <summary>
        /// 检查公告和强制更新（在 UI 线程上调用）
        /// </summary>
        private static void CheckAnnouncementsAndForceUpdate()
        {
            // 1) 优先检查强制更新
            try
            {
                // When a forced update is flagged but LatestVersion is null, control falls through
                // to the announcement check.
                if (LicenseHelper.NeedForceUpdate)
                {
                    var newVer = LicenseHelper.LatestVersion;
                    if (newVer != null)
                    {
                        // The dialog shows the changelog, or the title when the changelog is null.
                        var result = System.Windows.Forms.MessageBox.Show(
                            $"软件需要更新到 v{newVer.Version} 才能继续使用。\n\n" +
                            $"更新内容：{newVer.Changelog ?? newVer.Title}\n\n" +
                            $"点击「确定」开始下载更新。",
                            "强制更新",
                            System.Windows.Forms.MessageBoxButtons.OKCancel,
                            System.Windows.Forms.MessageBoxIcon.Exclamation);

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // Wait blocks the UI thread until the download task finishes. If the
                            // task faults, Wait throws, the catch below swallows it, and the
                            // announcement check still runs.
                            var task = Update.DownloadAndInstallAsync(newVer.DownloadUrl);
                            task.Wait(); // 等待下载并启动安装程序
                            // Excel quits only when the installer reports ok. Otherwise Excel
                            // stays open, and the return below still skips the announcements.
                            if (task.Result.ok)
                            {
                                // 安装程序已启动，退出 Excel
                                Globals.ThisAddIn.Application.Quit();
                            }
                        }
                        else
                        {
                            // 用户取消更新，强制退出
                            System.Windows.Forms.MessageBox.Show(
                                "必须更新后才能使用软件。",
                                "提示",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Asterisk);
                            // Cancelling the forced update also closes Excel, after the notice.
                            Globals.ThisAddIn.Application.Quit();
                        }
                        // This return is reached after both OK and Cancel, so announcements are
                        // only considered when no forced update with a version is pending.
                        return; // 强制更新未完成前不显示公告
                    }
                }
            }
            catch
            {
                // 强制更新检查失败不影响软件运行
            }

            // 2) 检查弹窗公告
            try
            {
                var anns = LicenseHelper.Announcements;
                // With no announcements, nothing is shown and no IDs are saved.
                if (anns == null || anns.Count == 0) return;

                var shownIds = LicenseHelper.LoadShownAnnouncementIds();
                var toPopup = new List<AnnouncementInfo>();

                // Example: A is popup, show-once and already in shownIds; B is popup and show-once
                // but not yet shown; C is not popup; D is popup but not show-once. Only B and D
                // are queued, and only B's ID is added to shownIds.
                foreach (var ann in anns)
                {
                    if (!ann.IsPopup) continue;
                    if (ann.ShowOnce && shownIds.Contains(ann.Id)) continue;
                    toPopup.Add(ann);
                    if (ann.ShowOnce) shownIds.Add(ann.Id);
                }

                if (toPopup.Count > 0)
                {
                    AnnouncementWindow.ShowAnnouncements(toPopup);
                    // IDs are saved only after ShowAnnouncements returns. If it throws, the catch
                    // skips the save, so show-once items appear again on the next heartbeat.
                    LicenseHelper.SaveShownAnnouncementIds(shownIds);
                }
            }
            catch
            {
                // 公告功能失败不影响软件运行
            }
        }

        /// <summary>
        /// 通用按钮点击事件：根据Tag复制对应工作表
        /// </summary>
        private void CommonButton_Click(object sender, RibbonControlEventArgs e)
        {
            // Any exception from reading the tag or copying the template is reported in a message
            // box that starts with the error prefix.
            try
            {
                string templateName = string.Empty;

                // 1. 处理普通按钮
                if (sender is RibbonButton btn)
                {
                    // A missing Tag yields null, which the whitespace check below turns into a
                    // silent return.
                    templateName = btn.Tag?.ToString().Trim();
                }
                // 2. 处理分割按钮（主按钮点击触发）
                else if (sender is RibbonSplitButton splitBtn)
                {
                    templateName = splitBtn.Tag?.ToString().Trim();
                }

                // 3. 空值校验
                if (string.IsNullOrWhiteSpace(templateName))
                {
                    return; // 静默返回，不弹窗
                }

                TemplateHelper.CopyTemplateSheet(templateName);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("按钮错误：" + ex.Message);
            }
        }

        #region 风机发电量
        private void inputwtg_Click(object sender, RibbonControlEventArgs e)
        {
            // When the license check returns false, the import does not run.
            if (!LicenseHelper.CheckLicenseAndForceUpdate()) return;

            inputWTG.ImportWTG();
        }

        #endregion

        #region 清空功能表按钮
        private void btnClean_Click(object sender, RibbonControlEventArgs e)
        {
            // The setting is read before the try so that the finally restores it on every path,
            // including the early return when no workbook is open.
            bool screenUpdating = Globals.ThisAddIn.Application.ScreenUpdating;
            try
            {
                Excel.Application app = Globals.ThisAddIn.Application;
                app.ScreenUpdating = false;

                Excel.Workbook wb = app.ActiveWorkbook;
                if (wb == null) return;

                // 一次性传入所有模板名
                var templateNames = TemplateHelper.GetCachedTemplateNames();
                // The cached template names tell the helper which sheets to delete from the active
                // workbook.
                hideOrClean.DeleteAllTemplateSheets(wb, templateNames);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("清空错误：" + ex.Message);
            }
            finally
            {
                Globals.ThisAddIn.Application.ScreenUpdating = screenUpdating;
            }
        }
        #endregion

        #region 关闭功能表按钮
        private void btnClose_Click(object sender, RibbonControlEventArgs e)
        {
            // This mirrors the clean handler, but hides the template sheets instead of deleting
            // them.
            bool screenUpdating = Globals.ThisAddIn.Application.ScreenUpdating;
            try
            {
                Excel.Application app = Globals.ThisAddIn.Application;
                app.ScreenUpdating = false;

                Excel.Workbook wb = app.ActiveWorkbook;
                if (wb == null) return;

                var templateNames = TemplateHelper.GetCachedTemplateNames();
                // The same cached template-name list used by the clean button is passed here.
                hideOrClean.HideAllTemplateSheetsExcept(wb, templateNames);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("关闭错误：" + ex.Message);
            }
            finally
            {
                Globals.ThisAddIn.Application.ScreenUpdating = screenUpdating;
            }
        }

        #endregion

        private void btnJdxl_Click(object sender, RibbonControlEventArgs e)
        {
            if (!LicenseHelper.CheckLicenseAndForceUpdate()) return;

            // When the active sheet is not a worksheet, such as a chart sheet, the as-cast gives
            // null and nothing is generated.
            Excel.Worksheet ws = Globals.ThisAddIn.Application.ActiveSheet as Excel.Worksheet;
            if (ws != null)
            {
                var creator = new CreatXllb();
                creator.GenerateLineList(ws);
            }
        }

        #region 授权管理按钮
        private void btnAct_Click(object sender, RibbonControlEventArgs e)
        {
            LicenseWindow.OpenLicenseWindow();
        }

        #endregion

        #region 坐标转换按钮
        private void btnZuoBiaoZH_Click(object sender, RibbonControlEventArgs e)
        {
            // The selection is passed as-is; the as-cast gives null when the selection is not a
            // cell range.
            CoordinateConverter.ConvertCoordinate(Globals.ThisAddIn.Application.Selection as Excel.Range);
        }

        #endregion

        #region 坐标转换大地坐标系按钮
        private void btnCGCS2000_Click(object sender, RibbonControlEventArgs e)
        {
            GaussConverterWindow.Open();
        }

        #endregion

        #region ERA
        private void btnERA5_Click(object sender, RibbonControlEventArgs e)
        {
            if (!LicenseHelper.CheckLicenseAndForceUpdate()) return;

            ERA5 era5 = new ERA5();
            era5.ProcessMesoData();
        }

        private void btnDownloadERA5_Click(object sender, RibbonControlEventArgs e)
        {
            // The download window opens only after the license check passes.
            if (!LicenseHelper.CheckLicenseAndForceUpdate()) return;
            ERA5DownloadWindow.Open();
        }

        #endregion

        #region 数据库
        private void btnDB_Click(object sender, RibbonControlEventArgs e)
        {
            WtgDbManagerWindow.Open();
        }

        #endregion

        #region 响应功率曲线
        private void btnSelctwtg_Click(object sender, RibbonControlEventArgs e)
        {
            if (!LicenseHelper.CheckLicenseAndForceUpdate()) return;

            try
            {
                // A null turbine or a null group counts as a cancelled pick, and nothing is
                // written to the sheet.
                var (turbine, group) = WtgCurvePickerWindow.Pick();
                if (turbine == null || group == null)
                {
                    ExcelStatusBar.Show("已取消选择", 5000);
                    return;
                }

                WtgCurveWriter.WriteToSheet(turbine, group);
                ExcelStatusBar.Show("✅ 风机功率曲线导入完成！", 5000);
            }
            catch (Exception ex)
            { ExcelStatusBar.Show("导入失败：" + ex.Message, 5000); }
        }
        #endregion

        #region 界面布局
        /// <summary>
        /// Creates every control through the factory, suspends layout while setting properties, and
        /// resumes layout at the end. A button with a non-empty Tag is wired to CommonButton_Click,
        /// and that Tag names the template sheet it copies. Buttons with their own handler, such as
        /// the ERA5, power-curve, line-list and tool buttons, leave Tag unset or empty. The Load
        /// handler is attached here, so ETRibbon_Load runs once the ribbon loads into an Excel
        /// workbook window.
        /// </summary>
        private void InitializeComponent()
        {
            this.tab1 = this.Factory.CreateRibbonTab();
            this.groupDB = this.Factory.CreateRibbonGroup();
            this.btnDB = this.Factory.CreateRibbonButton();
            this.groupFeng = this.Factory.CreateRibbonGroup();
            this.kqmd = this.Factory.CreateRibbonButton();
            this.sBtnZcd = this.Factory.CreateRibbonSplitButton();
            this.btnDownloadERA5 = this.Factory.CreateRibbonButton();
            this.btnERA5 = this.Factory.CreateRibbonButton();
            this.menuTable = this.Factory.CreateRibbonMenu();
            this.btnYear = this.Factory.CreateRibbonButton();
            this.btnDay = this.Factory.CreateRibbonButton();
            this.btnZft = this.Factory.CreateRibbonButton();
            this.btnRose = this.Factory.CreateRibbonButton();
            this.btnWeibull = this.Factory.CreateRibbonButton();
            this.btnMaxWind = this.Factory.CreateRibbonButton();
            this.btnFcfdl = this.Factory.CreateRibbonButton();
            this.sbtnFjfdl = this.Factory.CreateRibbonSplitButton();
            this.btnSelctwtg = this.Factory.CreateRibbonButton();
            this.inputwtg = this.Factory.CreateRibbonButton();
            this.groupGuang = this.Factory.CreateRibbonGroup();
            this.btnZcsl = this.Factory.CreateRibbonButton();
            this.btnZljj = this.Factory.CreateRibbonButton();
            this.btnFzxb = this.Factory.CreateRibbonButton();
            this.btnZcfp = this.Factory.CreateRibbonButton();
            this.btnHlfp = this.Factory.CreateRibbonButton();
            this.sBtnGfdl = this.Factory.CreateRibbonSplitButton();
            this.btnXtxl = this.Factory.CreateRibbonButton();
            this.groupC = this.Factory.CreateRibbonGroup();
            this.btnCndl = this.Factory.CreateRibbonButton();
            this.groupX = this.Factory.CreateRibbonGroup();
            this.btnDydl = this.Factory.CreateRibbonButton();
            this.btn10kVDL = this.Factory.CreateRibbonButton();
            this.btn35kVDL = this.Factory.CreateRibbonButton();
            this.sbtnJdxl = this.Factory.CreateRibbonSplitButton();
            this.btnJdxl = this.Factory.CreateRibbonButton();
            this.groupB = this.Factory.CreateRibbonGroup();
            this.box2 = this.Factory.CreateRibbonBox();
            this.btnDldl = this.Factory.CreateRibbonButton();
            this.btnRwd = this.Factory.CreateRibbonButton();
            this.btnCTrl = this.Factory.CreateRibbonButton();
            this.groupG = this.Factory.CreateRibbonGroup();
            this.btnJcdy = this.Factory.CreateRibbonButton();
            this.box1 = this.Factory.CreateRibbonBox();
            this.btn接地电阻 = this.Factory.CreateRibbonButton();
            this.btnJdb = this.Factory.CreateRibbonButton();
            this.grpTool = this.Factory.CreateRibbonGroup();
            this.btnZuoBiaoZH = this.Factory.CreateRibbonButton();
            this.btnCGCS2000 = this.Factory.CreateRibbonButton();
            this.groupBiao = this.Factory.CreateRibbonGroup();
            this.btnClose = this.Factory.CreateRibbonButton();
            this.btnClean = this.Factory.CreateRibbonButton();
            this.groupAbout = this.Factory.CreateRibbonGroup();
            this.btnAct = this.Factory.CreateRibbonButton();
            this.tab1.SuspendLayout();
            this.groupDB.SuspendLayout();
            this.groupFeng.SuspendLayout();
            this.groupGuang.SuspendLayout();
            this.groupC.SuspendLayout();
            this.groupX.SuspendLayout();
            this.groupB.SuspendLayout();
            this.box2.SuspendLayout();
            this.groupG.SuspendLayout();
            this.box1.SuspendLayout();
            this.grpTool.SuspendLayout();
            this.groupBiao.SuspendLayout();
            this.groupAbout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab1
            // 
            this.tab1.ControlId.ControlIdType = RibbonControlIdType.Office;
            this.tab1.Groups.Add(this.groupDB);
            this.tab1.Groups.Add(this.groupFeng);
            this.tab1.Groups.Add(this.groupGuang);
            this.tab1.Groups.Add(this.groupC);
            this.tab1.Groups.Add(this.groupX);
            this.tab1.Groups.Add(this.groupB);
            this.tab1.Groups.Add(this.groupG);
            this.tab1.Groups.Add(this.grpTool);
            this.tab1.Groups.Add(this.groupBiao);
            this.tab1.Groups.Add(this.groupAbout);
            this.tab1.Label = "EltaVex";
            this.tab1.Name = "tab1";
            // 
            // groupDB
            // 
            this.groupDB.Items.Add(this.btnDB);
            this.groupDB.Label = "数据管理";
            this.groupDB.Name = "groupDB";
            // 
            // btnDB
            // 
            this.btnDB.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDB.Image = global::EltaVex.Properties.Resources.数据库;
            this.btnDB.Label = "风机数据库";
            this.btnDB.Name = "btnDB";
            this.btnDB.ShowImage = true;
            this.btnDB.Click += new RibbonControlEventHandler(this.btnDB_Click);
            // 
            // groupFeng
            // 
            this.groupFeng.Items.Add(this.kqmd);
            this.groupFeng.Items.Add(this.sBtnZcd);
            this.groupFeng.Items.Add(this.menuTable);
            this.groupFeng.Items.Add(this.btnFcfdl);
            this.groupFeng.Items.Add(this.sbtnFjfdl);
            this.groupFeng.Label = "风电";
            this.groupFeng.Name = "groupFeng";
            // 
            // kqmd
            // 
            this.kqmd.Image = global::EltaVex.Properties.Resources.密;
            this.kqmd.Label = "空气密度";
            this.kqmd.Name = "kqmd";
            this.kqmd.ShowImage = true;
            this.kqmd.Tag = "空气密度";
            this.kqmd.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // sBtnZcd
            // 
            this.sBtnZcd.Image = global::EltaVex.Properties.Resources.中尺度;
            this.sBtnZcd.Items.Add(this.btnDownloadERA5);
            this.sBtnZcd.Items.Add(this.btnERA5);
            this.sBtnZcd.Label = "中尺度";
            this.sBtnZcd.Name = "sBtnZcd";
            this.sBtnZcd.Tag = "中尺度";
            this.sBtnZcd.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnDownloadERA5
            // 
            this.btnDownloadERA5.Image = global::EltaVex.Properties.Resources.下载;
            this.btnDownloadERA5.Label = "下载ERA5数据";
            this.btnDownloadERA5.Name = "btnDownloadERA5";
            this.btnDownloadERA5.ScreenTip = "从 CDS 下载 100m 风速时序数据";
            this.btnDownloadERA5.ShowImage = true;
            this.btnDownloadERA5.Click += new RibbonControlEventHandler(this.btnDownloadERA5_Click);
            // 
            // btnERA5
            // 
            this.btnERA5.Image = global::EltaVex.Properties.Resources.导入;
            this.btnERA5.Label = "导入ERA5数据";
            this.btnERA5.Name = "btnERA5";
            this.btnERA5.ShowImage = true;
            this.btnERA5.Tag = "";
            this.btnERA5.Click += new RibbonControlEventHandler(this.btnERA5_Click);
            // 
            // menuTable
            // 
            this.menuTable.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuTable.Image = global::EltaVex.Properties.Resources.图表;
            this.menuTable.Items.Add(this.btnYear);
            this.menuTable.Items.Add(this.btnDay);
            this.menuTable.Items.Add(this.btnZft);
            this.menuTable.Items.Add(this.btnRose);
            this.menuTable.Items.Add(this.btnWeibull);
            this.menuTable.Items.Add(this.btnMaxWind);
            this.menuTable.Label = "图表";
            this.menuTable.Name = "menuTable";
            this.menuTable.ShowImage = true;
            // 
            // btnYear
            // 
            this.btnYear.Image = global::EltaVex.Properties.Resources.年;
            this.btnYear.Label = "年变化";
            this.btnYear.Name = "btnYear";
            this.btnYear.ShowImage = true;
            this.btnYear.Tag = "年变化";
            this.btnYear.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnDay
            // 
            this.btnDay.Image = global::EltaVex.Properties.Resources.日;
            this.btnDay.Label = "日变化";
            this.btnDay.Name = "btnDay";
            this.btnDay.ShowImage = true;
            this.btnDay.Tag = "日变化";
            this.btnDay.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnZft
            // 
            this.btnZft.Image = global::EltaVex.Properties.Resources.直方图;
            this.btnZft.Label = "直方图";
            this.btnZft.Name = "btnZft";
            this.btnZft.ScreenTip = "风速风能频率分布直方图";
            this.btnZft.ShowImage = true;
            this.btnZft.SuperTip = "风速风能频率分布直方图";
            this.btnZft.Tag = "风速风能频率分布直方图";
            this.btnZft.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnRose
            // 
            this.btnRose.Image = global::EltaVex.Properties.Resources.南丁玫瑰图;
            this.btnRose.Label = "玫瑰图";
            this.btnRose.Name = "btnRose";
            this.btnRose.ShowImage = true;
            this.btnRose.Tag = "玫瑰图";
            this.btnRose.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnWeibull
            // 
            this.btnWeibull.Image = global::EltaVex.Properties.Resources.曲线图;
            this.btnWeibull.Label = "Weibull分布图";
            this.btnWeibull.Name = "btnWeibull";
            this.btnWeibull.ShowImage = true;
            this.btnWeibull.Tag = "Weibull分布图";
            this.btnWeibull.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnMaxWind
            // 
            this.btnMaxWind.Image = global::EltaVex.Properties.Resources.最大风;
            this.btnMaxWind.Label = "最大风速";
            this.btnMaxWind.Name = "btnMaxWind";
            this.btnMaxWind.ShowImage = true;
            this.btnMaxWind.Tag = "最大风速";
            this.btnMaxWind.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnFcfdl
            // 
            this.btnFcfdl.Image = global::EltaVex.Properties.Resources.发电量B;
            this.btnFcfdl.Label = "风场发电量";
            this.btnFcfdl.Name = "btnFcfdl";
            this.btnFcfdl.ShowImage = true;
            this.btnFcfdl.Tag = "风场发电量";
            this.btnFcfdl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // sbtnFjfdl
            // 
            this.sbtnFjfdl.Image = global::EltaVex.Properties.Resources.发电量B;
            this.sbtnFjfdl.Items.Add(this.btnSelctwtg);
            this.sbtnFjfdl.Items.Add(this.inputwtg);
            this.sbtnFjfdl.Label = "风机发电量";
            this.sbtnFjfdl.Name = "sbtnFjfdl";
            this.sbtnFjfdl.Tag = "风机发电量";
            this.sbtnFjfdl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnSelctwtg
            // 
            this.btnSelctwtg.Image = global::EltaVex.Properties.Resources.功率曲线;
            this.btnSelctwtg.Label = "选择功率曲线";
            this.btnSelctwtg.Name = "btnSelctwtg";
            this.btnSelctwtg.ShowImage = true;
            this.btnSelctwtg.Click += new RibbonControlEventHandler(this.btnSelctwtg_Click);
            // 
            // inputwtg
            // 
            this.inputwtg.Image = global::EltaVex.Properties.Resources.导入;
            this.inputwtg.Label = "导入WTG";
            this.inputwtg.Name = "inputwtg";
            this.inputwtg.ShowImage = true;
            this.inputwtg.Click += new RibbonControlEventHandler(this.inputwtg_Click);
            // 
            // groupGuang
            // 
            this.groupGuang.Items.Add(this.btnZcsl);
            this.groupGuang.Items.Add(this.btnZljj);
            this.groupGuang.Items.Add(this.btnFzxb);
            this.groupGuang.Items.Add(this.btnZcfp);
            this.groupGuang.Items.Add(this.btnHlfp);
            this.groupGuang.Items.Add(this.sBtnGfdl);
            this.groupGuang.Label = "光伏";
            this.groupGuang.Name = "groupGuang";
            // 
            // btnZcsl
            // 
            this.btnZcsl.Image = global::EltaVex.Properties.Resources.组串;
            this.btnZcsl.Label = "组串数量";
            this.btnZcsl.Name = "btnZcsl";
            this.btnZcsl.ShowImage = true;
            this.btnZcsl.Tag = "组串数量";
            this.btnZcsl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnZljj
            // 
            this.btnZljj.Image = global::EltaVex.Properties.Resources.间距;
            this.btnZljj.Label = "阵列间距";
            this.btnZljj.Name = "btnZljj";
            this.btnZljj.ShowImage = true;
            this.btnZljj.Tag = "阵列间距";
            this.btnZljj.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnFzxb
            // 
            this.btnFzxb.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnFzxb.Image = global::EltaVex.Properties.Resources.箱变;
            this.btnFzxb.Label = "发电单元";
            this.btnFzxb.Name = "btnFzxb";
            this.btnFzxb.ShowImage = true;
            this.btnFzxb.Tag = "发电单元";
            this.btnFzxb.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnZcfp
            // 
            this.btnZcfp.Image = global::EltaVex.Properties.Resources.组串分配;
            this.btnZcfp.Label = "组串分配";
            this.btnZcfp.Name = "btnZcfp";
            this.btnZcfp.ShowImage = true;
            this.btnZcfp.Tag = "组串分配";
            this.btnZcfp.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnHlfp
            // 
            this.btnHlfp.Image = global::EltaVex.Properties.Resources.汇流箱;
            this.btnHlfp.Label = "汇流分配";
            this.btnHlfp.Name = "btnHlfp";
            this.btnHlfp.ShowImage = true;
            this.btnHlfp.Tag = "汇流分配";
            this.btnHlfp.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // sBtnGfdl
            // 
            this.sBtnGfdl.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.sBtnGfdl.Image = global::EltaVex.Properties.Resources.发电量R;
            this.sBtnGfdl.Items.Add(this.btnXtxl);
            this.sBtnGfdl.Label = "光伏发电量";
            this.sBtnGfdl.Name = "sBtnGfdl";
            this.sBtnGfdl.Tag = "光伏发电量";
            this.sBtnGfdl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnXtxl
            // 
            this.btnXtxl.Image = global::EltaVex.Properties.Resources.效率;
            this.btnXtxl.Label = "系统效率";
            this.btnXtxl.Name = "btnXtxl";
            this.btnXtxl.ShowImage = true;
            this.btnXtxl.Tag = "系统效率";
            this.btnXtxl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // groupC
            // 
            this.groupC.Items.Add(this.btnCndl);
            this.groupC.Label = "储能";
            this.groupC.Name = "groupC";
            // 
            // btnCndl
            // 
            this.btnCndl.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnCndl.Image = global::EltaVex.Properties.Resources.发电量G;
            this.btnCndl.Label = "储能发电量";
            this.btnCndl.Name = "btnCndl";
            this.btnCndl.ShowImage = true;
            this.btnCndl.Tag = "储能电量";
            this.btnCndl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // groupX
            // 
            this.groupX.Items.Add(this.btnDydl);
            this.groupX.Items.Add(this.btn10kVDL);
            this.groupX.Items.Add(this.btn35kVDL);
            this.groupX.Items.Add(this.sbtnJdxl);
            this.groupX.Label = "线路";
            this.groupX.Name = "groupX";
            // 
            // btnDydl
            // 
            this.btnDydl.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDydl.Image = global::EltaVex.Properties.Resources.电缆;
            this.btnDydl.Label = "低压电缆";
            this.btnDydl.Name = "btnDydl";
            this.btnDydl.ShowImage = true;
            this.btnDydl.Tag = "低压电缆选择";
            this.btnDydl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btn10kVDL
            // 
            this.btn10kVDL.Image = global::EltaVex.Properties.Resources.电缆;
            this.btn10kVDL.Label = "10kV电缆";
            this.btn10kVDL.Name = "btn10kVDL";
            this.btn10kVDL.ShowImage = true;
            this.btn10kVDL.Tag = "10kV电缆选择";
            this.btn10kVDL.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btn35kVDL
            // 
            this.btn35kVDL.Image = global::EltaVex.Properties.Resources.电缆;
            this.btn35kVDL.Label = "35kV电缆";
            this.btn35kVDL.Name = "btn35kVDL";
            this.btn35kVDL.ShowImage = true;
            this.btn35kVDL.Tag = "35kV电缆选择";
            this.btn35kVDL.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // sbtnJdxl
            // 
            this.sbtnJdxl.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.sbtnJdxl.Image = global::EltaVex.Properties.Resources.集电线路;
            this.sbtnJdxl.Items.Add(this.btnJdxl);
            this.sbtnJdxl.Label = "集电线路";
            this.sbtnJdxl.Name = "sbtnJdxl";
            this.sbtnJdxl.Tag = "集电线路";
            this.sbtnJdxl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnJdxl
            // 
            this.btnJdxl.Image = global::EltaVex.Properties.Resources.up;
            this.btnJdxl.Label = "生成线路列表";
            this.btnJdxl.Name = "btnJdxl";
            this.btnJdxl.ShowImage = true;
            this.btnJdxl.Click += new RibbonControlEventHandler(this.btnJdxl_Click);
            // 
            // groupB
            // 
            this.groupB.Items.Add(this.box2);
            this.groupB.Items.Add(this.btnCTrl);
            this.groupB.Label = "变电";
            this.groupB.Name = "groupB";
            // 
            // box2
            // 
            this.box2.Items.Add(this.btnDldl);
            this.box2.Items.Add(this.btnRwd);
            this.box2.Name = "box2";
            // 
            // btnDldl
            // 
            this.btnDldl.Image = global::EltaVex.Properties.Resources.短路电流;
            this.btnDldl.Label = "短路电流";
            this.btnDldl.Name = "btnDldl";
            this.btnDldl.ShowImage = true;
            this.btnDldl.Tag = "短路电流计算";
            this.btnDldl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnRwd
            // 
            this.btnRwd.Label = "导线热稳定";
            this.btnRwd.Name = "btnRwd";
            this.btnRwd.Tag = "导线热稳定";
            this.btnRwd.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnCTrl
            // 
            this.btnCTrl.Image = global::EltaVex.Properties.Resources.CT;
            this.btnCTrl.Label = "CT容量";
            this.btnCTrl.Name = "btnCTrl";
            this.btnCTrl.ShowImage = true;
            this.btnCTrl.Tag = "CT容量";
            this.btnCTrl.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // groupG
            // 
            this.groupG.Items.Add(this.btnJcdy);
            this.groupG.Items.Add(this.box1);
            this.groupG.Label = "过电压";
            this.groupG.Name = "groupG";
            // 
            // btnJcdy
            // 
            this.btnJcdy.Image = global::EltaVex.Properties.Resources.触电;
            this.btnJcdy.Label = "接触电位差和跨步电位差";
            this.btnJcdy.Name = "btnJcdy";
            this.btnJcdy.ShowImage = true;
            this.btnJcdy.Tag = "接触电位差和跨步电位差校验";
            this.btnJcdy.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // box1
            // 
            this.box1.Items.Add(this.btn接地电阻);
            this.box1.Items.Add(this.btnJdb);
            this.box1.Name = "box1";
            // 
            // btn接地电阻
            // 
            this.btn接地电阻.Image = global::EltaVex.Properties.Resources.接地电阻;
            this.btn接地电阻.Label = "接地电阻";
            this.btn接地电阻.Name = "btn接地电阻";
            this.btn接地电阻.ShowImage = true;
            this.btn接地电阻.Tag = "接地电阻";
            this.btn接地电阻.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // btnJdb
            // 
            this.btnJdb.Image = global::EltaVex.Properties.Resources.接地变;
            this.btnJdb.Label = "接地变选择";
            this.btnJdb.Name = "btnJdb";
            this.btnJdb.ShowImage = true;
            this.btnJdb.Tag = "接地变选择";
            this.btnJdb.Click += new RibbonControlEventHandler(this.CommonButton_Click);
            // 
            // grpTool
            // 
            this.grpTool.Items.Add(this.btnZuoBiaoZH);
            this.grpTool.Items.Add(this.btnCGCS2000);
            this.grpTool.Label = "小工具";
            this.grpTool.Name = "grpTool";
            // 
            // btnZuoBiaoZH
            // 
            this.btnZuoBiaoZH.Image = global::EltaVex.Properties.Resources.up;
            this.btnZuoBiaoZH.Label = "度分秒↔度";
            this.btnZuoBiaoZH.Name = "btnZuoBiaoZH";
            this.btnZuoBiaoZH.ShowImage = true;
            this.btnZuoBiaoZH.Click += new RibbonControlEventHandler(this.btnZuoBiaoZH_Click);
            // 
            // btnCGCS2000
            // 
            this.btnCGCS2000.Image = global::EltaVex.Properties.Resources.坐标转换;
            this.btnCGCS2000.Label = "经纬度↔平面";
            this.btnCGCS2000.Name = "btnCGCS2000";
            this.btnCGCS2000.ScreenTip = "CGCS2000，3度带";
            this.btnCGCS2000.ShowImage = true;
            this.btnCGCS2000.Click += new RibbonControlEventHandler(this.btnCGCS2000_Click);
            // 
            // groupBiao
            // 
            this.groupBiao.Items.Add(this.btnClose);
            this.groupBiao.Items.Add(this.btnClean);
            this.groupBiao.Label = "其他";
            this.groupBiao.Name = "groupBiao";
            // 
            // btnClose
            // 
            this.btnClose.Image = global::EltaVex.Properties.Resources.关闭;
            this.btnClose.Label = "关闭功能表";
            this.btnClose.Name = "btnClose";
            this.btnClose.ShowImage = true;
            this.btnClose.Click += new RibbonControlEventHandler(this.btnClose_Click);
            // 
            // btnClean
            // 
            this.btnClean.Image = global::EltaVex.Properties.Resources.清理;
            this.btnClean.Label = "清空功能表";
            this.btnClean.Name = "btnClean";
            this.btnClean.ShowImage = true;
            this.btnClean.Click += new RibbonControlEventHandler(this.btnClean_Click);
            // 
            // groupAbout
            // 
            this.groupAbout.Items.Add(this.btnAct);
            this.groupAbout.Label = "关于";
            this.groupAbout.Name = "groupAbout";
            // 
            // btnAct
            // 
            this.btnAct.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAct.Image = global::EltaVex.Properties.Resources.提示;
            this.btnAct.Label = "授权管理";
            this.btnAct.Name = "btnAct";
            this.btnAct.ShowImage = true;
            this.btnAct.Click += new RibbonControlEventHandler(this.btnAct_Click);
            // 
            // ETRibbon
            // 
            this.Name = "ETRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tab1);
            this.Load += new RibbonUIEventHandler(this.ETRibbon_Load);
            this.tab1.ResumeLayout(false);
            this.tab1.PerformLayout();
            this.groupDB.ResumeLayout(false);
            this.groupDB.PerformLayout();
            this.groupFeng.ResumeLayout(false);
            this.groupFeng.PerformLayout();
            this.groupGuang.ResumeLayout(false);
            this.groupGuang.PerformLayout();
            this.groupC.ResumeLayout(false);
            this.groupC.PerformLayout();
            this.groupX.ResumeLayout(false);
            this.groupX.PerformLayout();
            this.groupB.ResumeLayout(false);
            this.groupB.PerformLayout();
            this.box2.ResumeLayout(false);
            this.box2.PerformLayout();
            this.groupG.ResumeLayout(false);
            this.groupG.PerformLayout();
            this.box1.ResumeLayout(false);
            this.box1.PerformLayout();
            this.grpTool.ResumeLayout(false);
            this.grpTool.PerformLayout();
            this.groupBiao.ResumeLayout(false);
            this.groupBiao.PerformLayout();
            this.groupAbout.ResumeLayout(false);
            this.groupAbout.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
