/*
 * Reads and writes a SQLite turbine library made of four linked tables: turbines, air-density
 * groups for each turbine, and power and thrust curves for each density group, keyed by group ID.
 * Each public method opens its own connection from DbHelper. The private readers take the caller's
 * connection, so one open connection serves a turbine, its groups and their curves. Curve saves
 * replace a group's points inside one transaction. Import from a .wtg file pulls values out with
 * regular expressions, adds a new turbine, fills its groups and curves in one transaction, and
 * only then removes an older turbine with the same model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EltaVex
{
    /// <summary>
    /// 风机库（WTG.wtgdb）数据库操作服务
    /// </summary>
    public static class WtgDbService
    {
        #region 数据读取

        /// <summary>
        /// 获取所有风机
        /// </summary>
        public static List<WtgInfo> GetAllTurbines()
        {
            var list = new List<WtgInfo>();
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                // Rows come back sorted by 风机ID. Only the turbine columns are read here; density
                // groups are not loaded.
                cmd.CommandText = "SELECT 风机ID, 风机型号, 额定功率, 轮毂高度, 叶轮直径, 切入风速, 切出风速 FROM 风机 ORDER BY 风机ID";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new WtgInfo
                        {
                            Id = Convert.ToInt32(reader["风机ID"]),
                            Model = reader["风机型号"]?.ToString() ?? "",
                            RatedPower = ToDouble(reader["额定功率"]),
                            HubHeight = ToDouble(reader["轮毂高度"]),
                            RotorDiameter = ToDouble(reader["叶轮直径"]),
                            CutInSpeed = ToDouble(reader["切入风速"]),
                            CutOutSpeed = ToDouble(reader["切出风速"]),
                            DensityGroups = new List<DensityGroup>()
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取单个风机及其所有空气密度组（不含曲线数据）
        /// </summary>
        public static WtgInfo GetTurbine(int id)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT 风机ID, 风机型号, 额定功率, 轮毂高度, 叶轮直径, 切入风速, 切出风速 FROM 风机 WHERE 风机ID=@id";
                cmd.Parameters.AddWithValue("@id", id);
                using (var reader = cmd.ExecuteReader())
                {
                    // An unknown ID returns null before any density group query runs.
                    if (!reader.Read()) return null;
                    var wt = new WtgInfo
                    {
                        Id = Convert.ToInt32(reader["风机ID"]),
                        Model = reader["风机型号"]?.ToString() ?? "",
                        RatedPower = ToDouble(reader["额定功率"]),
                        HubHeight = ToDouble(reader["轮毂高度"]),
                        RotorDiameter = ToDouble(reader["叶轮直径"]),
                        CutInSpeed = ToDouble(reader["切入风速"]),
                        CutOutSpeed = ToDouble(reader["切出风速"])
                    };
                    // The groups are read on this same connection while the reader is still open.
                    // They carry only ID, turbine ID and density; their curve lists are not filled
                    // here, and GetDensityGroupsWithCurves loads them.
                    wt.DensityGroups = GetDensityGroups(conn, id);
                    return wt;
                }
            }
        }

        /// <summary>
        /// 新增风机，返回风机ID
        /// </summary>
        public static int AddTurbine(string model, double ratedPower, double hubHeight,
            double rotorDiameter, double cutIn, double cutOut)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                // No ID is supplied, so the database assigns 风机ID. A null model is stored as an
                // empty string.
                cmd.CommandText = @"INSERT INTO 风机(风机型号, 额定功率, 轮毂高度, 叶轮直径, 切入风速, 切出风速)
                                     VALUES(@model, @ratedPower, @hubHeight, @rotorDiameter, @cutIn, @cutOut)";
                cmd.Parameters.AddWithValue("@model", model ?? "");
                cmd.Parameters.AddWithValue("@ratedPower", ratedPower);
                cmd.Parameters.AddWithValue("@hubHeight", hubHeight);
                cmd.Parameters.AddWithValue("@rotorDiameter", rotorDiameter);
                cmd.Parameters.AddWithValue("@cutIn", cutIn);
                cmd.Parameters.AddWithValue("@cutOut", cutOut);
                cmd.ExecuteNonQuery();
                // last_insert_rowid is tracked per connection, so it must run on this same
                // connection right after the insert to return the new turbine's ID. Reusing cmd
                // leaves the bound parameters in place, and this query ignores them.
                cmd.CommandText = "SELECT last_insert_rowid()";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// 更新风机
        /// </summary>
        public static bool UpdateTurbine(int id, string model, double ratedPower, double hubHeight,
            double rotorDiameter, double cutIn, double cutOut)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE 风机 SET 风机型号=@model, 额定功率=@ratedPower, 轮毂高度=@hubHeight,
                                   叶轮直径=@rotorDiameter, 切入风速=@cutIn, 切出风速=@cutOut WHERE 风机ID=@id";
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@model", model ?? "");
                cmd.Parameters.AddWithValue("@ratedPower", ratedPower);
                cmd.Parameters.AddWithValue("@hubHeight", hubHeight);
                cmd.Parameters.AddWithValue("@rotorDiameter", rotorDiameter);
                cmd.Parameters.AddWithValue("@cutIn", cutIn);
                cmd.Parameters.AddWithValue("@cutOut", cutOut);
                // Returns true when at least one row matched the ID. An unknown ID changes nothing
                // and gives false without an exception.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// 根据型号查询风机ID（不存在返回null）
        /// </summary>
        public static int? GetTurbineIdByModel(string model)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT 风机ID FROM 风机 WHERE 风机型号=@model";
                cmd.Parameters.AddWithValue("@model", model);
                var result = cmd.ExecuteScalar();
                // ExecuteScalar yields null when no row has this model, which becomes a null int?.
                // If several rows share the model, the first row's ID is returned.
                return result == null ? (int?)null : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// 删除风机
        /// </summary>
        public static bool DeleteTurbine(int id)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM 风机 WHERE 风机ID=@id";
                cmd.Parameters.AddWithValue("@id", id);
                // Returns true only when a row with this ID existed and was removed.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region 空气密度组操作

        /// <summary>
        /// 获取风机的所有空气密度组
        /// </summary>
        private static List<DensityGroup> GetDensityGroups(SQLiteConnection conn, int turbineId)
        {
            var list = new List<DensityGroup>();
            using (var cmd = conn.CreateCommand())
            {
                // Groups come back ordered by their ID. The caller owns the connection and must
                // keep it open until this returns.
                cmd.CommandText = "SELECT 空气密度ID, 风机ID, 空气密度 FROM 空气密度 WHERE 风机ID=@tid ORDER BY 空气密度ID";
                cmd.Parameters.AddWithValue("@tid", turbineId);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new DensityGroup
                        {
                            Id = Convert.ToInt32(reader["空气密度ID"]),
                            TurbineId = Convert.ToInt32(reader["风机ID"]),
                            Density = ToDouble(reader["空气密度"])
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取空气密度组及其关联的功率/推力曲线数据
        /// </summary>
        public static List<DensityGroup> GetDensityGroupsWithCurves(int turbineId)
        {
            var result = new List<DensityGroup>();
            using (var conn = DbHelper.CreateConnection())
            {
                // Loads the groups first, then fills each group's power and thrust curves on the
                // same connection. For example, a turbine with three groups costs one group query
                // plus six curve queries.
                var groups = GetDensityGroups(conn, turbineId);
                foreach (var g in groups)
                {
                    g.PowerCurve = GetPowerCurve(conn, g.Id);
                    g.ThrustCurve = GetThrustCurve(conn, g.Id);
                    result.Add(g);
                }
            }
            return result;
        }

        /// <summary>
        /// 新增空气密度组
        /// </summary>
        public static int AddDensityGroup(int turbineId, double density)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                // The turbine ID is not checked here. The new group's ID comes from
                // last_insert_rowid on the same connection, as in AddTurbine.
                cmd.CommandText = "INSERT INTO 空气密度(风机ID, 空气密度) VALUES(@tid, @density)";
                cmd.Parameters.AddWithValue("@tid", turbineId);
                cmd.Parameters.AddWithValue("@density", density);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT last_insert_rowid()";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
        /// <summary>
        /// 删除空气密度组（级联删除其下的曲线）
        /// </summary>
        public static bool DeleteDensityGroup(int id)
        {
            using (var conn = DbHelper.CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM 空气密度 WHERE 空气密度ID=@id";
                cmd.Parameters.AddWithValue("@id", id);
                // Returns true when a density row with this ID existed and was deleted.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region 功率/推力曲线操作

        /// <summary>
        /// Reads one group's power curve in ascending wind-speed order, with power stored in
        /// CurvePoint.Value. It runs on the caller's connection.
        /// </summary>
        private static List<CurvePoint> GetPowerCurve(SQLiteConnection conn, int densityGroupId)
        {
            var list = new List<CurvePoint>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT 风速, 功率 FROM 功率曲线 WHERE 空气密度ID=@did ORDER BY 风速";
                cmd.Parameters.AddWithValue("@did", densityGroupId);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new CurvePoint
                        {
                            WindSpeed = ToDouble(reader["风速"]),
                            Value = ToDouble(reader["功率"])
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Has the same shape as GetPowerCurve, but CurvePoint.Value holds the 推力 column from the
        /// thrust table.
        /// </summary>
        private static List<CurvePoint> GetThrustCurve(SQLiteConnection conn, int densityGroupId)
        {
            var list = new List<CurvePoint>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT 风速, 推力 FROM 推力曲线 WHERE 空气密度ID=@did ORDER BY 风速";
                cmd.Parameters.AddWithValue("@did", densityGroupId);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new CurvePoint
                        {
                            WindSpeed = ToDouble(reader["风速"]),
                            Value = ToDouble(reader["推力"])
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 先删除该密度组下所有旧点，再批量写入新点
        /// </summary>
        public static void SavePowerCurve(int densityGroupId, List<CurvePoint> points)
        {
            using (var conn = DbHelper.CreateConnection())
            {
                var transaction = conn.BeginTransaction();   // 删除旧点与写入新点同一事务：写入失败时回滚保留旧点
                using (var cmdDel = conn.CreateCommand())
                {
                    cmdDel.CommandText = "DELETE FROM 功率曲线 WHERE 空气密度ID=@did";
                    cmdDel.Parameters.AddWithValue("@did", densityGroupId);
                    cmdDel.Transaction = transaction;
                    cmdDel.ExecuteNonQuery();
                }
                // A null or empty list commits the delete alone, which leaves the group with no
                // power points.
                if (points == null || points.Count == 0) { transaction.Commit(); return; }
                using (transaction)
                {
                    try
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO 功率曲线(空气密度ID, 风速, 功率) VALUES(@did, @ws, @pwr)";
                            // The group ID is bound once. The two DbType.Double parameters start
                            // empty and are refilled for each point, so one command serves the
                            // whole list.
                            cmd.Parameters.AddWithValue("@did", densityGroupId);
                            cmd.Parameters.Add("@ws", System.Data.DbType.Double);
                            cmd.Parameters.Add("@pwr", System.Data.DbType.Double);
                            cmd.Transaction = transaction;
                            // Points are written in list order. The reader sorts by wind speed, so
                            // the stored order does not affect what GetPowerCurve returns.
                            foreach (var p in points)
                            {
                                cmd.Parameters["@ws"].Value = p.WindSpeed;
                                cmd.Parameters["@pwr"].Value = p.Value;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                    catch
                    {
                        // The rollback undoes the inserts and the earlier delete together. The
                        // exception is then rethrown, so the caller sees the failure.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SavePowerCurve for the thrust table. It deletes the group's old points and
        /// inserts the new ones in one transaction. A null or empty list leaves the group without
        /// thrust points.
        /// </summary>
        public static void SaveThrustCurve(int densityGroupId, List<CurvePoint> points)
        {
            using (var conn = DbHelper.CreateConnection())
            {
                var transaction = conn.BeginTransaction();   // 删除旧点与写入新点同一事务：写入失败时回滚保留旧点
                using (var cmdDel = conn.CreateCommand())
                {
                    cmdDel.CommandText = "DELETE FROM 推力曲线 WHERE 空气密度ID=@did";
                    cmdDel.Parameters.AddWithValue("@did", densityGroupId);
                    cmdDel.Transaction = transaction;
                    cmdDel.ExecuteNonQuery();
                }
                if (points == null || points.Count == 0) { transaction.Commit(); return; }
                using (transaction)
                {
                    try
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            // Each point's Value goes into the 推力 column.
                            cmd.CommandText = "INSERT INTO 推力曲线(空气密度ID, 风速, 推力) VALUES(@did, @ws, @thr)";
                            cmd.Parameters.AddWithValue("@did", densityGroupId);
                            cmd.Parameters.Add("@ws", System.Data.DbType.Double);
                            cmd.Parameters.Add("@thr", System.Data.DbType.Double);
                            cmd.Transaction = transaction;
                            foreach (var p in points)
                            {
                                cmd.Parameters["@ws"].Value = p.WindSpeed;
                                cmd.Parameters["@thr"].Value = p.Value;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        #endregion

        #region WTG 文件导入

        /// <summary>
        /// 从 .wtg XML 文件导入风机数据到数据库
        /// </summary>
        /// <param name="filePath">wtg 文件路径</param>
        /// <param name="overwrite">如果型号已存在是否覆盖</param>
        /// <returns>返回新建风机的ID</returns>
        public static int ImportFromWtgFile(string filePath, bool overwrite = false)
        {
            // The whole file is read into one string and searched with regular expressions rather
            // than parsed as XML. The attribute order and spacing in the patterns below therefore
            // decide what is found.
            string xml = System.IO.File.ReadAllText(filePath);

            // 提取风机型号 (Description)
            var descMatch = Regex.Match(xml, @"Description=""([^""]+)""");
            // When Description is absent, the failed match gives an empty group value and the
            // exception below is thrown. The model is the only field whose absence stops the
            // import.
            string model = descMatch.Groups[1].Value;
            if (string.IsNullOrWhiteSpace(model))
                throw new Exception("WTG 文件中未找到风机型号 (Description)");

            // 提取叶轮直径
            var rotorMatch = Regex.Match(xml, @"RotorDiameter=""([0-9.]+)""");
            // A missing RotorDiameter gives an empty string, which ParseDouble turns into 0.
            double rotorDiameter = ParseDouble(rotorMatch.Groups[1].Value);

            // 提取额定功率 (W) → 转为 MW
            var ratedMatch = Regex.Match(xml, @"RatedPower=""([0-9.E+]+)""");
            // The file gives watts. For example, RatedPower="2.5E+06" parses to 2500000 and
            // divides to 2.5. The pattern allows digits, dots, E and plus, so exponent forms are
            // accepted.
            double ratedPower = ParseDouble(ratedMatch.Groups[1].Value) / 1000000.0;

            // 提取轮毂高度
            var heightMatch = Regex.Match(xml, @"<Height>([0-9.]+)</Height>");
            // Takes the first Height element in the file; if there is none, the height is 0.
            double hubHeight = ParseDouble(heightMatch.Groups[1].Value);

            // 提取性能表 (PerformanceTable)
            var perfMatches = Regex.Matches(xml,
                @"<PerformanceTable AirDensity=""([0-9.]+)""[\s\S]+?</PerformanceTable>",
                RegexOptions.IgnoreCase);

            // 提取切入/切出风速（取第一个空气密度组的值）
            double cutIn = 0, cutOut = 0;
            // Each PerformanceTable match is lazy and ends at the nearest closing tag, so every
            // table is its own match. Cut-in and cut-out come from the first table only. With no
            // tables, both stay 0 and the turbine is added without groups.
            if (perfMatches.Count > 0)
            {
                var pm = perfMatches[0].Value;
                cutIn = ParseDouble(Regex.Match(pm, @"LowSpeedCutIn=""([0-9.]+)""").Groups[1].Value);
                cutOut = ParseDouble(Regex.Match(pm, @"HighSpeedCutOut=""([0-9.]+)""").Groups[1].Value);
            }

            // 检查型号是否已存在
            int? existingId = GetTurbineIdByModel(model);
            // The existing ID is kept so the old turbine can be removed after the new one imports.
            // Without overwrite, the import stops here before anything is written.
            if (existingId.HasValue)
            {
                if (!overwrite)
                    throw new Exception($"风机型号「{model}」已存在，是否覆盖？");
            }

            // The turbine row is written on its own connection before the group transaction
            // begins. A later failure therefore needs the explicit DeleteTurbine in the catch
            // block, because the rollback cannot undo this row.
            int turbineId = AddTurbine(model, ratedPower, hubHeight, rotorDiameter, cutIn, cutOut);

            // 导入每个空气密度组
            using (var conn = DbHelper.CreateConnection())
            {
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (Match perfMatch in perfMatches)
                        {
                            string pm = perfMatch.Value;
                            // Density is read again from the table's own opening tag. Each table
                            // becomes one new density group.
                            double density = ParseDouble(Regex.Match(pm, @"AirDensity=""([0-9.]+)""").Groups[1].Value);

                            int groupId;
                            using (var cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = "INSERT INTO 空气密度(风机ID, 空气密度) VALUES(@tid, @density)";
                                cmd.Parameters.AddWithValue("@tid", turbineId);
                                cmd.Parameters.AddWithValue("@density", density);
                                cmd.Transaction = transaction;
                                cmd.ExecuteNonQuery();
                            }
                            using (var cmd = conn.CreateCommand())
                            {
                                // A separate command on the same connection and transaction reads
                                // the rowid of the group just inserted. That ID becomes the parent
                                // ID for the group's curve points.
                                cmd.CommandText = "SELECT last_insert_rowid()";
                                cmd.Transaction = transaction;
                                groupId = Convert.ToInt32(cmd.ExecuteScalar());
                            }

                            // 功率曲线: DataPoint WindSpeed="x" PowerOutput="y"
                            var powerMatches = Regex.Matches(pm,
                                @"DataPoint WindSpeed=""([0-9.]+)"" PowerOutput=""([0-9.]+)""");
                            // The power pattern needs WindSpeed followed by exactly one space and
                            // then PowerOutput, with digits and dots only. A point written in
                            // another layout is not matched and is skipped.
                            if (powerMatches.Count > 0)
                            {
                                using (var cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = "INSERT INTO 功率曲线(空气密度ID, 风速, 功率) VALUES(@did, @ws, @pwr)";
                                    cmd.Parameters.AddWithValue("@did", groupId);
                                    cmd.Parameters.Add("@ws", System.Data.DbType.Double);
                                    cmd.Parameters.Add("@pwr", System.Data.DbType.Double);
                                    cmd.Transaction = transaction;
                                    foreach (Match powerPoint in powerMatches)
                                    {
                                        cmd.Parameters["@ws"].Value = ParseDouble(powerPoint.Groups[1].Value);
                                        cmd.Parameters["@pwr"].Value = ParseDouble(powerPoint.Groups[2].Value);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }

                            // 推力曲线: DataPoint WindSpeed="x" ThrustCoEfficient="y"
                            var thrustMatches = Regex.Matches(pm,
                                @"DataPoint WindSpeed=""([0-9.]+)""[^>]*ThrustCoEfficient=""([0-9.]+)""");
                            // The thrust pattern allows other attributes between WindSpeed and
                            // ThrustCoEfficient within the same tag. A DataPoint that carries both
                            // power and thrust therefore feeds both curves. A table with no
                            // matches inserts no thrust rows.
                            if (thrustMatches.Count > 0)
                            {
                                using (var cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = "INSERT INTO 推力曲线(空气密度ID, 风速, 推力) VALUES(@did, @ws, @thr)";
                                    cmd.Parameters.AddWithValue("@did", groupId);
                                    cmd.Parameters.Add("@ws", System.Data.DbType.Double);
                                    cmd.Parameters.Add("@thr", System.Data.DbType.Double);
                                    cmd.Transaction = transaction;
                                    foreach (Match thrustPoint in thrustMatches)
                                    {
                                        cmd.Parameters["@ws"].Value = ParseDouble(thrustPoint.Groups[1].Value);
                                        cmd.Parameters["@thr"].Value = ParseDouble(thrustPoint.Groups[2].Value);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        // One commit covers every group and curve point of this import.
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        DeleteTurbine(turbineId);   // 导入失败：去掉无曲线的新风机，旧风机保留
                        throw;
                    }
                }
            }

            // 新风机导入成功后再删除被覆盖的旧风机
            if (existingId.HasValue) DeleteTurbine(existingId.Value);
            // The old turbine is deleted only after the commit, so a failed import keeps it. Until
            // that delete runs, two rows share the model. The returned ID is the new turbine's,
            // never the replaced one's.
            return turbineId;
        }

        #endregion

        #region 工具方法

        /// <summary>安全地将数据库值转为 double</summary>
        private static double ToDouble(object value)
        {
            // Null or DBNull gives 0. So does any value whose text does not parse as a number in
            // the current culture.
            if (value == null || value == DBNull.Value) return 0;
            return double.TryParse(value.ToString(), out double d) ? d : 0;
        }

        private static double ParseDouble(string s)
        {
            // Float style accepts exponents, so "1.2E+03" parses to 1200. The empty string left by
            // a failed regex match returns 0 instead of throwing.
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;   // wtg 文件用点号作小数点
        }

        #endregion
    }
}
