/*
 * Converts between geodetic latitude/longitude and Gauss-Krüger plane coordinates on four
 * reference ellipsoids, and parses and formats degree-minute-second text. Every public conversion
 * first builds an EllipsoidParams from the enum. It then passes degrees, the central meridian and
 * the false easting to one of two private series routines: JW2GK for the forward direction, GK2JW
 * for the inverse. Forward adds a zone prefix of zone × 1,000,000 to the easting and Reverse
 * strips it, while the Plain variants work on unprefixed values. No state is kept between calls,
 * and each call recomputes the ellipsoid constants.
 */
using System;

namespace EltaVex
{
	/// <summary>
	/// 高斯投影坐标正反算转换器 — 纯数学计算模块
	/// <para>支持正算（经纬度→高斯平面坐标 x,y）和反算（高斯平面坐标 x,y→经纬度）</para>
	/// <para>同时支持北京五十四坐标系(54)、西安八十坐标系(80)、WGS84坐标系、CGCS2000坐标系</para>
	/// </summary>
	public static class GaussConverter
	{
		// =====================================================================
		//  椭球参数定义
		// =====================================================================

		/// <summary>
		/// 椭球类型
		/// </summary>
		public enum Ellipsoid
		{
			/// <summary>北京五十四坐标系 (BJ54)</summary>
			Beijing54,
			/// <summary>西安八十坐标系 (X80)</summary>
			Xian80,
			/// <summary>WGS84 坐标系</summary>
			WGS84,
			/// <summary>CGCS2000 坐标系（2000国家大地坐标系）</summary>
			CGCS2000
		}

		/// <summary>
		/// 椭球体参数结构体，缓存计算好的衍生常数
		/// </summary>
		private struct EllipsoidParams
		{
			/// <summary>
			/// Semi-major and semi-minor axes are in metres; every other field is derived from
			/// these two in FromEllipsoid.
			/// </summary>
			public double A;       // 长半轴
			public double B;       // 短半轴
			public double F;       // 扁率
			public double E;       // 第一偏心率
			public double E1;      // 第二偏心率
			/// <summary>
			/// Used by JW2GK as the scale of the meridian-arc series.
			/// </summary>
			public double C;       // 极曲率半径 c = a*a/b
			public string Name;    // 椭球名称

			/// <summary>
			/// Any value outside the first three cases falls to the CGCS2000 axes, including an
			/// integer cast that matches no named member.
			/// </summary>
			public static EllipsoidParams FromEllipsoid(Ellipsoid ellipsoid)
			{
				double a, b;
				string name;

				switch (ellipsoid)
				{
					case Ellipsoid.Beijing54:
						a = 6378245.0;
						b = 6356863.0188;
						name = "北京54";
						break;
					case Ellipsoid.Xian80:
						a = 6378140.0;
						b = 6356755.2882;
						name = "西安80";
						break;
					case Ellipsoid.WGS84:
						a = 6378137.0;
						b = 6356752.3142;
						name = "WGS84";
						break;
					default: // CGCS2000
						a = 6378137.0;
						b = 6356752.31414;
						name = "CGCS2000";
						break;
				}

				// Flattening comes from the axes; e = sqrt(2f - f²) equals sqrt(1 - b²/a²), and e'
				// = e / sqrt(1 - e²) equals sqrt(a²/b² - 1).
				double f = (a - b) / a;
				double e = Math.Sqrt(2.0 * f - f * f);       // 第一偏心率
				double e1 = e / Math.Sqrt(1.0 - e * e);      // 第二偏心率
				return new EllipsoidParams
				{
					A = a,
					B = b,
					F = f,
					E = e,
					E1 = e1,
					C = a * a / b,
					Name = name
				};
			}
		}

		// =====================================================================
		//  常量
		// =====================================================================

		/// <summary>PI 常量</summary>
		public const double PI = 3.14159265358979324;

		// =====================================================================
		//  公共 API
		// =====================================================================

