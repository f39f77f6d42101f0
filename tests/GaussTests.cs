/*
 * Checks plane conversions on three ellipsoids against fixed expected coordinates. ForwardPlain
 * and ReversePlain work without a zone number, while Forward and Reverse add it to the easting and
 * read it back. Degree-minute-second parsing and CGCS2000_GaussConverter's automatic 3-degree zone
 * are checked too.
 */
using System;
using Xunit;

namespace EltaVex.Tests
{
    /// <summary>经纬度↔平面：GaussConverter（GaussConverterWindow 调用）与 CGCS2000_GaussConverter。
    /// 期望值由独立的 Krüger 级数横轴墨卡托公式（k0=1，东加常数 500000）算出</summary>
    public class GaussTests
    {
        [Theory]
        [InlineData(GaussConverter.Ellipsoid.CGCS2000, 644737.749, 3321060.841)]
        [InlineData(GaussConverter.Ellipsoid.Beijing54, 644740.183, 3321119.866)]
        [InlineData(GaussConverter.Ellipsoid.Xian80, 644737.817, 3321062.389)]
        public void 正算已知点_反算回原经纬度(GaussConverter.Ellipsoid ellipsoid, double east, double north)
        {
            // Latitude 30 and longitude 121.5 on central meridian 120, compared to 2 decimals.
            var (x, y) = GaussConverter.ForwardPlain(30, 121.5, ellipsoid, 120);
            Assert.Equal(east, x, 2);
            Assert.Equal(north, y, 2);

            var (lat, lon) = GaussConverter.ReversePlain(east, north, ellipsoid, 120);
            Assert.Equal(30, lat, 7);
            Assert.Equal(121.5, lon, 7);

            // 带号加在东坐标前：正算结果交给反算，回到原带号与经纬度
            var (bx, by, zone, _) = GaussConverter.Forward(30, 121.5, ellipsoid, 120);
            // Central meridian 120 gives zone 40 here, so the easting becomes 40 000 000 + east.
            Assert.Equal(40e6 + east, bx, 2);
            Assert.Equal(north, by, 2);
            // Reverse takes no central meridian; it gets the zone from the leading digits of the
            // easting.
            var (rlat, rlon, rzone, _) = GaussConverter.Reverse(bx, by, ellipsoid);
            Assert.Equal((40, 30.0, 121.5), (rzone, Math.Round(rlat, 7), Math.Round(rlon, 7)));
        }

        [Theory]
        [InlineData("116°24′36″", 116.41)]
        [InlineData("40°0'0\"", 40)]
        [InlineData("-33°30′00″", -33.5)]
        [InlineData("-0°30′0″", -0.5)]
        public void 度分秒_负度数的符号作用于整个值(string dms, double expected)
        {
            // For example 116°24′36″ = 116 + 24/60 + 36/3600 = 116.41. "-0°30′0″" shows the sign
            // must come from the text, since a degree value of −0 carries none.
            Assert.Equal(expected, GaussConverter.FromDms(dms), 9);
        }

        [Fact]
        public void CGCS2000_自动3度带_带号在东坐标前_反算回原经纬度()
        {
            // 116.4 falls in the 3-degree zone around 117, and 117 / 3 gives band 39.
            var (gx, gy, band, lon0) = CGCS2000_GaussConverter.ConvertAuto(40, 116.4);
            Assert.Equal(39, band);
            Assert.Equal(117, lon0);
            Assert.Equal(39448763.521, gx, 2);
            Assert.Equal(4429701.477, gy, 2);

            var (lat, lon, rband, rlon0) = CGCS2000_GaussConverter.ConvertReverse(39448763.521, 4429701.477);
            Assert.Equal(40, lat, 7);
            Assert.Equal(116.4, lon, 7);
            Assert.Equal((39, 117.0), (rband, rlon0));
        }
    }
}
