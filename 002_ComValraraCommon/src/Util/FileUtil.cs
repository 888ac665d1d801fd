/*
 * Matches file names against simple star patterns, decides whether a child directory falls under a
 * '|'-separated exclusion list relative to a root, and collects the files of a directory tree as
 * SimpleFileInfo records. IsExclude splits the list and hands exact paths and star patterns to the
 * first IsExcludeDir. That method tries an exact match and then each pattern through the
 * segment-by-segment IsExcludeDir. GetFileList recurses through subdirectories and converts each
 * file with FileToSimpleFile.
 */
using Com.Valrara.Common.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Com.Valrara.Common.Util
{
    public  class FileUtil
    {
     /// <summary>
     /// 判断文件是否满足指定的规则
     /// </summary>
     /// <param name="filenameFilters"></param>
     /// <param name="fileName"></param>
     /// <returns></returns>
        public static bool IsFitFilter(string[] filenameFilters, string fileName)
        {
            // One matching entry is enough. An empty filter array matches nothing and returns
            // false, while an empty or null entry matches every name.
            foreach (var item in filenameFilters)
            {
                if (string.IsNullOrEmpty(item))
                {
                    return true;
                } 
                if (item.Contains("*"))
                {
                   // The pattern is split at the star into a required prefix and suffix. For
                   // example, "*.log" gives "" and ".log", so "a.log" passes because every name
                   // starts with "" and it ends with ".log".
                   var items= item.Split('*');
                   if (fileName.StartsWith(items[0]) && fileName.EndsWith(items[1]))
                   {
                       return true;
                   }
                }
                else
                {
                    if (item == fileName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

      /// <summary>
      /// 判断目录是否被排除了
      /// </summary>
      /// <param name="ExcludeChildDirection"></param>
      /// <param name="root"></param>
      /// <param name="child"></param>
      /// <returns></returns>
        public static bool IsExclude(string ExcludeChildDirection, string root, string child)
        {
            if (string.IsNullOrEmpty(ExcludeChildDirection))
            {
                return false;
            }
            else
            {
                // Example: the list "obj|bin\*" under root "C:\r" gives the exact path "C:\r\obj"
                // and the pattern "bin\*". "C:\r\obj" is then excluded, but "C:\r\obj\x" is not,
                // because an exact entry covers only that one directory.
                var items = ExcludeChildDirection.Split('|');
                var wildcardPaths = items.Where(m => m.Contains("*")).ToList();
                var fullPaths = items.Where(m => !m.Contains("*")).Select(m => root + Path.DirectorySeparatorChar + m).ToList();
                return IsExcludeDir(child, root, fullPaths, wildcardPaths, true);
            }
        }

        /// <summary>
        /// 获取指定目录中的所有文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<SimpleFileInfo> GetFileList(string root, string path,string user ,string pwd, bool checkChild)
        {
            if (System.IO.Directory.Exists(path))
            {
                System.IO.DirectoryInfo fi = new System.IO.DirectoryInfo(path);
                // Files of this directory come first, then those of each subdirectory in the order
                // GetDirectories returns them. A missing path yields an empty list rather than an
                // exception.
                var files = fi.GetFiles().Select(m =>FileUtil.FileToSimpleFile(m)).ToList();

                if (checkChild)
                {
                    var filePaths = System.IO.Directory.GetDirectories(path);
                    foreach (var item in filePaths)
                    {
                        var fileInfos = FileUtil.GetFileList(root, item, user, pwd, checkChild);
                        files.AddRange(fileInfos);
                    }
                }

                return files;
            }
            else
            {
                return new List<SimpleFileInfo>();
            }
        }

        public static bool IsExcludeDir(string child, string root, List<string> fullPaths, List<string> wildcardPaths, bool subPath)
        {
            // List.Contains compares whole strings, so the child must be spelled exactly as root,
            // separator and entry, with the same case.
            if (fullPaths.Contains(child))
            {
                return true;
            }
            else
            {
                foreach (var item in wildcardPaths)
                {
                    if (IsExcludeDir(item,child, root, subPath))
                    {
                        return true;
                    }
                }
            }
            return false;

        }
       /// <summary>
       /// Strips root from child and compares path segments, where "*" in pattern matches any one
       /// segment, paths cut at the machine's separator. With subPath, child is cut to the pattern's depth, so pattern "bin\*" matches
       /// "C:\r\bin\x\y" under root "C:\r".
       /// </summary>
       public static bool IsExcludeDir(string pattern, string child, string root, bool subPath)
        {
            string[] patternParts = pattern.Split(Path.DirectorySeparatorChar);
            // string.Replace removes every occurrence of root plus separator, which leaves the
            // path relative to root before it is cut into segments.
            string[] childParts = child.Replace(root + Path.DirectorySeparatorChar, "").Split(Path.DirectorySeparatorChar);
            if (subPath && childParts.Length > patternParts.Length)
            {
                List<string> list = new List<string>();
                for (int i = 0; i < patternParts.Length; i++)
                {
                    list.Add(childParts[i]);
                }
                childParts = list.ToArray();
            }
            // When child is shallower than the pattern, the segment counts differ and the match
            // fails. For example, "bin\*" does not match "C:\r\bin" itself, which has only one
            // segment.
            if (patternParts.Length != childParts.Length) return false;
            for (int i = 0; i < patternParts.Length; i++)
            {
                if (patternParts[i] != "*" && patternParts[i] != childParts[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 文件对象转迷你文件对象
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static SimpleFileInfo FileToSimpleFile(FileInfo m)
        {
           // ChangeType starts as Changed; FileWatcher.AddChanges overwrites it with the event's
           // type.
           return new SimpleFileInfo { Length = m.Length, LastWriteTime = m.LastWriteTime, FullName = m.FullName, Name = m.Name, ChangeType = WatcherChangeTypes.Changed };
        }


    }
}