		/// <summary>
		/// 高斯正算：大地坐标（经纬度）→ 高斯平面坐标（x,y）
		/// <para>返回的x为东坐标（含东加常数）加带号前缀（带号 × 10⁶），y为北坐标</para>
		/// </summary>
		/// <param name="lat">纬度（度），北纬为正</param>
		/// <param name="lon">经度（度），东经为正</param>
		/// <param name="ellipsoid">坐标系类型</param>
		/// <param name="centralMeridian">中央子午线经度（度），如 120</param>
		/// <param name="eastOffset">东加常数，默认 500000 米</param>
		/// <returns>(x, y, zoneNumber, centralMeridian)</returns>
		public static (double x, double y, int zoneNumber, double centralMeridian) Forward(
			double lat, double lon,
			Ellipsoid ellipsoid,
			double centralMeridian,
			double eastOffset = 500000.0)
		{
			// JW2GK returns (easting, northing), so X is the easting that receives the zone prefix
			// below.
			EllipsoidParams p = EllipsoidParams.FromEllipsoid(ellipsoid);
			// 得到 (东坐标, 北坐标)
			var (X, Y) = JW2GK(lon, lat, centralMeridian, eastOffset, p);

			// 中央子午线为3的整数倍时按3°带取带号，否则按6°带取带号
			int nativeZone3d = (int)Math.Round(centralMeridian / 3.0);
			// A meridian that is an exact multiple of 3 is read as a 3° band: 120 gives round(40)
			// = 40, and 40 × 3 == 120, so zone 40. Otherwise the 6° formula applies: 121.5 gives
			// the 3° candidate 40, but 120 ≠ 121.5, so the zone is round(124.5 / 6) = round(20.75)
			// = 21.
			int nativeZone6d = (int)Math.Round((centralMeridian + 3.0) / 6.0);
			int zoneNumber = centralMeridian == nativeZone3d * 3.0 ? nativeZone3d : nativeZone6d;

			// The prefix goes on the easting, so zone 40 with easting 512,345.6 gives
			// 40,512,345.6; the northing passes through unchanged.
			double x = zoneNumber * 1000000.0 + X;
			double y = Y;

			return (x, y, zoneNumber, centralMeridian);
		}

		/// <summary>
		/// 高斯正算（原始公式坐标，不含带号）
		/// </summary>
		/// <param name="lat">纬度（度），北纬为正</param>
		/// <param name="lon">经度（度），东经为正</param>
		/// <param name="ellipsoid">坐标系类型</param>
		/// <param name="centralMeridian">中央子午线经度（度）</param>
		/// <param name="eastOffset">东加常数，默认 500000 米</param>
		/// <returns>(x, y)：x 为东坐标（含东加常数），y 为北坐标</returns>
		public static (double x, double y) ForwardPlain(
			double lat, double lon,
			Ellipsoid ellipsoid,
			double centralMeridian,
			double eastOffset = 500000.0)
		{
			// Same computation as Forward without the zone prefix, so the easting carries only
			// eastOffset.
			EllipsoidParams p = EllipsoidParams.FromEllipsoid(ellipsoid);
			return JW2GK(lon, lat, centralMeridian, eastOffset, p);
		}

		/// <summary>
		/// 高斯反算（给定带号）：高斯平面坐标（x,y）→ 大地坐标（经纬度）
		/// <para>x为东坐标，已含带号前缀（带号 × 10⁶），按3°带推算中央子午线</para>
		/// </summary>
		/// <param name="xWithBand">东坐标（米），含带号前缀</param>
		/// <param name="y">北坐标（米）</param>
		/// <param name="ellipsoid">坐标系类型</param>
		/// <param name="eastOffset">东加常数，默认 500000 米</param>
		/// <returns>(latitude, longitude, zoneNumber, centralMeridian)</returns>
		public static (double lat, double lon, int zoneNumber, double centralMeridian) Reverse(
			double xWithBand, double y,
			Ellipsoid ellipsoid,
			double eastOffset = 500000.0)
		{
			// 从x中提取带号：x 除以 10⁶ 后的整数部分即为带号
			int zoneNumber = (int)Math.Truncate(xWithBand / 1000000.0);
			// The zone is the integer part of x / 10⁶ and is read as a 3° band. For example,
			// 40,512,345.6 gives zone 40, central meridian 120 and rawX 512,345.6.
			double lon0 = zoneNumber * 3.0;  // 3°带中央子午线

			// 纯高斯东坐标（去掉带号前缀）
			double rawX = xWithBand - zoneNumber * 1000000.0;

			EllipsoidParams p = EllipsoidParams.FromEllipsoid(ellipsoid);
			var (lat, lon) = GK2JW(rawX, y, lon0, eastOffset, p);

			return (lat, lon, zoneNumber, lon0);
		}

