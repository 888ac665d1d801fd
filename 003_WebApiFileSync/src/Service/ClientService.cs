/*
 * Keeps the registry of known clients in memory, loaded lazily from clients.json and written back
 * in full after each change. Callers look clients up by id, add unknown ones and issue tokens.
 * Lookups return the list's own instances, so callers change a record in place and then call a
 * method that saves. A separate in-memory dictionary maps ids to registration tokens and is not
 * written to disk.
 */
using Com.Valrara.Common.Entity;

using System;
using System.Collections.Generic;
using System.Linq;

namespace WebApiFileSync.Service
{
	/// <summary>
	/// voe 客户端管理
	/// </summary>
	public class ClientService
	{
		public static string equipsPath = AppContext.BaseDirectory + "/clients.json";

		// 注册列表
		public static Dictionary<string, string> requestTokens = [];

		/// <summary>
		/// 线程锁
		/// </summary>
		private static object _lock = new();

		/// <summary>
		/// Null until the first Clients read; Save writes this field directly.
		/// </summary>
		private static List<ClientWebEntity> clients;

		/// <summary>
		/// 客户端
		/// </summary>
		public static List<ClientWebEntity> Clients
		{
			get
			{
				// The lock is reentrant, so AddClient and Remove can read Clients while already
				// holding it.
				lock (_lock)
				{
					if (clients == null)
					{
						clients = JsonSave.Read<List<ClientWebEntity>>(equipsPath);
					}
					if (clients == null)
					{
						clients = [];
					}
					// Runs on every read, so newly added tasks get their owner's id and a null
					// Tasks is replaced before any caller sees it.
					foreach (var item in clients)
					{
						foreach (var task in item.Tasks ?? new List<SyncTaskEntity>())
						{
							task.ClientId = item.Id;
						}
					}

					foreach (var item in clients)
					{
						if (item.Tasks == null)
						{
							item.Tasks = new List<SyncTaskEntity>();
						}
					}
					return clients;
				}
			}
		}

		/// <summary>
		/// 保存到本地文件
		/// </summary>
		private static void Save()
		{
			lock (_lock)
			{
				JsonSave.WriteArray(equipsPath, clients);
			}
		}

		/// <summary>
		/// 注册
		/// </summary>
		/// <param name="id"></param>
		/// <param name="token"></param>
		public static void Reg(string id, string token)
		{
			lock (_lock)
			{
				if (requestTokens.ContainsKey(id))
				{
					requestTokens[id] = token;
				}
				else
				{
					requestTokens.Add(id, token);
				}
			}
		}

		/// <summary>
		/// 获取一个客户端的token
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static string GetToken(string id)
		{
			lock (_lock)
			{
				// Throws KeyNotFoundException when the id was never passed to Reg.
				return requestTokens[id];
			}
		}

		/// <summary>
		/// 添加未知客户端
		/// </summary>
		public static void AddUnknownClient(string ip, string name, string id)
		{
			var client = new ClientWebEntity();
			client.Ip = ip;
			client.MachineName = name;
			client.Name = name;
			client.Id = id;
			client.Token = "";
			client.ClientGroup = "";
			client.ClientNo = "";
			AddClient(client);
		}

		/// <summary>
		/// 授权该请求的客户端
		/// </summary>
		/// <param name="m"></param>
		public static void Auth(ClientWebEntity m)
		{

			// Example: a 36-character GUID string loses its four hyphens and becomes 32 upper-case
			// hex characters.
			m.Token = System.Guid.NewGuid().ToString().ToUpper().Replace("-", "");
			Save();
		}

		/// <summary>
		/// 添加客户端
		/// </summary>
		/// <param name="client"></param>
		public static void AddClient(ClientWebEntity client)
		{
			lock (_lock)
			{
				if (client.Tasks == null)
				{
					client.Tasks = new List<SyncTaskEntity>();
				}
				Clients.Add(client);
				Save();
			}

		}

		/// <summary>
		/// 更新客户端
		/// </summary>
		/// <param name="client"></param>
		public static void UpdateClient(ClientWebEntity client)
		{
			// The argument goes unused: the instance already sits in the shared list, so saving
			// the whole list stores its changes.
			Save();
		}

		/// <summary>
		/// 移除客户端
		/// </summary>
		/// <param name="c"></param>
		public static void Remove(ClientWebEntity c)
		{
			lock (_lock)
			{
				Clients.RemoveAll(m => m.Id == c.Id);
				Save();
			}
		}

		/// <summary>
		/// 通过客户端编号获得客户端
		/// </summary>
		/// <param name="clientId"></param>
		/// <returns></returns>
		public static ClientWebEntity GetClientById(string clientId, string ip)
		{
			return Clients.Where(m => m.Id == clientId).FirstOrDefault();
		}

		/// <summary>
		/// 校验Token
		/// </summary>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public static ClientWebEntity ValidateToken(string token)
		{

			// Empty stored tokens never match, so a client still waiting for a token cannot be
			// found by an empty one.
			var client = Clients.Where(m => !string.IsNullOrEmpty(m.Token) && m.Token == token).FirstOrDefault();
			if (client == null)
			{
				throw new Exception("token已过期：" + token);
			}
			return client;
		}
	}
}
