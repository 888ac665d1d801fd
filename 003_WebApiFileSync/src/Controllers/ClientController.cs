/*
 * Serves three client-facing actions: a start-up report that registers or authenticates a client
 * by id and token, a rename that stores a display name and sets the client's token to "NULL", and
 * an update check against the file version of WebApiFileSync.dll. Client records are read and
 * written through ClientService, and these actions change the list's own instances in place.
 */
using Com.Valrara.Common.Entity;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using System.IO;
using WebApiFileSync.Service;
namespace WebApiFileSync.Controllers
{

	public class ClientController : ValraraBaseController
	{
		private readonly ILogger<ClientController> _logger;

		public static List<VersionFileInfo> Versions;

		public ClientController(ILogger<ClientController> logger, IHttpContextAccessor accessor)
		{
			_logger = logger;
			_accessor = accessor;
		}

		private static object _objLock = new();

		/// <summary>
		/// Keyed by client id; holds the time of each client's latest validation call, guarded by
		/// _objLock.
		/// </summary>
		private static Dictionary<string, DateTime> RequestTokenLastTimeDict = new();

		/// <summary>
		/// 检查Token是否正确
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="clientVersion"></param>
		/// <param name="clientName"></param>
		/// <returns></returns>
		private ClientWebEntity GetOrValidateClient(string clientId, string clientVersion, string clientName)
		{
			// Checks run in order: an unknown id is added with an empty token and throws; "NULL"
			// or "重试" throws with that token as message; an empty or "Auth" token gets a new token
			// and returns; otherwise the request token must match. Example: a new id's first call
			// throws, its second returns the client with a fresh token.
			if (clientId == null)
			{
				throw new Exception("客户端编号不能为空。");
			}

			lock (_objLock)
			{
				if (!RequestTokenLastTimeDict.ContainsKey(clientId))
				{
					RequestTokenLastTimeDict.Add(clientId, DateTime.Now);
				}
				else
				{
					RequestTokenLastTimeDict[clientId] = DateTime.Now;
				}
			}

			var client = ClientService.GetClientById(clientId, RequestIP);
			if (client == null)
			{
				ClientService.AddUnknownClient(RequestIP, clientName, clientId);
				throw new Exception("重试");
			}
			//没有任何Token
			client.ClientVersion = clientVersion;
			if (client.Token == "NULL" || client.Token == "重试")
			{
				throw new Exception(client.Token);
			}
			if (client.Token == "Auth" || string.IsNullOrEmpty(client.Token))
			{
				ClientService.Auth(client);
				return client;
			}

			if (client.Token == RequestToken && !string.IsNullOrEmpty(RequestToken))
			{
				return client;
			}
			throw new Exception("认证失败，Token不匹配");
		}

		/// <summary>
		/// 客户端启动 ，报备
		/// </summary>
		/// <returns></returns>
		public ClientWebEntity Rpt(ClientWebEntity data)
		{
			var client = GetOrValidateClient(data.Id, data.ClientVersion, data.MachineName);
			return client;
		}

		[HttpGet]
		[ActionName("RegName")]
		public ClientWebEntity RegName(string clientId, string clientName)
		{
			var client = ClientService.GetClientById(clientId, RequestIP);
			if (client != null)
			{
				client.Name = clientName;
				client.ClientVersion = Versions == null ? "1.1.0.0" : Versions.Max(m => m.Version);
				// With "NULL" stored, every later GetOrValidateClient call for this id throws
				// until the token is changed.
				client.Token = "NULL";
				ClientService.UpdateClient(client);
			}
			return client;

		}

		/// <summary>
		/// 获取客户端最大版本号
		/// </summary>
		/// <returns></returns>
		[ActionName("Update")]
		[HttpGet]
		public VersionEntity Update(string clientVersion)
		{
			string dataPath = AppDomain.CurrentDomain.BaseDirectory + @"/Data";

			string webPath = AppDomain.CurrentDomain.BaseDirectory + @"/WebApiFileSync.dll";
			var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(webPath);
			var fileVersion = versionInfo.FileVersion;

			VersionEntity versionEntity = new() { Verison = fileVersion, Files = [] };

			// Any difference, not only an older client, returns the full file list; equal versions
			// return an empty Files list.
			if (clientVersion != fileVersion)
			{
				var files = Directory.GetFiles(dataPath);
				foreach (var item in files)
				{
					// Only top-level files of Data are listed; a file a.zip gives FileName "a.zip"
					// and Url "/Data/a.zip".
					versionEntity.Files.Add(new VersionFileInfo()
					{
						FileName = item.Replace(dataPath + Path.DirectorySeparatorChar, ""),
						Url = "/Data/" + item.Replace(dataPath + Path.DirectorySeparatorChar, ""),
						Dir = ""
					});
				}

			}
			return versionEntity;
		}
	}
}
