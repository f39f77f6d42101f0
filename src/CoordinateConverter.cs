/*
 * Toggles the selected Excel cells between degrees-minutes-seconds text and decimal degrees.
 * ConvertCoordinate walks the range and uses IsDmsFormat to choose a direction for each cell. It
 * then writes back either DmsToDecimal's number or DecimalToDms's string. Both directions share
 * DmsRegex, and DecimalToDms emits the same symbols the regex accepts, so a converted cell can be
 * converted back again.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace EltaVex
{
    public static class CoordinateConverter
    {
        /// <summary>
        /// Accepts an optional minus sign, integer degrees followed by ° or 度, integer minutes
        /// followed by ′ or ', and seconds with optional decimals and an optional closing ″ or ".
        /// No spaces are allowed anywhere.
        /// </summary>
        private static readonly Regex DmsRegex = new Regex(
            @"^(?<deg>-?\d+)[°度](?<min>\d+)[′'](?<sec>\d+(\.\d+)?)[″""]?$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase
        );

        public static void ConvertCoordinate(Range range)
        {
            if (range == null) return;

            bool error = false;

            foreach (Range cell in range)
            {
                // 数值按存储值转换（显示文本可能按数字格式舍入）
                string text = (cell.Value is double v ? v.ToString("R", CultureInfo.InvariantCulture) : (string)(cell.Text ?? string.Empty)).Trim();

                // Blank cells are skipped and do not count as errors.
                if (!string.IsNullOrEmpty(text))
                {
                    try
                    {
                        if (IsDmsFormat(text))
                        {
                            // DMS → Decimal
                            double decimalValue = DmsToDecimal(text);
                            cell.Value = decimalValue;
                            // Eight decimal places let the stored value display at full working
                            // precision.
                            cell.NumberFormat = "0.00000000";
                        }
                        else
                        {
                            // 判断是否为数值度（含小数或科学计数）
                            double decimalValue;
                            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimalValue))
                            {
                                // Decimal → DMS
                                string dms = DecimalToDms(decimalValue);
                                cell.Value = dms;
                                // The text format stops Excel from reinterpreting the DMS string
                                // as something else.
                                cell.NumberFormat = "@";
                            }
                            else
                            {
                                // 既不是DMS也不是数字
                                error = true;
                                // The first unparseable cell ends the loop. Cells already
                                // converted stay converted, and a single warning is shown.
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // 转换失败
                        error = true;
                        break;
                    }
                }
            }

            if (error)
            {
                MessageBox.Show(
                    "请检查坐标格式，规范样式:\n" +
                    "度：120.00000000\n" +
                    "度分秒：120°0′0.0000″",
                    "格式错误",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 度分秒转十进制度
        /// 例如：120°14′25″ → 120.24027778
        /// </summary>
        public static double DmsToDecimal(string dmsText)
        {
            Match m = DmsRegex.Match(dmsText);
            // Text that does not match yields 0 instead of throwing.
            if (!m.Success) return 0;

            double deg = double.Parse(m.Groups["deg"].Value, CultureInfo.InvariantCulture);
            double min = double.Parse(m.Groups["min"].Value, CultureInfo.InvariantCulture);
            double sec = double.Parse(m.Groups["sec"].Value, CultureInfo.InvariantCulture);

            // The sign is read from the text because "-0°30′0″" parses its degrees as 0 and would
            // lose the minus. Reading it from the text gives -0.5.
            double sign = m.Groups["deg"].Value.StartsWith("-") ? -1.0 : 1.0;
            double degAbs = Math.Abs(deg);

            return sign * (degAbs + min / 60.0 + sec / 3600.0);
        }

        /// <summary>
        /// 十进制度转度分秒
        /// </summary>
        private static string DecimalToDms(double decimalDegree)
        {
            string sign = decimalDegree < 0 ? "-" : "";
            double absValue = Math.Abs(decimalDegree);

            double degree = Math.Floor(absValue);
            double minuteDecimal = (absValue - degree) * 60;
            double minute = Math.Floor(minuteDecimal);
            // Seconds are carried after rounding. For example, 120.9999999999 gives 59′ and
            // 59.99999964″, which rounds to 60.0000. Seconds then become 0 and minutes become 60,
            // which in turn become 0, giving 121°0′0.0000″.
            double second = Math.Round((minuteDecimal - minute) * 60, 4);   // 按显示的4位小数取整，满60进位
            if (second >= 60) { second = 0; minute++; }
            if (minute >= 60) { minute = 0; degree++; }

            return $"{sign}{degree}°{minute}′{second:F4}″";
        }

        /// <summary>
        /// 判断字符串是否为DMS格式
        /// </summary>
        public static bool IsDmsFormat(string text)
        {
            return !string.IsNullOrEmpty(text) && DmsRegex.IsMatch(text);
        }
    }
}
