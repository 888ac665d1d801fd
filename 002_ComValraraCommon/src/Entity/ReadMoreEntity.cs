/*
 * Holds one chunk of lines read from a file: a start and end line, the lines themselves, and the
 * file name.
 */
namespace Com.Valrara.Common.Entity
{
    using System.Collections.Generic;

    public class ReadMoreEntity
    {
        /// <summary>
        /// 文件行即
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// 文件行末
        /// </summary>
        public int End { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public List<string> Content { get; set; }

        public string FileName { get; set; }
    }
}
