/*
 * Configuration for one sync task: a source location with credentials and filters, a target
 * location with credentials, and flags that control uploading, all as settable properties.
 */
namespace Com.Valrara.Common.Entity
{
    using System;

    public class SyncTaskEntity
    {
        #region Public Properties

        /// <summary>
        /// 用来标识表，key
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Kept as text; this class fixes no unit or format for it.
        /// </summary>
        public string Interval { get; set; }

        // 版本记录
        public string ConfigVersion { get; set; }

        #region 发送目录

        public string From { get; set; }
        public string FromUser { get; set; }
        public string FromPwd { get; set; }
        public string FileFilter { get; set; }
        public string ExcludeChildDirection { get; set; }
        public string ExcludeFileName { get; set; }
        /// <summary>
        /// Null means no minimum file time is set.
        /// </summary>
        public DateTime? MinFileTime { get; set; }

        /// <summary>
        /// 不为空，则表示为读取文件内容方式同步
        /// 只有 From 为 LOG 路径时生效
        /// </summary>
        public string ReadMore { get; set; }

        #endregion 发送目录

        #region 请求目录

        public string CheckChildDirection { get; set; }

        #endregion 请求目录

        #region 发送辅助控制

        /// <summary>
        /// Kept as a string, not a bool; this class puts no limit on its value, and the same holds
        /// for AddTimestamp below.
        /// </summary>
        public string DelAfterUpload { get; set; }

        public string AddTimestamp { get; set; }

        #endregion 发送辅助控制

        #endregion Public Properties

        #region 客户端辅助

        public string ClientId { get; set; }

        #endregion 客户端辅助

        #region 发送目标
        /// <summary>
        /// The target location has its own user and password, separate from FromUser and FromPwd.
        /// </summary>
        public string To { get; set; }
        public string ToUser { get; set; }
        public string ToPwd { get; set; }
        #endregion
    }
}
