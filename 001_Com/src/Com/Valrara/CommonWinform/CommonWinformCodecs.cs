using System.Windows.Forms;
using LibCommon;
using LibCommon.Structs;
using LibCommon.Structs.ControlHeler;
using Newtonsoft.Json;
using Stubs;
using LibCommon.Conf;
using LibCommon.Enums;
using LibCommon.Enums.EventCmdEnums;
using LibCommon.Event;
using LibCommon.Interface.CommonFormControlPool;
using LibCommon.Interface.CommonFormControlPool.Log;
using LibCommon.Interface.Login;

namespace Com.Valrara.CommonWinform
{
    public delegate void OnAddLog();
}
