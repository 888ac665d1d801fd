using System;
using System.Collections.Generic;

namespace Com.Valrara.Common.Entity
{
    public class ClientBaseEntity<T> where T : SyncTaskEntity
    {
        /// <summary>
        /// 客户端名称
        /// </summary>
        private string _name;

        /// <summary>
        /// 客户端名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 终端ip
        /// </summary>
        private string _ip;
        /// <summary>
        /// 终端ip
        /// </summary>
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// 终端id
        /// </summary>
        private string _id;

        /// <summary>
        /// 终端id
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// 加密指令，用以验证客户端并通知客户端需要做什么
        /// </summary>
        private string _token;

        /// <summary>
        /// 加密指令，用以验证客户端并通知客户端需要做什么
        /// </summary>
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }
        /// <summary> 
        /// 注册名
        /// </summary>
        private string _machineName;

        /// <summary> 
        /// 注册名
        /// </summary>
        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; }
        }
        /// <summary>
        /// 客户端版本
        /// </summary>
        private string _clientVersion;

        /// <summary>
        /// 客户端版本
        /// </summary>
        public string ClientVersion
        {
            get { return _clientVersion; }
            set { _clientVersion = value; }
        }
        /// <summary>
        /// 运行路径
        /// </summary>
        private string _clientPath;

        /// <summary>
        /// 运行路径
        /// </summary>
        public string ClientPath
        {
            get { return _clientPath; }
            set { _clientPath = value; }
        }
        /// <summary>
        /// Client所属组
        /// </summary>
        private string _clientGroup;

        /// <summary>
        /// Client所属组
        /// </summary>
        public string ClientGroup
        {
            get { return _clientGroup; }
            set { _clientGroup = value; }
        }
        /// <summary>
        /// 机器编号
        /// </summary>
        private string _clientNo;

        /// <summary>
        /// 机器编号
        /// </summary>
        public string ClientNo
        {
            get { return _clientNo; }
            set { _clientNo = value; }
        }
        /// <summary>
        /// 任务信息
        /// </summary>
        private List<T> _tasks;

        /// <summary>
        /// 任务信息
        /// </summary>
        public List<T> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }
        /// <summary>
        /// 返回的错误讯息
        /// </summary>
        private string _errMessage;

        /// <summary>
        /// 返回的错误讯息
        /// </summary>
        public string ErrMessage
        {
            get { return _errMessage; }
            set { _errMessage = value; }
        }
        /// <summary>
        /// 是否是新任务
        /// </summary>
        public bool IsNewTask;
    }

    public class License
    {
        public string PcInfo;
        //授权时间
        public DateTime DateTo;
        //授权数量
        public int Qty;

        public string Err;
    }
}
