/*
 * Reads NtnCurrencyId from LdgSettings on the configured server as a string.
 */
using Optimum.Library;

namespace Optimum.Ldg
{
	static class Module
	{
		public static string GetNtnCurrencyId()
		{
			return Tools.ToStr(Tools.GetDataCell(@"
					select NtnCurrencyId
					from LdgSettings
				", Settings.Server));
		}
	}
}
