/*
 * Keeps a directory in step with a remote target by handing new or changed files to the static
 * HowUploadItem callback. Start connects to the share, loads the JSON record of files already
 * uploaded, queues every file whose path is missing from that record or whose LastWriteTime or
 * Length differ, then starts a FileWatcher and an EasyTimer that calls Runner every Interval. Each
 * Runner pass filters the watcher's pending changes, uploads each file through UploadItem and
 * clears only the successful ones, so failures stay pending for the next tick. UploadItem updates
 * the in-memory record and rewrites the JSON file after each success. HowUploadItem, OnLog and
 * TaskRecordPath are static, so every task instance shares them.
 */
using System;
using System.Linq;
using System.Security;
using System.Collections.Generic;
using Com.Valrara.Common.Entity;
using Com.Valrara.Common.Util;
using Newtonsoft.Json;
using System.IO;

namespace Com.Valrara.Common.Util
{
    /// <summary>
    /// 上传文件用
    /// </summary>
    public class SyncFileTask : SyncTaskEntity
    {
        /// <summary>
        /// 上传处理能够：参数1：item;返回当前itemid
        /// </summary>
        public static UploadItem HowUploadItem;
        /// <summary>
        /// Receives a message plus the task Id; Log checks it for null, but several catch blocks
        /// call it directly.
        /// </summary>
        public static Log OnLog;
        FileWatcher fileWatcher;
        SharedDirTool tool;
        EasyTimer Tasker;
        /// <summary>
        /// Folder holding one record file per task; GetPath joins it with "&lt;id&gt;.json".
        /// </summary>
        public static string TaskRecordPath = "";
        /// <summary>
        /// Must run before Runner or Stop, because it creates fileWatcher and Tasker and loads
        /// taskRecord.
        /// </summary>
        public void Start()
        {
            try
            {
                // A failed connection is only logged; Runner tries again while tool is still null.
                tool = new SharedDirTool(this.FromUser, this.FromPwd, this.From, false);
            }
            catch (Exception ex)
            {
                OnLog(("Start:Runner connect share dir db failed |" + ex.Message ?? "?") + "", this.Id);
            }

            //获取已经上传了的
            taskRecord = this.GetTaskRecord(this.Id);

            //计算出所有的子目录
            //计算出所有目录下所有文件
            //第一次启动时变化的文件就按时间作为临界点

            List<SimpleFileInfo> filesAll = FileUtil.GetFileList(this.From, this.From, FromUser, FromPwd, this.CheckChildDirection == "是");


            // Filtering the initial scan first means excluded, unmatched or vanished files are
            // never queued.
            filesAll = FilterFiles(filesAll);

            fileWatcher = new FileWatcher(this.Id);


            foreach (SimpleFileInfo item in filesAll)
            {
                // Matching is by FullName; e.g. a record entry for a file with Length 100 against
                // a scanned Length 120 queues it as Changed.
                var findInTaskRecord = taskRecord.Where(m => m.FullName == item.FullName).FirstOrDefault();

                if (findInTaskRecord == null || findInTaskRecord.LastWriteTime != item.LastWriteTime || findInTaskRecord.Length != item.Length)
                {
                    fileWatcher.AddChanges(item.FullName, WatcherChangeTypes.Changed);
                }
            }

            // The watcher starts only after the backlog from the scan has been queued.
            var msg = fileWatcher.WatcherStart(this.Id ?? "", this.From, "", true, this.CheckChildDirection == "是");

            this.Log("开流完成:" + this.From + ":" + msg);


            this.Tasker = new EasyTimer();
            this.Tasker.Start(this.Runner, Convert.ToInt32(this.Interval));

        }

        /// <summary>
        /// Filled in Start, then updated by UploadItem after each success and written out by
        /// SaveTaskRecord.
        /// </summary>
        List<SimpleFileInfo> taskRecord = new List<SimpleFileInfo>();

