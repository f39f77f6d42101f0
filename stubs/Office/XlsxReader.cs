// 替身的一部分：把 .xlsx 的工作表（名称、隐藏状态、保护、值与公式）读入内存工作簿（DocumentFormat.OpenXml）
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    internal static class XlsxReader
    {
        internal static Workbook Read(Application app, string path)
        {
            var wb = new Workbook(app, Path.GetFileName(path));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                var part = doc.WorkbookPart;
                var strings = part.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(i => i.InnerText).ToList();
                foreach (var sheet in part.Workbook.Sheets.Elements<Sheet>())
                {
                    var ws = new Worksheet(wb, sheet.Name);
                    wb.Worksheets.List.Add(ws);
                    // A sheet that is hidden or very hidden becomes xlSheetHidden in this stub,
                    // unlike Excel, which reports a very hidden sheet as xlSheetVeryHidden.
                    if (sheet.State != null && sheet.State.Value != SheetStateValues.Visible) ws.Visible = XlSheetVisibility.xlSheetHidden;
                    var xml = ((WorksheetPart)part.GetPartById(sheet.Id)).Worksheet;
                    ws.ProtectContents = xml.Elements<SheetProtection>().Any(p => p.Sheet?.Value == true);

                    var shared = new Dictionary<uint, (int r, int c, string f)>();
                    foreach (var cell in xml.Descendants<Cell>())
                    {
                        var a = Area.Parse(cell.CellReference.Value);
                        object v;
                        var f = cell.CellFormula;
                        if (f != null)
                        {
                            string text = f.Text;
                            if (f.SharedIndex != null)
                            {
                                if (!string.IsNullOrEmpty(text)) shared[f.SharedIndex.Value] = (a.R1, a.C1, text);
                                else
                                {
                                    var m = shared[f.SharedIndex.Value];
                                    text = ((string)Formula.Shift("=" + m.f, a.R1 - m.r, a.C1 - m.c)).Substring(1);
                                }
                            }
                            v = "=" + text;
                        }
                        else
                        {
                            string raw = cell.CellValue?.Text;
                            var t = cell.DataType?.Value;
                            if (t == CellValues.SharedString) v = strings[int.Parse(raw)];
                            else if (t == CellValues.InlineString) v = cell.InlineString?.InnerText;
                            else if (t == CellValues.Boolean) v = raw == "1";
                            else if (t == CellValues.String || t == CellValues.Error) v = raw;
                            else v = raw == null ? null : (object)double.Parse(raw, CultureInfo.InvariantCulture);
                        }
                        if (v != null && !"".Equals(v)) ws.Data[(a.R1, a.C1)] = v;
                    }
                }
            }
            return wb;
        }
    }
}
