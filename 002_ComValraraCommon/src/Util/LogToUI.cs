/*
 * Defines a callback signature that receives a log message and its group name.
 */
namespace Com.Valrara.Common.Util
{
    public delegate void Log(string log, string group);
}
