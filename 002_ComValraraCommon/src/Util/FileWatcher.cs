/*
 * Collects file change records from a FileSystemWatcher into a static dictionary keyed by watcher
 * id. Every FileWatcher in the process shares that one store, and each reads and clears only its
 * own id's list. WatcherStart configures the watcher and hooks its events, and the handlers feed
 * AddChanges. GetChanges hands out a copy of the list, and ClearChange removes the records passed
 * back to it. Every access to the store locks the dictionary because watcher events arrive on
 * thread-pool threads.
 */
using Com.Valrara.Common.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Com.Valrara.Common.Util
{
   public class FileWatcher
    {
        private string _id;

        FileSystemWatcher _filesystemWatcher = new FileSystemWatcher();

        static Dictionary<string, List<SimpleFileInfo>> _changes = new Dictionary<string, List<SimpleFileInfo>>();
        public FileWatcher(string id)
        {
            _id = id;
        }

        public void ClearChange(List<SimpleFileInfo> files)
        {
            lock (_changes)
            {
                if (_changes.ContainsKey(_id))
                {
                    files = files.ToList();
                    var list = _changes[_id];
                    foreach (var simpleFileInfo in files)
                    {
                        // A record is removed only when both path and LastWriteTime match. If a
                        // file was written again after GetChanges took its copy, the newer record
                        // stays for the next round.
                        list.RemoveAll(m => m.FullName == simpleFileInfo.FullName && m.LastWriteTime == simpleFileInfo.LastWriteTime);
                    }
                }
            }
        }
        public List<SimpleFileInfo> GetChanges()
        {
            lock (_changes)
            {
                if (_changes.ContainsKey(_id))
                {
                    return _changes[_id].ToList();
                }
                else
                {
                    return new List<SimpleFileInfo>();
                }
            }
        }

        public void AddChanges(string path, WatcherChangeTypes type)
        {
            // Deleted events, including the old name of a rename, leave no record; only creations,
            // writes and new names are kept.
            if (type!= WatcherChangeTypes.Deleted)
            {
                var file = new FileInfo(path);
                // Directory events are dropped, so the list holds files only.
                if((file.Attributes & FileAttributes.Directory)!=0)
                {
                        
                    return;
                }

                lock (_changes)
                {

                    if (!_changes.ContainsKey(_id))
                    {
                        _changes.Add(_id, new List<SimpleFileInfo>());
                    }
                    var list = _changes[_id];
                    // Keeps one record per path and change type: a repeated event replaces the
                    // older record with a fresh snapshot of length and write time.
                    list.RemoveAll(m => m.FullName == file.FullName && m.ChangeType == type);

                    var info = FileUtil.FileToSimpleFile(file);
                    info.ChangeType = type;
                    list.Add(info); 
                }
            }
        }
        public string WatcherStart(string id,string StrWatcherPath, string FilterType, bool IsEnableRaising, bool IsInclude)
        {
            try
            {
                // This id replaces the one given to the constructor and decides which list in the
                // shared store receives the events.
                _id = id;
                if (Directory.Exists(StrWatcherPath))
                {

                    // Between BeginInit and EndInit the watcher does not start, so events begin
                    // only after the path, filters and handlers are in place.
                    _filesystemWatcher.BeginInit();

                    //filter
                    _filesystemWatcher.Filter = FilterType;

                    //include subdir
                    _filesystemWatcher.IncludeSubdirectories = IsInclude;

                    //event that will be processed
                    _filesystemWatcher.EnableRaisingEvents = IsEnableRaising;

                    //no filters
                    _filesystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
             
                    //path to watch
                    _filesystemWatcher.Path = StrWatcherPath;
                    _filesystemWatcher.Created += new FileSystemEventHandler(_filesystemWatcher_Created);
                    _filesystemWatcher.Changed += new FileSystemEventHandler(_filesystemWatcher_Changed);
                    _filesystemWatcher.Deleted += new FileSystemEventHandler(_filesystemWatcher_Deleted);
                    _filesystemWatcher.Renamed += new RenamedEventHandler(_filesystemWatcher_Renamed);

                    _filesystemWatcher.EndInit();


                    // Callers get "ok", "not_exists" for a missing directory, or the exception's
                    // message, rather than an exception.
                    return "ok";
                }
                else
                {
                    return "not_exists";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        void _filesystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Creation is recorded as Changed, so a file that is created and then written
            // collapses into a single record.
            AddChanges(e.FullPath, WatcherChangeTypes.Changed);
        }

        void _filesystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            AddChanges(e.FullPath, WatcherChangeTypes.Changed);
        }

        void _filesystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            AddChanges(e.FullPath, e.ChangeType);
        }

        void _filesystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            AddChanges(e.OldFullPath, WatcherChangeTypes.Deleted);
            AddChanges(e.FullPath, WatcherChangeTypes.Changed);
        }
        public void Stop()
        {
            // Only stops events; records already in the store stay until ClearChange removes them.
            _filesystemWatcher.EnableRaisingEvents = false;
        }
    }
}
