/*
 * Reads and writes whole JSON files with Newtonsoft.Json, used here to persist the client list.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;

namespace WebApiFileSync.Service
{
	public class JsonSave
	{
		/// <summary>
		/// 从json文件读取对象
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static TQ Read<TQ>(string filePath)
			where TQ : class
		{
			try
			{
				string content = File.ReadAllText(filePath);
				return JsonConvert.DeserializeObject<TQ>(content);
			}
			catch (Exception) when (!File.Exists(filePath))
			{
				return null;
			}
		}

		/// <summary>
		/// 将列表写入json文件
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static void WriteArray<TQ>(string filePath, List<TQ> newCfg)
			where TQ : class
		{
			var content = JsonConvert.SerializeObject(newCfg);
			// Replaces the file's contents entirely with the serialized list.
			File.WriteAllText(filePath, content);
		}
	}
}
