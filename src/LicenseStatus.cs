/*
 * Lists the possible license states as fixed integer codes.
 */
namespace EltaVex
{
    /// <summary>
    /// 许可证状态枚举
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// Zero is the C# default, so an unset LicenseStatus reads as Unknown.
        /// </summary>
        Unknown = 0,
        Activated = 1,
        Expired = 2,
        NotActivated = 3,
        NetworkError = 4,
        Banned = 5
    }
}
