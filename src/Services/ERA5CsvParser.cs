/*
 * Reads a CSV of time, U and V wind components, turns each row into a 100 m wind speed and a
 * meteorological direction, and writes the rows as a tab-separated TXT with a fixed header block.
 * ParseCsv builds the list of rows that WriteToTxt writes, and it calls UvToWindDirection once per
 * row. Times stay in UTC through parsing and are shifted by utcOffset hours only when written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EltaVex
{
    /// <summary>
    /// ERA5 CSV 读取器：读取 CDS API zip 中的 data.csv 并转为标准 TXT
    /// 新版 CDS API (2025+) 默认返回 ZIP 格式，需先解压再解析
    /// </summary>
    public static class ERA5CsvParser
    {
        public class Era5DataRow
        {
            public DateTime TimeUtc { get; set; }
            public double Speed100m { get; set; }
            public double Direction100m { get; set; }
        }

        /// <summary>
        /// 解析 CDS API 返回的 CSV 内容
        /// </summary>
        /// <param name="csvPath">CSV 文件路径</param>
        /// <returns>解析后的数据列表</returns>
        public static List<Era5DataRow> ParseCsv(string csvPath)
        {
            var rows = new List<Era5DataRow>();

            foreach (string line in File.ReadLines(csvPath))
            {
                // Blank lines and any line starting with "valid_time" are skipped; the match
                // ignores case, so a header row is dropped wherever it appears. Only the first
                // three columns are read, and any extra columns are ignored.
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("valid_time", StringComparison.OrdinalIgnoreCase))
                    continue;

                string[] parts = line.Split(',');
                if (parts.Length < 3) continue;

                // A row that cannot be parsed stops the whole parse with an InvalidDataException
                // that carries the line, so a bad row is never silently skipped.
                try
                {
                    DateTime dt = DateTime.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
                    double u = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    double v = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);

                    // Speed is the length of the (u, v) vector: u = 3, v = 4 gives 5 m/s.
                    double spd = Math.Sqrt(u * u + v * v);
                    double dir = UvToWindDirection(u, v);

                    rows.Add(new Era5DataRow
                    {
                        TimeUtc = dt,
                        Speed100m = spd,
                        Direction100m = dir
                    });
                }
                catch (Exception ex) { throw new InvalidDataException($"CSV 数据行无法解析: {line}", ex); }
            }

            return rows;
        }

        /// <summary>
        /// 将 ERA5 数据写入标准 TXT（兼容 MesoscaleCSVImportDialog 格式）
        /// </summary>
        /// <param name="data">ERA5数据列表</param>
        /// <param name="outputPath">输出文件路径</param>
        /// <param name="latitude">纬度</param>
        /// <param name="longitude">经度</param>
        /// <param name="utcOffset">时区偏移（小时，默认8/北京时间）</param>
        /// <param name="downloadTime">下载时间（用于文件头，为null时使用当前时间）</param>
        public static void WriteToTxt(List<Era5DataRow> data, string outputPath,
            double latitude, double longitude, int utcOffset = 8, DateTime? downloadTime = null)
        {
            // An empty or null list throws before the StreamWriter opens, so no file holding only
            // a header is created.
            if (data == null || data.Count == 0)
                throw new ArgumentException("无数据可写入");

            DateTime dt = downloadTime ?? DateTime.Now;

            using (var writer = new StreamWriter(outputPath, false, System.Text.Encoding.UTF8))
            {
                writer.WriteLine(FormattableString.Invariant($"ERA5 data downloaded from CDS on {dt:yyyy-MM-dd HH:mm:ss}"));
                writer.WriteLine();
                writer.WriteLine("Data set ERA5");
                writer.WriteLine("Source: Copernicus Climate Data Store (CDS)");
                writer.WriteLine("Provider: ECMWF");
                writer.WriteLine($"UTC_offset: {utcOffset}");
                writer.WriteLine(FormattableString.Invariant($"Latitude : {latitude:F6}"));
                writer.WriteLine(FormattableString.Invariant($"Longitude : {longitude:F6}"));
                writer.WriteLine();
                writer.WriteLine("Date/time\tDirection_100m [°]\tSpeed_100m [m/s]");

                // Rows are written in ascending UTC order whatever the input order; OrderBy is
                // stable, so rows with equal times keep their input order.
                foreach (var row in data.OrderBy(r => r.TimeUtc))
                {
                    // For example, 00:00 UTC with utcOffset 8 is written as 08:00; the header
                    // records the same offset.
                    DateTime local = row.TimeUtc.AddHours(utcOffset);
                    writer.WriteLine(
                        local.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t" +
                        row.Direction100m.ToString("F6", CultureInfo.InvariantCulture) + "\t" +
                        row.Speed100m.ToString("F6", CultureInfo.InvariantCulture)
                    );
                }
            }
        }

        /// <summary>
        /// U/V 分量转风向（气象学方向：风从哪来，北=0，顺时针）
        /// </summary>
        private static double UvToWindDirection(double u, double v)
        {
            // Negating both components gives the direction the wind comes from, with 0 at north
            // and angles growing clockwise. For example, u = 0 and v = -5 (blowing toward south)
            // gives Atan2(0, 5) = 0°, which is north. u = 5 and v = 0 (blowing toward east) gives
            // -90°, which becomes 270°, west.
            double rad = Math.Atan2(-u, -v);
            double deg = rad * 180.0 / Math.PI;
            // Atan2 returns values in (-180°, 180°], so this moves negative results into the range
            // [0, 360).
            if (deg < 0) deg += 360;
            return deg;
        }
    }
}