        /// <summary>
        /// 从数据获取上次最后一次运行的数据
        /// </summary>
        public List<SimpleFileInfo> GetTaskRecord(string id)
        {
            try
            {
                // A missing record file or JSON that fails to convert both yield an empty list, so
                // every file passing the filters counts as new and is uploaded again.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SimpleFileInfo>>(System.IO.File.ReadAllText(this.GetPath(id)));
            }
            catch (Exception e)
            {

                if (e.GetType() == typeof(FileNotFoundException))
                {
                    this.Log("记录文件未找到，建立空记录");
                }
                else
                {
                    this.Log("上次的记录转换对象失败:" + e.Message);
                }
                return new List<SimpleFileInfo>();
            }
        }
        /// <summary>
        /// Assumes Start has already run, since fileWatcher and Tasker are created there.
        /// </summary>
        public void Stop()
        {
            if (tool != null)
            {
                tool.Close();
            }

            fileWatcher.Stop();

            this.Tasker.Stop();
        }
        /// <param name="files">为空时就从file中获取</param>
        private List<SimpleFileInfo> FilterFiles(List<SimpleFileInfo> files = null)
        {
            // Runner passes nothing and so works on the watcher's pending changes; Start passes
            // its full directory scan instead.
            if (files == null)
            {
                files = fileWatcher.GetChanges();
            }
            
            List<SimpleFileInfo> defFiles = new List<SimpleFileInfo>();

            // Stages run in order, each only when its setting is non-empty: excluded
            // subdirectories, included name patterns, excluded name patterns, then existence on
            // disk.
            if (!string.IsNullOrEmpty(this.ExcludeChildDirection))
            {
                foreach (var item in files)
                {
                    // Strips the separator and file name to get the containing folder, e.g.
                    // "D:\s\sub\a.txt" with Name "a.txt" gives "D:\s\sub".
                    string rela = item.FullName.Replace(Path.DirectorySeparatorChar + item.Name, "");
                    if (!FileUtil.IsExclude(this.ExcludeChildDirection, this.From, rela))
                    {
                        defFiles.Add(item);
                    }
                }
                files = defFiles;
            }


            if (!string.IsNullOrEmpty(this.FileFilter))
            {
                defFiles = new List<SimpleFileInfo>();
                // Several patterns can be given in one setting, separated by '|'.
                string[] filters = FileFilter.Split(new char[] { '|' });
                foreach (var item in files)
                {
                    if (FileUtil.IsFitFilter(filters, item.Name))
                    {
                        defFiles.Add(item);
                    }

                }
                files = defFiles;
            }

            if (!string.IsNullOrEmpty(this.ExcludeFileName))
            {
                defFiles = new List<SimpleFileInfo>();
                string[] filters = ExcludeFileName.Split(new char[] { '|' });
                foreach (var item in files)
                {
                    // Here the name is taken as the last path segment of FullName rather than
                    // item.Name.
                    string fileName = item.FullName.Split(new char[] { Path.DirectorySeparatorChar }).Last();
                    if (!FileUtil.IsFitFilter(filters, fileName))
                    {
                        defFiles.Add(item);
                    }
                }
                files = defFiles;
            }

            //过滤掉不存在的文件
            defFiles = new List<SimpleFileInfo>();
            // Drops entries whose file is no longer there, e.g. deleted after the change was
            // queued.
            foreach (var item in files)
            {
                if (System.IO.File.Exists(item.FullName))
                {
                    defFiles.Add(item);
                }
            }

            files = defFiles;
            return files;
        }

