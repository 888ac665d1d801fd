/*
 * Thin static helpers over System.IO that check whether a target exists before acting. They remove
 * a directory tree if present, create a directory if absent, or do both in turn to leave an empty
 * directory. They also write or append text to a file and delete a file if present. None of them
 * share state, so they can be called in any order.
 */
using System.IO;

namespace Com.Valrara.Common
{
   public class FileUtils
    {
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="path"></param>
        public static void DirExistThenDelete(string path)
        {
            if (Directory.Exists(path))
            {
                // Passing true also removes every file and subdirectory inside; without it, Delete
                // throws on a non-empty directory.
                Directory.Delete(path, true);
            }
        }

        public static void DirDeleteThenCreate(string path)
        {
            DirExistThenDelete(path);
            DirNotExistThenCreate(path);
        }

        public static void DirNotExistThenCreate(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        /// <summary>
        /// 检测文件是否存在，不存在则创建，存在密尔后追加内容
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        public static void FileAppendOrCreate(string fileName, string content)
        {
            if (!File.Exists(fileName))
            {
                File.WriteAllText(fileName, content);
            }
            else
            {
                File.AppendAllText(fileName, content);
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName"></param>
        public static void FileExistThenDelete(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

    }
}
