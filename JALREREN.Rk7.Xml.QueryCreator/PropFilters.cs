/*
 * Named property filters, each key written as a filter name with its value.
 */
using System.Collections.Generic;

namespace JALREREN.Rk7.Xml.QueryCreator
{
	public class PropFilters : Dictionary<string, string>
	{
	}
}
