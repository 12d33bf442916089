/*
 * Wraps a JSON message that exposes flags, text fields and ids. Read and Delete return
 * asynchronous JSON results, and OnMessageDeleted is a deletion notification hook.
 */
using SimpleJSON;
using Rendavio.Online;

namespace WelroLor
{
	public interface IMessageReader 
	{
		JSONNode JsonData { get; set; }

		bool IsAutoRead { get; }

		bool IsContentRead { get; }

		bool IsDeleteOnRead { get; }

		string Status { get; }

		string Message { get; }

		string Title { get; }

		string MessageType { get; }

		string MessageId { get; }

		string Date { get; }

		AsyncValue<JSONNode> Delete();

        void OnMessageDeleted();

		AsyncValue<JSONNode> Read();
	}
}
