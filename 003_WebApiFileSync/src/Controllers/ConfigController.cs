/*
 * Configuration API for registered clients and their sync tasks, working directly on the shared
 * in-memory ClientService.Clients list. Client edits are written back with JsonSave.WriteArray,
 * and task edits are handed to ClientService.UpdateClient. Tasks live inside their owning client's
 * Tasks list, so every task endpoint first looks up the client by the task's ClientId and fails if
 * it is absent. Errors are raised as plain exceptions, not as status codes.
 */
using Com.Valrara.Common.Entity;
using Microsoft.AspNetCore.Mvc;
using WebApiFileSync.Service;
using System.Net.WebSockets;
using Microsoft.AspNetCore.Http;

namespace WebApiFileSync.Controllers
{
    public class ConfigController : ValraraBaseController
    {
        private readonly ILogger<ConfigController> _logger;
        public ConfigController(ILogger<ConfigController> logger, IHttpContextAccessor accessor)
        {
            _logger = logger;
            // RequestIP in the base controller reads the connection through this accessor, so it
            // must be set here.
            this._accessor = accessor;
        }

        [HttpGet]
        [ActionName("GetClients")]
        public List<ClientWebEntity> GetClients(string group)
        {
            // A null group becomes "", and Contains("") is true for any string, so omitting the
            // group returns every client whose group is non-null.
            if (group == null)
            {
                group = "";
            }


            // This is a substring match, not an equality test: group "A" also matches a client in
            // group "AB".
            var list = ClientService.Clients.Where((m) => m.ClientGroup!=null &&  m.ClientGroup.Contains(group)).ToList();
            return list;
        }
        [HttpGet]
        [ActionName("GetThisClient")]
        public List<ClientWebEntity> GetThisClient()
        {

            var ip = HttpContext.Connection.RemoteIpAddress.MapToIPv4().ToString();
            var list = ClientService.Clients.Where((m) => m.Ip == ip).ToList();
            return list;
        }

        public IActionResult SaveClient([FromBody] ClientWebEntity client)
        {
            // Only existing clients can be saved; a client Id that is not in the list throws
            // instead of being added.
            int index = ClientService.Clients.FindIndex((m) => m.Id == client.Id);
            if (index >= 0)
            {
                // Rejects the save when another client already has the same non-empty group and
                // the same non-empty number. An empty group or number never conflicts.
                var find=ClientService.Clients.Where((m) => m.Id != client.Id && client.ClientGroup != "" && client.ClientGroup==m.ClientGroup && client.ClientNo!="" && client.ClientNo==m.ClientNo).FirstOrDefault();
                if (find != null)
                {
                    throw new Exception("组,编号不能用于佛照顾");
                }

                // Only these four fields are copied from the request, so every other field of the
                // stored client keeps its value.
                ClientService.Clients[index].Name = client.Name;
                ClientService.Clients[index].Token = client.Token;
                ClientService.Clients[index].ClientGroup = client.ClientGroup;
                ClientService.Clients[index].ClientNo = client.ClientNo;
                JsonSave.WriteArray(ClientService.equipsPath, ClientService.Clients);
                return Ok(client);
            }
            else
            {
                throw new Exception("用户已存在");
            }


        }

        public IActionResult DeleteClient([FromBody] ClientWebEntity c)
        {
            ClientService.Remove(c);
            return Ok("ok");

        }

        public IActionResult CopyClient([FromBody] CopyClientEntity c)
        {
            if (c.Id == c.CopyFromId)
            {
                throw new Exception("相同设备不用拷贝");
            }

            var from = ClientService.GetClientById(c.CopyFromId,null);
            if (from == null)
            {

                throw new Exception("源设备未找到");
            }

            var to = ClientService.GetClientById(c.Id, null);
            if (to == null)
            {

                throw new Exception("新设备未找到");
            }


            // The JSON round trip makes a deep copy, so the target gets its own task objects
            // rather than sharing them with the source. Task Ids are kept.
            var str = Newtonsoft.Json.JsonConvert.SerializeObject(from.Tasks);
            to.Tasks = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SyncTaskEntity>>(str);

            // Each copied task is re-pointed at the target client. The target's previous tasks are
            // replaced, not merged.
            foreach (var item in to.Tasks)
            {

                item.ClientId = c.Id;
            }

            ClientService.UpdateClient(to);
            return Ok(to.Tasks);

        }

        [HttpGet]
        [ActionName("GetTasks")]
        public List<SyncTaskEntity> GetTasks(String clientId)
        {

            var c = ClientService.GetClientById(clientId, null);
            if (c == null)
            {
                throw new Exception("未找到客户端");
            }

            // Returns the client's live task list, not a copy.
            return c.Tasks;
        }

        public IActionResult DeleteTask1([FromBody] SyncTaskEntity task)
        {

            var client = ClientService.GetClientById(task.ClientId,null);
            if (client == null)
            {
                throw new Exception("未找到客户端");
            }
            // Removing an Id that is not present changes nothing, but the client is still passed
            // to UpdateClient.
            client.Tasks.RemoveAll((m) => m.Id==task.Id);
            ClientService.UpdateClient(client);
            return Ok(task);
        }
 
        public IActionResult DeleteTask([FromBody] SyncTaskEntity task)
        {

            var client = ClientService.GetClientById(task.ClientId, null);
            if (client == null)
            {
                throw new Exception("未找到客户端");
            }
            client.Tasks.RemoveAll((m) => m.Id == task.Id);
            ClientService.UpdateClient(client);
            return Ok("ok");
        }


        public IActionResult SaveTask([FromBody] SyncTaskEntity task)
        {
            var client = ClientService.GetClientById(task.ClientId, null);
            if (client == null)
            {
                throw new Exception("未找到客户端");
            }
            int interval;
            // Interval arrives as a string and must be a positive integer: "30" passes, while "0",
            // "-5" and "abc" throw.
            if (!int.TryParse(task.Interval, out interval))
            {
                throw new Exception("请输入数字");
            }
            if (interval <= 0)
            {
                throw new Exception("时间必须>0");
            }

            // The C# literal "\\\\" is two backslashes, which marks a network share path; such a
            // path must come with a user name.
            if (task.From.StartsWith("\\\\") && string.IsNullOrEmpty(task.FromUser))
            {
                throw new Exception("源使用共享目录,请输入用户名");
            }
            if (task.To.StartsWith("\\\\") && string.IsNullOrEmpty(task.ToUser))
            {
                throw new Exception("目标使用共享目录,请输入用户名");
            }

            // Id "0" marks a new task. It gets an Id taken from the current tick count and starts
            // at ConfigVersion "0".
            if (task.Id == "0")
            {
                task.Id = DateTime.Now.Ticks.ToString();

                task.ConfigVersion = "0";
                client.Tasks.Add(task);
            }
            else
            {
                int index = client.Tasks.FindIndex((m) => m.Id == task.Id);
                if (index >= 0)
                {

                    // The version is bumped from the value the caller sent, so "3" becomes "4". An
                    // Id that is not found adds nothing, yet the client is still saved and the
                    // task returned.
                    task.ConfigVersion = (Convert.ToInt32(task.ConfigVersion) + 1).ToString();
                    client.Tasks[index] = task;
                }
            }
            ClientService.UpdateClient(client);
            return Ok(task);
        }

    }

    /// <summary>
    /// Request body for CopyClient: Id is the target client and CopyFromId is the client whose
    /// tasks are copied.
    /// </summary>
    public class CopyClientEntity
    {
        public string Id { get; set; }
        public string CopyFromId { get; set; }
    }
}
