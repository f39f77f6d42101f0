// 高斯坐标转大地坐标
using System;

public static class CGCS2000_GaussConverter
{
    /// <summary>
    /// Pi as a literal, used for every degree-radian conversion in this class.
    /// </summary>
    public const double PI = 3.141592653589793;

    /// <summary>
    /// 经纬度 → 高斯坐标（自动按3°带）
    /// </summary>
    public static (double GaussX, double GaussY, int Band, double Lon0) ConvertAuto(double lat, double lon)
    {
        // The band is longitude divided by 3 and rounded, and the central meridian is band × 3;
        // for example, 120.5 → 40.17 → band 40 at 120°. Math.Round uses banker's rounding, so an
        // exact edge such as 121.5 (giving 40.5) goes to band 40.
        int band = (int)Math.Round(lon / 3.0);
        double lon0 = band * 3.0;
        var gk = JW2GK(lon, lat, lon0);
        // The band is prefixed to the easting: band 40 with easting 538,000 gives 40,538,000.
        // ConvertReverse depends on this layout.
        double gaussXWithBand = band * 1_000_000.0 + gk.X;
        return (gaussXWithBand, gk.Y, band, lon0);
    }

    /// <summary>
    /// 高斯坐标 → 经纬度（自动按3°带）
    /// </summary>
    public static (double Lat, double Lon, int Band, double Lon0) ConvertReverse(double XwithBand, double Y)
    {
        // Truncating the millions recovers the band; for example, 40,538,000 → band 40, easting
        // 538,000, central meridian 120°.
        int band = (int)Math.Truncate(XwithBand / 1_000_000.0);
        double lon0 = band * 3.0;
        double XReal = XwithBand - band * 1_000_000.0;
        var jw = GK2JW(XReal, Y, lon0);
        double lat = jw.W;
        double lon = jw.J;
        return (lat, lon, band, lon0);
    }

    /// <summary>
    /// 经纬度（度） → 高斯值
    /// </summary>
    public static (double X, double Y) JW2GK(double J, double W, double CentralMeridian)
    {
        // a and b are the ellipsoid semi-axes. f is the flattening, ee is the first eccentricity
        // and ePrime is the second eccentricity.
        double a = 6378137.0;
        double b = 6356752.31414;
        double f = (a - b) / a;
        double ee = Math.Sqrt(2 * f - Math.Pow(f, 2));
        double ePrime = ee / Math.Sqrt(1 - Math.Pow(ee, 2));
        // 500 km false easting; rd is a latitude offset of zero.
        double xc = 500000;
        int rd = 0;

        double jd0 = (W - rd) * PI / 180.0;
        double jd = (J - CentralMeridian) * PI / 180.0;
        double sinB = Math.Sin(jd0);
        double cosB = Math.Cos(jd0);
        // N0 is the prime-vertical radius at this latitude. V = a²/b is the polar radius of
        // curvature that scales the meridian-arc series.
        double N0 = a / Math.Sqrt(1 - Math.Pow(ee * sinB, 2));
        double V = Math.Pow(a, 2) / b;
        double t2 = Math.Pow(ePrime, 2);
        double l = Math.Pow(ePrime, 4);
        double l1 = Math.Pow(ePrime, 6);
        double l2 = Math.Pow(ePrime, 8);
        // C1–C5 are the meridian-arc series coefficients, in even powers of ePrime.
        double C1 = 1 - 3 * t2 / 4 + 45 * l / 64 - 175 * l1 / 256 + 11025 * l2 / 16384;
        double C2 = C1 - 1;
        double C3 = 0.46875 * l - 0.4557291666666667 * l1 + 0.448608398437500 * l2;
        double C4 = -0.3645833333333333 * l1 + 0.358886718750000 * l2;
        double C5 = 0.307617187500000 * l2;
        double r = Math.Pow(cosB, 3);
        double r1 = Math.Pow(cosB, 5);
        double r2 = Math.Pow(cosB, 7);

        // X is the meridian arc length from the equator, which forms the base of the northing.
        double X = V * (C1 * jd0 + sinB * (C2 * cosB + C3 * r + C4 * r1 + C5 * r2));
        double tanB = Math.Tan(jd0);
        double eta = ePrime * cosB;
        double l3 = tanB * tanB;
        double l4 = eta * eta;
        double l5 = l4 * l4;
        double l6 = jd * jd;
        double l7 = l6 * l6;
        double l8 = l7 * l6;
        // The northing is the arc length plus the even-power terms in the longitude difference. No
        // scale factor is applied.
        double Yb = X + l6 / 2 * N0 * sinB * cosB +
                    l7 / 24 * N0 * sinB * r * (5 - l3 + 9 * l4 + 4 * l5) +
                    l8 / 720 * N0 * sinB * r1 * (61 - 58 * l3 + l3 * l3);

        // The easting uses odd-power terms plus the false easting, so a point on the central
        // meridian gets 500,000.
        double Xb = jd * N0 * cosB + l6 * jd / 6 * N0 * r * (1 - l3 + l4) +
                    l7 * jd / 120 * N0 * r1 * (5 - 18 * l3 + l3 * l3 + 14 * l4 - 58 * l4 * l3) + xc;

        double Yb1 = Yb + rd;
        // The tuple's X is the easting and its Y is the northing.
        return (Xb, Yb1);
    }