		/// <summary>
		/// 高斯反算（原始公式坐标，不含带号）：东坐标, 北坐标 → 经纬度
		/// </summary>
		/// <param name="x">东坐标（米），含东加常数</param>
		/// <param name="y">北坐标（米）</param>
		/// <param name="ellipsoid">坐标系类型</param>
		/// <param name="centralMeridian">中央子午线经度（度）</param>
		/// <param name="eastOffset">东加常数，默认 500000 米</param>
		/// <returns>(lat, lon) 经纬度</returns>
		public static (double lat, double lon) ReversePlain(
			double x, double y,
			Ellipsoid ellipsoid,
			double centralMeridian,
			double eastOffset = 500000.0)
		{
			// The central meridian is taken as given, so any zone prefix must already be removed
			// from x.
			EllipsoidParams p = EllipsoidParams.FromEllipsoid(ellipsoid);
			return GK2JW(x, y, centralMeridian, eastOffset, p);
		}

		// =====================================================================
		//  工具函数
		// =====================================================================

		/// <summary>
		/// 度分秒格式化（度°分′秒″）
		/// </summary>
		public static string ToDms(double value)
		{
			// The sign is discarded, so -120.5 and 120.5 both format as 120°30′0.000″. Minutes
			// come from the fractional degrees, and seconds from the total seconds modulo 60.
			value = Math.Abs(value);
			int d = (int)Math.Floor(value);
			int m = (int)Math.Floor((value - d) * 60.0);
			double s = ((value - d) * 3600.0) % 60;
			return $"{d}°{m:D2}′{s:F3}″";
		}

		/// <summary>
		/// 度分秒解析（支持 °′″ 格式，分秒也可用 ' 和 " 表示）
		/// </summary>
		public static double FromDms(string dms)
		{
			// Any parse failure ends in the catch and yields NaN instead of throwing, including a
			// null argument failing at Trim.
			try
			{
				dms = dms.Trim();
				int dIdx = dms.IndexOf('°');
				int mIdx = dms.IndexOf('′');
				int sIdx = dms.IndexOf('″');

				if (dIdx < 0) return double.NaN;

				// The ASCII apostrophe and double quote are used only when the typographic minute
				// or second sign is absent.
				if (mIdx < 0) mIdx = dms.IndexOf('\'');
				if (sIdx < 0) sIdx = dms.IndexOf('\"');

				double deg = double.Parse(dms.Substring(0, dIdx));
				// A component is read only when its marker comes after the previous one; otherwise
				// it counts as 0. For example, "30°" leaves both fallbacks at -1 and returns 30.
				double min = mIdx > dIdx ? double.Parse(dms.Substring(dIdx + 1, mIdx - dIdx - 1)) : 0;
				double sec = sIdx > mIdx ? double.Parse(dms.Substring(mIdx + 1, sIdx - mIdx - 1)) : 0;

				// Only a leading minus sets the sign, and it applies to the whole value:
				// "-120°30′36″" gives -(120 + 0.5 + 0.01) = -120.51.
				double sign = dms.StartsWith("-") ? -1.0 : 1.0;
				return sign * (Math.Abs(deg) + min / 60.0 + sec / 3600.0);
			}
			catch
			{
				return double.NaN;
			}
		}

		/// <summary>
		/// 判断数值是否为纬度（-90~90）
		/// </summary>
		public static bool IsLatitude(double v) => v >= -90 && v <= 90;

		/// <summary>
		/// 判断数值是否为经度（-180~180）
		/// </summary>
		public static bool IsLongitude(double v) => v >= -180 && v <= 180;

