/*
 * Copies worksheets from a template workbook embedded in the assembly into the active Excel
 * workbook. Sheet names are cached in memory and in wsname.ini beside the assembly; only when that
 * file is missing, empty or unreadable is the template written to a temp file and opened hidden in
 * Excel to list its sheets. CopyTemplateSheet first activates a sheet of that name already in the
 * workbook and copies from the template only if none exists. After listing or copying,
 * CleanupTemplate closes the template, releases its COM object and deletes the temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace EltaVex
{
    public static class TemplateHelper
    {
        /// <summary>
        /// Null means not loaded yet; filled from wsname.ini or from the template's sheets.
        /// </summary>
        private static List<string> _templateSheetNames = null;
        private static readonly string _configFile = Path.Combine(
            GetRealInstallDirectory(), "wsname.ini");
        private static Excel.Workbook _templateWorkbook = null;
        private static string _templateTempPath = null;

        private static string GetRealInstallDirectory()
        {
            try
            {
                // CodeBase is a URI, so LocalPath turns it into a file path; on failure the app
                // domain's base directory is used.
                Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(uri.LocalPath);
            }
            catch
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public static List<string> GetCachedTemplateNames()
        {
            if (_templateSheetNames == null)
            {
                LoadSheetNames();
            }
            return _templateSheetNames;
        }

        private static void LoadSheetNames()
        {
            try
            {
                if (File.Exists(_configFile))
                {
                    _templateSheetNames = new List<string>(File.ReadAllLines(_configFile));
                    // An empty file is treated like a missing one and the list is rebuilt from the
                    // template.
                    if (_templateSheetNames.Count > 0) return;
                }
                GenerateSheetNamesConfig();
            }
            catch
            {
                GenerateSheetNamesConfig();
            }
        }

        private static void GenerateSheetNamesConfig()
        {
            LoadTemplateWorkbook();
            // If the template cannot be opened, the cached names are left as they were.
            if (_templateWorkbook == null) return;

            _templateSheetNames = new List<string>();
            foreach (Excel.Worksheet ws in _templateWorkbook.Worksheets)
            {
                _templateSheetNames.Add(ws.Name);
            }

            File.WriteAllLines(_configFile, _templateSheetNames);

            // 显式清理模板工作簿资源，解决保存时卡顿
            CleanupTemplate();
        }

        private static void LoadTemplateWorkbook()
        {
            if (_templateWorkbook != null) return;
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string resName = null;
                foreach (string s in asm.GetManifestResourceNames())
                {
                    // The first resource name ending in Template.xlsx is used; finding none leaves
                    // the workbook null.
                    if (s.EndsWith("Template.xlsx"))
                    {
                        resName = s;
                        break;
                    }
                }
                if (resName == null) return;

                byte[] buff;
                using (Stream st = asm.GetManifestResourceStream(resName))
                using (MemoryStream ms = new MemoryStream())
                {
                    st.CopyTo(ms);
                    buff = ms.ToArray();
                }

                Excel.Application app = Globals.ThisAddIn.Application;
                // Screen updating is switched off while opening and restored in the finally block,
                // even if opening fails.
                bool oldScreen = app.ScreenUpdating;
                try
                {
                    app.ScreenUpdating = false;
                    // A fresh GUID in the name, written as 32 hex digits, keeps each temp copy
                    // distinct.
                    string tempPath = Path.Combine(Path.GetTempPath(),
                        $"~Template_{Guid.NewGuid():N}.xlsx");
                    File.WriteAllBytes(tempPath, buff);

                    _templateWorkbook = app.Workbooks.Open(tempPath,
                        AddToMru: false, ReadOnly: true, UpdateLinks: false,
                        Notify: false, Editable: false);
                    // 打开期间文件被占用，关闭模板工作簿后再删除
                    _templateTempPath = tempPath;

                    // Hiding its windows keeps the template out of the user's view while it is
                    // open.
                    foreach (Excel.Window w in _templateWorkbook.Windows)
                        w.Visible = false;
                }
                finally { app.ScreenUpdating = oldScreen; }
            }
            catch { }
        }

        public static void CopyTemplateSheet(string sheetName)
        {
            Excel.Application app = Globals.ThisAddIn.Application;
            Excel.Workbook targetWb = app.ActiveWorkbook;
            bool oldScreen = app.ScreenUpdating;
            // Switched off before the null check, so that branch restores it itself; later returns
            // go through the finally block.
            app.ScreenUpdating = false;

            if (targetWb == null)
            {
                MessageBox.Show("请先新建或打开一个工作簿", "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                app.ScreenUpdating = oldScreen;
                return;
            }

            try
            {
                List<string> tmplNames = GetCachedTemplateNames();

                if (!tmplNames.Contains(sheetName))
                {
                    MessageBox.Show("模板中无工作表：" + sheetName);
                    return;
                }

                // 优先尝试本地
                try
                {
                    // Indexing a missing sheet name throws, and the empty catch turns that into
                    // the copy path below.
                    Excel.Worksheet localSheet = targetWb.Worksheets[sheetName];
                    hideOrClean.HideAllTemplateSheetsExcept(targetWb, tmplNames, sheetName);
                    localSheet.Activate();
                    return;
                }
                catch { }

                // 本地无则复制
                LoadTemplateWorkbook();
                if (_templateWorkbook == null)
                {
                    MessageBox.Show("模板加载失败");
                    return;
                }

                Excel.Worksheet src = _templateWorkbook.Worksheets[sheetName];
                // Placed after the last sheet; since the target had no sheet of this name, the
                // copy keeps it and can be looked up by it.
                src.Copy(After: targetWb.Sheets[targetWb.Sheets.Count]);

                Excel.Worksheet copied = targetWb.Worksheets[sheetName];
                hideOrClean.HideAllTemplateSheetsExcept(targetWb, tmplNames, sheetName);
                copied.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("错误：" + ex.Message);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, so the template is
                // closed after each call.
                app.ScreenUpdating = oldScreen;
                // 完成后立即清理模板资源
                CleanupTemplate();
            }
        }

        // 统一清理模板工作簿的方法
        private static void CleanupTemplate()
        {
            try
            {
                // Errors in closing, releasing or deleting are swallowed.
                if (_templateWorkbook != null)
                {
                    // Marking it saved and closing without saving avoids any save prompt.
                    _templateWorkbook.Saved = true;
                    _templateWorkbook.Close(SaveChanges: false);

                    // 显式释放 COM 对象，确保后续保存不卡顿
                    Marshal.ReleaseComObject(_templateWorkbook);
                    _templateWorkbook = null;
                    File.Delete(_templateTempPath);
                }
            }
            catch { }
        }

        // 可供外部调用的清理方法
        public static void CleanupOnExcelClose()
        {
            // Exposes the same cleanup to callers outside this class.
            CleanupTemplate();
        }
    }
}
