/*
 * Logger contract exposing only a read-only string LogPrefix.
 */
using System.CodeDom.Compiler;
using UnityEngine;

namespace Rendavio.Online
{
	public interface ILogger
	{
		string LogPrefix { get; }

	}
}