        /// <summary>
        /// Recreates tool if Start or an earlier tick failed to connect, then opens a separate
        /// connection for this pass that the using block disposes.
        /// </summary>
        public void Runner()
        {
            try
            {
                if (tool == null)
                {
                    tool = new SharedDirTool(this.FromUser, this.FromPwd, this.From, false);
                }
            }
            catch (Exception ex)
            {
                OnLog("Reconnect Share Failed:" + ex.Message ?? "?", this.Id);
            }


            try
            {
                using (var shareDir = new SharedDirTool(this.FromUser, this.FromPwd, this.From, true))
                {


                    //读取文件变更记录
                    var files = FilterFiles();
                    // With nothing pending the pass ends here, and the using block still closes
                    // the connection.
                    if (files.Count == 0)
                    {
                        return;
                    }

                    // Maps each file to UploadItem's result, "sucess" or "other".
                    Dictionary<SimpleFileInfo, string> itemIds = new Dictionary<SimpleFileInfo, string>();
                    foreach (var item in files)
                    {
                        //上传文件,
                        //并获取上传的结果
                        string itemId = this.UploadItem(item);
                        //收集所有的结果到字典
                        itemIds.Add(item, itemId);
                    }

                    //提交更新
                    //文件变更历史中去除item

                    //sucess，上传成功的文件
                    var succeeded = itemIds.Where(m => m.Value == "sucess").Select(m => m.Key).ToList();
                    //other 失败的文件
                    var failed = itemIds.Where(m => m.Value != "sucess").Select(m => m.Key).ToList();
                    // Only successful files leave the pending changes; failed ones are retried on
                    // a later tick.
                    fileWatcher.ClearChange(succeeded);

                    if (itemIds.Count > 0)
                    {
                        this.Log(string.Format("检测到【{0}】文件上传成功，【{1}】个失败。", succeeded.Count, failed.Count));
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions from the pass are logged and not rethrown.
                OnLog("Runner failed:" + ex.Message ?? "?", this.Id);
            }



        }


        /// <returns>sucess|other</returns>
        public string UploadItem(SimpleFileInfo item)
        {
            // Returns "sucess" or "other"; every exception, including a callback result starting
            // with "error:", becomes "other".
            try
            {
                //其实已经存在了
                var find = taskRecord.Where(m => m.FullName == item.FullName).FirstOrDefault();

                // Stays -1 when ReadMore is off, and readMore stays null.
                int lastend = -1;
                ReadMoreEntity readMore = null;
                // With ReadMore on, only the lines added since the last successful upload of this
                // file are packaged for the callback.
                if (ReadMore == "是")
                {
                    //有以前的记录用以前的记录作为起始
                    //没有以前的记录
                    var arr = System.IO.File.ReadAllText(item.FullName).Replace("\r\n", "\n").Split(new char[] { '\n' });
                    // a file that ends with a line break leaves an empty piece after it: not a line
                    lastend = arr.Last() == "" ? arr.Length - 2 : arr.Length - 1;

                    int laststart = find?.ReadLine ?? -1;
                    if (laststart > lastend)//如果小于以前的记录。就从0开始
                    {
                        laststart = -1;
                    }

                    // Written to item now, but it reaches the record only if the upload succeeds.
                    item.ReadLine = lastend;
                    var newLines = arr.Where((m, n) => n > laststart && n <= lastend).ToList();
                    // Name pattern is timestamp_(start,end)_name.txt, e.g. "..._(4,9)_a.txt" for
                    // the case above.
                    string fileName = string.Format("{0}_({1},{2})_{3}.txt", DateTime.Now.ToString("yyyyMMdd-HHmmss"), laststart, lastend, item.Name);
                    readMore = new ReadMoreEntity() { Start = laststart, End = lastend, Content = newLines, FileName = fileName };

                }

                // Receives the file, this task and readMore; any result not starting with "error:"
                // counts as success.
                var uploadItemId = HowUploadItem(item, this, readMore);

                if (uploadItemId.StartsWith("error:"))
                {
                    throw new Exception(uploadItemId);
                }

                // Replacing the old entry keeps one record per FullName.
                if (find != null)
                {
                    this.taskRecord.Remove(find);
                }

                this.taskRecord.Add(item);

                //每上传成功一次存一次纪录
                SaveTaskRecord(this.Id, this.taskRecord);

                // The source file is deleted only after the record has been saved.
                if (DelAfterUpload == "是")
                {
                    this.Log("[上传后删除]删除文件：" + item.FullName);
                    File.Delete(item.FullName);
                }
                // Logs the path relative to From.
                this.Log("上传成功:" + item.FullName.Replace(From, ""));
                return "sucess";
            }
            catch (Exception ex)
            {
                this.Log("上传失败:" + item.FullName.Replace(From, "") + ":" + ex.Message ?? "?");
                return "other";
            }
        }

        /// <summary>
        /// E.g. TaskRecordPath "C:\rec" and id "t1" give "C:\rec\t1.json".
        /// </summary>
        public string GetPath(string id)
        {
            return SyncFileTask.TaskRecordPath + "\\" + id + ".json";
        }
        /// <summary>
        /// Rewrites the whole file each time; a write failure is only logged, leaving the in-memory
        /// record ahead of disk.
        /// </summary>
        public void SaveTaskRecord(string id, List<SimpleFileInfo> records)
        {

            try
            {
                var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(records);
                File.WriteAllText(this.GetPath(id), jsonData);
            }
            catch (Exception e)
            {
                this.Log("记录进度失败" + e.Message);
            }
        }
        public void Log(string log)
        {
            // Does nothing when no handler is set; messages carry this task's Id.
            if (OnLog != null)
            {
                OnLog(log, this.Id);
            }
        }
    }
}
