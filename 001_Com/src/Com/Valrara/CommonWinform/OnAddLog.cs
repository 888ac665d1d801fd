/*
 * Declares OnAddLog, a delegate type with no parameters and no result.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using Stubs;

namespace Com.Valrara.CommonWinform
{
    public delegate void OnAddLog();
}