    /// <summary>
    /// 高斯值 → 经纬度
    /// </summary>
    public static (double W, double J) GK2JW(double X, double Y, double CentralMeridian)
    {
        double a = 6378137.0;
        double b = 6356752.31414;
        double f = (a - b) / a;
        double ee = Math.Sqrt(2 * f - Math.Pow(f, 2));
        double ePrime = ee / Math.Sqrt(1 - Math.Pow(ee, 2));
        double e1 = ee;
        // Xe is the false easting removed before the series, k0 is a scale factor of 1, and Yb is
        // a false northing of 0.
        double Xe = 500000;
        int k0 = 1;
        int Yb = 0;
        double nr = (1 - Math.Sqrt(1 - Math.Pow(e1, 2))) / (1 + Math.Sqrt(1 - Math.Pow(e1, 2)));
        // Bf is the rectifying latitude: the northing divided by the meridian arc length per
        // radian.
        double Bf = (Y - Yb) / k0 / (a * (1 - Math.Pow(e1, 2) / 4 - 3 * Math.Pow(e1, 4) / 64 - 5 * Math.Pow(e1, 6) / 256));
        // Bfj is the footpoint latitude, whose meridian arc equals the northing, computed from a
        // sine series in Bf.
        double Bfj = Bf + (3 * nr / 2 - 27 * Math.Pow(nr, 3) / 32) * Math.Sin(2 * Bf) +
                     (21 * Math.Pow(nr, 2) / 16 - 55 * Math.Pow(nr, 4) / 32) * Math.Sin(4 * Bf) +
                     151 * Math.Pow(nr, 3) / 96 * Math.Sin(6 * Bf) +
                     2.142578125 * Math.Pow(nr, 4) * Math.Sin(8 * Bf);
        double Mf = a * (1 - Math.Pow(e1, 2)) / Math.Sqrt(Math.Pow(1 - Math.Pow(e1 * Math.Sin(Bfj), 2), 3));
        double Nf = a / Math.Sqrt(1 - Math.Pow(e1 * Math.Sin(Bfj), 2));
        double tantf = Math.Pow(Math.Tan(Bfj), 2);
        // n is the easting without its 500 km, expressed in units of Nf.
        double n = (X - Xe) / (k0 * Nf);
        double neta = Math.Pow(ePrime, 2) * Math.Pow(Math.Cos(Bfj), 2);

        // The latitude is the footpoint latitude minus an even-power series in n.
        double Bb = Bfj - Nf * Math.Tan(Bfj) / Mf *
                    (Math.Pow(n, 2) / 2 - (5 + 3 * tantf + 10 * neta - 9 * tantf * neta - 4 * Math.Pow(neta, 2) - 9 * Math.Pow(ePrime, 2)) * Math.Pow(n, 4) / 24 +
                     (61 + 90 * tantf + 45 * Math.Pow(tantf, 2) - 256 * Math.Pow(ePrime, 2) - 3 * Math.Pow(neta, 2)) * Math.Pow(n, 6) / 720);

        // The longitude is the central meridian plus an odd-power series in n, divided by cos of
        // the footpoint latitude.
        double Lb = CentralMeridian * PI / 180 + (1 / Math.Cos(Bfj)) *
                    (n - (1 + 2 * tantf + neta) * Math.Pow(n, 3) / 6 +
                     (5 - 2 * neta + 28 * tantf - 3 * Math.Pow(neta, 2) + 8 * Math.Pow(ePrime, 2) + 24 * Math.Pow(tantf, 2)) * Math.Pow(n, 5) / 120);

        double BB = Bb * 180 / PI;
        double LB = Lb * 180 / PI;
        return (BB, LB);
    }

    /// <summary>
    /// These checks allow a 1e-6 degree tolerance. IsPlaneCoordinate treats any magnitude above 180
    /// as a projected value.
    /// </summary>
    public static bool IsLatitude(double v)  => v >= -90.000001  && v <= 90.000001;
    public static bool IsLongitude(double v) => v >= -180.000001 && v <= 180.000001;
    public static bool IsPlaneCoordinate(double v) => Math.Abs(v) > 180;
}