		/// <summary>
		/// 判断数值是否为平面坐标（绝对值大于180）
		/// </summary>
		public static bool IsPlaneCoordinate(double v) => Math.Abs(v) > 180;

		/// <summary>
		/// 判断坐标是否包含带号前缀（绝对值超过10⁶）
		/// </summary>
		public static bool HasBandNumber(double x) => Math.Abs(x) > 1_000_000.0;

		// =====================================================================
		//  私有计算方法
		// =====================================================================

		/// <summary>
		/// 高斯正算核心计算：经纬度 → (东坐标, 北坐标)
		/// <para>J=经度，W=纬度，L0=中央子午线，FE=东加常数</para>
		/// </summary>
		private static (double X, double Y) JW2GK(
			double J, double W, double L0, double FE, EllipsoidParams p)
		{
			// Latitude and the longitude offset from the central meridian are both converted to
			// radians using the class's PI.
			double Rad = W * PI / 180.0;
			double DR0 = (J - L0) * PI / 180.0;

			double SINB = Math.Sin(Rad);
			double COSB = Math.Cos(Rad);

			// V is the prime-vertical radius of curvature, N = a / sqrt(1 - e² sin²B).
			double V = p.A / Math.Sqrt(1.0 - p.E * p.E * SINB * SINB);

			double K = p.E1;
			double K2 = K * K;
			// a1 to a4 are coefficients of the meridian-arc series in powers of e'². a1d is a1 - 1
			// and multiplies cosB inside the sine term.
			double a1 = 1.0 - 3.0 * K2 / 4.0 + 45.0 * K2 * K2 / 64.0 - 175.0 * K2 * K2 * K2 / 256.0 + 11025.0 * K2 * K2 * K2 * K2 / 16384.0;
			double a1d = a1 - 1.0;
			double a2 = 0.46875 * K2 * K2 - 0.4557291666666667 * K2 * K2 * K2 + 0.4486083984375 * K2 * K2 * K2 * K2;
			double a3 = -0.3645833333333333 * K2 * K2 * K2 + 0.35888671875 * K2 * K2 * K2 * K2;
			double a4 = 0.3076171875 * K2 * K2 * K2 * K2;

			double COSB3 = COSB * COSB * COSB;
			double COSB5 = COSB3 * COSB * COSB;
			double COSB7 = COSB5 * COSB * COSB;

			// SmA is the meridian arc length from the equator to latitude B, scaled by the polar
			// radius C; at B = 0 it is 0.
			double SmA = p.C * (a1 * Rad + SINB * (a1d * COSB + a2 * COSB3 + a3 * COSB5 + a4 * COSB7));

			double TANB = Math.Tan(Rad);
			// Pn is e' cosB; its square and fourth power feed the higher-order correction terms.
			double Pn = K * COSB;
			double TANB2 = TANB * TANB;
			double Pn2P2 = Pn * Pn;
			double Pn2P4 = Pn2P2 * Pn2P2;

			double DL2 = DR0 * DR0;
			double DL2P2 = DL2 * DL2;
			double DL2P3 = DL2P2 * DL2;

			// X is the northing: the meridian arc plus even powers of the longitude difference up
			// to the sixth. When J equals L0, DR0 is 0, so X reduces to SmA and Y to FE; a point
			// on the central meridian therefore gets easting 500,000.
			double X = SmA + DL2 / 2.0 * V * SINB * COSB
				   + DL2P2 / 24.0 * V * SINB * COSB3 * (5.0 - TANB2 + 9.0 * Pn2P2 + 4.0 * Pn2P4)
				   + DL2P3 / 720.0 * V * SINB * COSB5 * (61.0 - 58.0 * TANB2 + TANB2 * TANB2);

			double Y = DR0 * V * COSB
				   + DL2 * DR0 / 6.0 * V * COSB3 * (1.0 - TANB2 + Pn2P2)
				   + DL2P2 * DR0 / 120.0 * V * COSB5 * (5.0 - 18.0 * TANB2 + TANB2 * TANB2 + 14.0 * Pn2P2 - 58.0 * Pn2P2 * TANB2)
				   + FE;

			// The order is swapped so callers receive the easting first, matching the public (x =
			// east, y = north) convention.
			return (Y, X);  // (东坐标, 北坐标)
		}

