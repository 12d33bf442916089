using System.Collections.Generic;
using Rendavio.Online;
using SimpleJSON;

namespace WelroLor
{
	/// <summary>
	/// A message of the player's Houston message box (one entry of get_messagebox's array), read
	/// and deleted through the online mobile services' read_message/delete_message by its id.
	/// </summary>
	public sealed class HoustonMessageReader : IMessageReader
	{
		public JSONNode JsonData { get; set; }

		public bool IsAutoRead		{ get { return JsonData["auto_read"].AsBool; } }
		public bool IsContentRead	{ get { return Status == "read"; } }
		public bool IsDeleteOnRead	{ get { return JsonData["delete_on_read"].AsBool; } }
		public string Status		{ get { return JsonData["status"].Value; } }
		public string Message		{ get { return JsonData["message"].Value; } }
		public string Title			{ get { return JsonData["title"].Value; } }
		public string MessageType	{ get { return JsonData["type"].Value; } }
		public string MessageId		{ get { return JsonData["messageid"].Value; } }
		public string Date			{ get { return JsonData["date"].Value; } }

		public AsyncValue<JSONNode> Delete()
		{
			AsyncValue<JSONNode> request = OnlineMainProcess.OnlineMobileServices.DeleteMessage(new Dictionary<string, string> { { "messageid", MessageId } });
			request.Then += OnMessageDeleted;
			return request;
		}

		public void OnMessageDeleted()
		{
			JsonData["status"] = "deleted";
		}

		/// <summary>
		/// Marks the message read on the server; a delete-on-read message is deleted afterwards.
		/// </summary>
		public AsyncValue<JSONNode> Read()
		{
			AsyncValue<JSONNode> request = OnlineMainProcess.OnlineMobileServices.ReadMessage(new Dictionary<string, string> { { "messageid", MessageId } });
			request.Then += () =>
			{
				JsonData["status"] = "read";
				if (IsDeleteOnRead)
					Delete();
			};
			return request;
		}
	}

	/// <summary>
	/// A message of the player's RendezVous mailbox ("native"). The RendezVous client offers no
	/// message read or delete request, so both fail at once and the message stays as it is.
	/// </summary>
	public sealed class RendezVousMessageReader : IMessageReader
	{
		public JSONNode JsonData { get; set; }

		public bool IsAutoRead		{ get { return JsonData["auto_read"].AsBool; } }
		public bool IsContentRead	{ get { return Status == "read"; } }
		public bool IsDeleteOnRead	{ get { return JsonData["delete_on_read"].AsBool; } }
		public string Status		{ get { return JsonData["status"].Value; } }
		public string Message		{ get { return JsonData["content"].Value; } }
		public string Title			{ get { return JsonData["subject"].Value; } }
		public string MessageType	{ get { return JsonData["type"].Value; } }
		public string MessageId		{ get { return JsonData["id"].Value; } }
		public string Date			{ get { return JsonData["created_at"].Value; } }

		public AsyncValue<JSONNode> Delete()
		{
			return Unsupported("RendezVousMessageReader.Delete");
		}

		public void OnMessageDeleted()
		{
			JsonData["status"] = "deleted";
		}

		public AsyncValue<JSONNode> Read()
		{
			return Unsupported("RendezVousMessageReader.Read");
		}

		private static AsyncValue<JSONNode> Unsupported(string name)
		{
			var result = new AsyncValue<JSONNode> { DebugName = name };
			result.EmitExcept();
			return result;
		}
	}
}
