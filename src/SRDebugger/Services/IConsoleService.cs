namespace SRDebugger.Services
{
	/// <summary>
	/// Called after console content is updated.
	/// </summary>
	public delegate void ConsoleUpdatedEventHandler(IConsoleService console);
}