		/// <summary>
		/// 高斯反算核心计算：(东坐标 X, 北坐标 Y) → (纬度, 经度)
		/// </summary>
		private static (double W, double J) GK2JW(
			double X, double Y, double L0, double FE, EllipsoidParams p)
		{
			// 初始化
			double B0 = 1.0;
			// Here X is the easting and Y the northing. B0 is a scale factor fixed at 1, and R =
			// (1 - sqrt(1 - e²)) / (1 + sqrt(1 - e²)) drives the footpoint series.
			double FL = p.E;
			double FL1 = p.E1;
			double R = (1.0 - Math.Sqrt(1.0 - FL * FL)) / (1.0 + Math.Sqrt(1.0 - FL * FL));

			// 第一次近似
			double JZ = Y / B0 / (p.A * (1.0 - FL * FL / 4.0 - 3.0 * FL * FL * FL * FL / 64.0 - 5.0 * FL * FL * FL * FL * FL * FL / 256.0));

			// 辅助量
			double R2 = R * R;
			double R3 = R2 * R;
			double R4 = R3 * R;

			// JZ is the northing divided by the arc-length factor. JZ2 corrects it with a sine
			// series in R, giving the footpoint latitude whose meridian arc equals the northing.
			double JZ2 = JZ + (3.0 * R / 2.0 - 27.0 * R3 / 32.0) * Math.Sin(2.0 * JZ)
					   + (21.0 * R2 / 16.0 - 55.0 * R4 / 32.0) * Math.Sin(4.0 * JZ)
					   + 151.0 * R3 / 96.0 * Math.Sin(6.0 * JZ)
					   + 2.142578125 * R4 * Math.Sin(8.0 * JZ);

			double SINB = Math.Sin(JZ2);
			double COSB = Math.Cos(JZ2);

			// V here is the meridian radius of curvature, M = a(1 - e²) / (1 - e² sin²B)^1.5, and
			// N is the prime-vertical radius; both are evaluated at the footpoint.
			double V = p.A * (1.0 - FL * FL) / Math.Pow(1.0 - FL * FL * SINB * SINB, 1.5);
			double N = p.A / Math.Sqrt(1.0 - FL * FL * SINB * SINB);

			double TANB2 = Math.Pow(Math.Tan(JZ2), 2.0);
			// XX is the easting minus the false easting, divided by N. When X equals FE it is 0,
			// so latitude equals the footpoint latitude and longitude equals L0.
			double XX = (X - FE) / (B0 * N);
			double FL1P2 = FL1 * FL1;
			double FL1P2COS = FL1P2 * COSB * COSB;

			// 解析纬度
			double L = JZ2 - N * Math.Tan(JZ2) / V * (
						   XX * XX / 2.0 - (5.0 + 3.0 * TANB2 + 10.0 * FL1P2COS - 9.0 * TANB2 * FL1P2COS - 4.0 * FL1P2COS * FL1P2COS - 9.0 * FL1P2) * XX * XX * XX * XX / 24.0
						   + (61.0 + 90.0 * TANB2 + 45.0 * TANB2 * TANB2 - 256.0 * FL1P2 - 3.0 * FL1P2COS * FL1P2COS) * XX * XX * XX * XX * XX * XX / 720.0);

			// 解析经度
			double l = (L0 * PI / 180.0) + 1.0 / COSB * (
						   XX - (1.0 + 2.0 * TANB2 + FL1P2COS) * XX * XX * XX / 6.0
						   + (5.0 - 2.0 * FL1P2COS + 28.0 * TANB2 - 3.0 * FL1P2COS * FL1P2COS + 8.0 * FL1P2 + 24.0 * TANB2 * TANB2) * XX * XX * XX * XX * XX / 120.0);

			// Radians are converted back to degrees; the tuple holds latitude first, then
			// longitude.
			return (L * 180.0 / PI, l * 180.0 / PI);
		}
	}
}
