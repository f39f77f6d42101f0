-- EltaVex 本地风机数据库结构（DbHelper.CreateDbIfMissing 在数据库缺失时执行）
-- 删除风机时其空气密度组随之删除，删除空气密度组时其功率/推力曲线随之删除

CREATE TABLE 风机 (
    风机ID   INTEGER PRIMARY KEY,
    风机型号 TEXT NOT NULL,
    额定功率 REAL,      -- MW
    轮毂高度 REAL,      -- m
    叶轮直径 REAL,      -- m
    切入风速 REAL,      -- m/s
    切出风速 REAL       -- m/s
);

CREATE TABLE 空气密度 (
    空气密度ID INTEGER PRIMARY KEY,
    风机ID     INTEGER NOT NULL REFERENCES 风机(风机ID) ON DELETE CASCADE,
    空气密度   REAL     -- kg/m³
);

CREATE TABLE 功率曲线 (
    空气密度ID INTEGER NOT NULL REFERENCES 空气密度(空气密度ID) ON DELETE CASCADE,
    风速       REAL,    -- m/s
    功率       REAL     -- kW
);

CREATE TABLE 推力曲线 (
    空气密度ID INTEGER NOT NULL REFERENCES 空气密度(空气密度ID) ON DELETE CASCADE,
    风速       REAL,    -- m/s
    推力       REAL     -- 推力系数
);
