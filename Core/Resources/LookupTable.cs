using System;

namespace Core.Resources;

internal static class LookupTable
{
	/// <summary>
	/// Строковые ресурсы по их номеру.
	/// </summary>
	public static string GetString(int id)
	{
		// Only these two ids exist. Any other id throws ArgumentOutOfRangeException.
		switch (id)
		{
		case 11846:
			return "TerminalConfig.xml";
		case 11870:
			return "127.0.0.1";
		default:
			throw new ArgumentOutOfRangeException(nameof(id));
		}
	}
}
