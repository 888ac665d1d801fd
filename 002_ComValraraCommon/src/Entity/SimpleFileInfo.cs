/*
 * Plain record of one file-system change: size, last write time, full path and name, the change
 * kind, and a line position, all as public fields.
 */
namespace Com.Valrara.Common.Entity
{
    using System;
    using System.IO;

    public class SimpleFileInfo
    {
        public long Length;
        public DateTime LastWriteTime;
        public string FullName;
        public string Name;
        public WatcherChangeTypes ChangeType;
        /// <summary>
        /// 当 ChangeType 为 Changed 时候只会使用该行记录，其他情况下为0
        /// </summary>
        public int ReadLine;
    }
}
