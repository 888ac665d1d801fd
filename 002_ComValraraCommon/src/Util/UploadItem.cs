/*
 * Defines a string-returning callback that takes a SimpleFileInfo, a SyncFileTask and a
 * ReadMoreEntity.
 */
using Com.Valrara.Common.Entity;

namespace Com.Valrara.Common.Util
{
    public delegate string UploadItem(SimpleFileInfo item, SyncFileTask task,ReadMoreEntity more);
}
