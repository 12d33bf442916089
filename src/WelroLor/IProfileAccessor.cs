/*
 * Reads and writes profile properties by name as untyped objects, with type lookup, a list of
 * editable names, default-value checks, and Commit and Revert calls.
 */
using System.Collections.Generic;

namespace WelroLor
{
	public interface IProfileAccessor
	{
		object this[string propertyName] { get; set; }

		PropertyInfo GetPropertyType(string propertyName);

		List<string> GetEditablePropertyNames();

		bool ContainsKey(string propertyName);

		bool HasDefaultValue(string propertyName);

		void Commit();

		void Revert();
	}
}
