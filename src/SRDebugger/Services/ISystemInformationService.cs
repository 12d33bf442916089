/*
 * Lists categories and their info entries, adds entries under "Default" unless a category is
 * given, and builds a two-level string-keyed report with includePrivate false by default.
 */
using System.Collections.Generic;

namespace SRDebugger.Services
{
	public interface ISystemInformationService
	{
		IEnumerable<string> GetCategories();

		IList<InfoEntry> GetInfo(string category);

		void Add(InfoEntry info, string category = "Default");

		Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);
	}
}
