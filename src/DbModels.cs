/*
 * Plain data holders for a turbine model, its air-density groups and their power and thrust curve
 * points; nothing here fills the lists, which stay null until set.
 */
using System.Collections.Generic;

namespace EltaVex
{
    /// <summary>风机机型信息</summary>
    public class WtgInfo
    {
        public int Id { get; set; }
        public string Model { get; set; }
        public double RatedPower { get; set; }
        public double HubHeight { get; set; }       // m
        public double RotorDiameter { get; set; }   // m
        public double CutInSpeed { get; set; }      // m/s
        public double CutOutSpeed { get; set; }     // m/s
        public List<DensityGroup> DensityGroups { get; set; }

        public string DisplayName
        {
            get
            {
                // A power of 0 or less is left out: Model "X" with 2.5 shows "X (2.5MW)", and with
                // 0 just "X".
                string power = RatedPower > 0 ? $"{RatedPower:F1}MW" : "";
                if (!string.IsNullOrEmpty(power))
                    return $"{Model} ({power})";
                return Model;
            }
        }
    }

    /// <summary>空气密度分组</summary>
    public class DensityGroup
    {
        public int Id { get; set; }
        public int TurbineId { get; set; }
        public double Density { get; set; }         // kg/m³
        public List<CurvePoint> PowerCurve { get; set; }
        public List<CurvePoint> ThrustCurve { get; set; }

        /// <summary>
        /// Density is shown with three decimals, so 1.2 appears as 1.200.
        /// </summary>
        public string DisplayName => $"空气密度 {Density:F3} kg/m³";
    }

    /// <summary>功率/推力曲线点</summary>
    public class CurvePoint
    {
        public double WindSpeed { get; set; }       // m/s
        public double Value { get; set; }           // W 或 推力系数
    }
}
