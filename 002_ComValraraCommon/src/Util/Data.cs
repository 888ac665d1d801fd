namespace Com.Valrara.Common.Util
{
    /// <summary>
    /// Names that the server and its clients share.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// 没有目标目录的任务上传到服务器下的该目录
        /// </summary>
        public static string _UploadPath = "Upload/";

        /// <summary>
        /// 请求头：客户端的Token
        /// </summary>
        public static string _HeaderTokenName = "token";

        /// <summary>
        /// 请求头：上传所属的任务编号
        /// </summary>
        public static string _HeaderTaskIdName = "taskId";
    }
}
