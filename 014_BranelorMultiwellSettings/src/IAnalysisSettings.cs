/*
 * Settings for one analysis, with an ID and a tick, read and changed by field name.
 */
using System.Collections.Generic;

namespace Branelor.Multiwell.Settings
{
	public interface IAnalysisSettings
	{
		int ID { get; }

		long Tick { get; }

		IEnumerable<string> GetParameterNames();

		object GetSetting(string fieldName);

		void ModifySetting<T>(string fieldName, T value);
	}
}
