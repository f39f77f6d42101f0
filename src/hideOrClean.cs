/*
 * Shows, hides or deletes the workbook sheets whose names appear in a caller-supplied template
 * list, and leaves every other sheet untouched. Both methods match names by exact, case-sensitive
 * string equality and ignore errors one sheet at a time. Deletion also asks the user first and
 * suppresses Excel's own prompts while it runs.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows.Forms;

namespace EltaVex
{
    /// <summary>
    /// 工作表显示/隐藏/清理工具。
    /// 提供模板工作表的批量显示、隐藏和删除功能。
    /// </summary>
    public static class hideOrClean
    {
        /// <summary>
        /// 显示/隐藏工作簿中所有模板工作表。
        /// </summary>
        /// <param name="wb">工作簿对象。</param>
        /// <param name="templateNames">模板表名列表。</param>
        /// <param name="showSheet">
        /// 要显示的工作表名称；为 <c>null</c> 或空时隐藏所有模板表。
        /// </param>
        /// <remarks>
        /// <para>单个工作表出错时被吞掉，不影响其余工作表。</para>
        /// </remarks>
        public static void HideAllTemplateSheetsExcept(Workbook wb, System.Collections.Generic.List<string> templateNames, string showSheet = null)
        {
            if (wb == null || templateNames == null || templateNames.Count == 0) return;
            foreach (Worksheet ws in wb.Worksheets)
            {
                try
                {
                    // Among listed sheets only the one equal to showSheet becomes visible, so a
                    // null or empty showSheet hides them all.
                    if (templateNames.Contains(ws.Name))
                    {
                        bool isShow = !string.IsNullOrEmpty(showSheet) && ws.Name == showSheet;
                        ws.Visible = isShow
                            ? XlSheetVisibility.xlSheetVisible
                            : XlSheetVisibility.xlSheetHidden;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 删除工作簿中所有模板工作表（需用户确认）。
        /// </summary>
        /// <param name="wb">工作簿对象。</param>
        /// <param name="templateNames">模板表名列表。</param>
        /// <remarks>
        /// <para>删除前弹窗请求用户确认；受保护或隐藏的模板表会先取消保护并显示。</para>
        /// <para>临时关闭 <c>Application.DisplayAlerts</c> 避免重复弹出系统警告。</para>
        /// </remarks>
        public static void DeleteAllTemplateSheets(Workbook wb, System.Collections.Generic.List<string> templateNames)
        {
            if (wb == null || templateNames == null || templateNames.Count == 0) return;

            // 用户确认
            if (MessageBox.Show("确定要清空所有模板工作表吗？\n此操作不可恢复，请谨慎操作！",
                "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                // A cancelled confirmation still calls the status bar helper with an empty message
                // before returning.
                ExcelStatusBar.Show("", 2000);
                return;
            }

            // Without this, each Delete call would raise Excel's own confirmation dialog. The
            // finally block sets it back to true even if the loop throws.
            wb.Application.DisplayAlerts = false;
            try
            {
                // The loop runs from the last sheet down to 1 because each Delete shifts the
                // 1-based indexes of later sheets; a forward loop would skip sheets.
                for (int i = wb.Worksheets.Count; i >= 1; i--)
                {
                    Worksheet ws = wb.Worksheets[i];
                    try
                    {
                        if (templateNames.Contains(ws.Name))
                        {
                            if (ws.ProtectContents) ws.Unprotect();
                            if (ws.Visible != XlSheetVisibility.xlSheetVisible)
                                ws.Visible = XlSheetVisibility.xlSheetVisible;
                            ws.Delete();
                        }
                    }
                    catch { }
                }

                ExcelStatusBar.Show("", 3000);
            }
            finally
            {
                wb.Application.DisplayAlerts = true;
            }
        }
    }
}
