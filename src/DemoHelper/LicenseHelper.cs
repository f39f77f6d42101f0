using System;
using System.Net.Http;
using System.Security.Cryptography;
using 极速工具箱;

namespace EltaVex
{
    public class LicenseInfo
    {
        public LicenseStatus Status { get; set; }
        public String Message { get; set; } = "";
        public DateTime? ExpireTime { get; set; }
        public long RemainSeconds { get; set; }
        public bool IsTrial { get; set; }

        public String StatusText
        {
            get
            {
                if (Status == LicenseStatus.Activated && IsTrial) return "试用中";
                switch (Status)
                {
                    case LicenseStatus.Activated: return "已激活";
                    case LicenseStatus.Expired: return "已过期";
                    case LicenseStatus.NotActivated: return "未激活";
                    case LicenseStatus.NetworkError: return "网络异常（离线模式）";
                    case LicenseStatus.Banned: return "已被封禁";
                    default: return "未知";
                }
            }
        }

        public String ExpireText =>
            ExpireTime.HasValue
                ? ExpireTime.Value.ToString("yyyy-MM-dd HH:mm:ss")
                : "——";

        public Boolean IsValid => Status == LicenseStatus.Activated;
    }

    public class VersionInfo
    {
        public String Version { get; set; } = "";
        public Int32 VersionCode { get; set; }
        public String Title { get; set; } = "";
        public String Changelog { get; set; } = "";
        public String DownloadUrl { get; set; } = "";
        public String FileSize { get; set; } = "";
        public String FileMd5 { get; set; } = "";
        public Boolean ForceUpdate { get; set; }
        public String MinVersion { get; set; } = "";
    }

    public class AnnouncementInfo
    {
        public Int32 Id { get; set; }
        public String Title { get; set; } = "";
        public String Content { get; set; } = "";
        public String Type { get; set; } = "notice";
        public Boolean IsPopup { get; set; }               // 是否弹窗展示
        public Boolean ShowOnce { get; set; } = true;
    }
}
