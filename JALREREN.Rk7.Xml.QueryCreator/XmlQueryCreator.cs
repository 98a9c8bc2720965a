/*
 * Builds XML request documents and returns them unsent. Each public builder calls CreateHeader,
 * which creates the declaration, an RK7Query root and a single RK7CMD element under it. The
 * builder then sets the CMD attribute and any options on that RK7CMD element, and some builders
 * also add child elements. Command and reference names come from the RefNames and RkCommands enums
 * through ToString, so the spelling of each enum member is the exact text written into the XML.
 */
using System;
using System.Xml;

namespace JALREREN.Rk7.Xml.QueryCreator
{
	public static class XmlQueryCreator
	{
		const string RootNodeName = "RK7Query";
		const string Rk7CmdNodeName = "RK7CMD";
		/// <summary>
		/// Used as the name of an attribute on RK7CMD, not as an element name.
		/// </summary>
		const string CmdNodeName = "CMD";

		/// <summary>
		/// Both mask methods list the same six properties. This one wraps them in an Items.( )
		/// group, while GetItemRefBaseMask returns the bare list. Either string can be passed as
		/// propMask.
		/// </summary>
		public static string GetItemsRefBaseMask()
		{
			return "Items.(GUIDString, Ident, Code, Name, Status, MainParentIdent)";
		}

		public static string GetItemRefBaseMask()
		{
			return "GUIDString, Ident, Code, Name, Status, MainParentIdent";
		}

		/// <summary>
		/// Sets only the CMD attribute, so the command text is written exactly as given and no
		/// other options are added.
		/// </summary>
		public static XmlDocument AnyCmd(string cmd)
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, cmd);
			return rk7QueryDocument;
		}

		/// <summary>
		/// The RK7CMD element comes back through the out parameter so callers can add attributes
		/// and children to it. Nodes must be created by this same XmlDocument, because AppendChild
		/// rejects nodes created by another document. Passing null as standalone leaves that
		/// attribute out of the declaration.
		/// </summary>
		public static XmlDocument CreateHeader(out XmlElement rk7CmdElement)
		{
			XmlDocument rk7QueryDocument = new XmlDocument();
			rk7QueryDocument.AppendChild(rk7QueryDocument.CreateXmlDeclaration("1.0", "UTF-8", null));
			XmlElement rk7QueryElement = rk7QueryDocument.CreateElement(RootNodeName);
			rk7QueryDocument.AppendChild(rk7QueryElement);

			rk7CmdElement = rk7QueryDocument.CreateElement(Rk7CmdNodeName);
			rk7QueryElement.AppendChild(rk7CmdElement);

			return rk7QueryDocument;
		}

		/// <summary>
		/// Requests one reference item by its GUID. A null or empty propMask adds no PropMask
		/// attribute. WithChildItems is written only when it differs from 1, so 0 gives
		/// WithChildItems="0" and 1 gives no attribute. When onlyActive is false, OnlyActive is
		/// left out rather than written as "0".
		/// </summary>
		public static XmlDocument GetRefDataByGuid(Guid guid, RefNames refName, string propMask = null,
			int withChildItems = 1, bool onlyActive = true)
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, "GetRefData");
			rk7CmdElement.SetAttribute("RefName", refName.ToString());
			rk7CmdElement.SetAttribute("WithMacroProp", "1");
			rk7CmdElement.SetAttribute("IgnoreEnums", "1");
			// Guid.ToString() gives the hyphenated 32-digit form.
			rk7CmdElement.SetAttribute("RefItemGUID", guid.ToString());

			if (!string.IsNullOrEmpty(propMask))
			{
				rk7CmdElement.SetAttribute("PropMask", propMask);
			}

			if (withChildItems != 1)
			{
				rk7CmdElement.SetAttribute("WithChildItems", withChildItems.ToString());
			}

			if (onlyActive)
			{
				rk7CmdElement.SetAttribute("OnlyActive", "1");
			}

			return rk7QueryDocument;
		}

		/// <summary>
		/// Same request as GetRefDataByGuid, except the item is chosen through RefItemIdent and its
		/// integer identifier.
		/// </summary>
		public static XmlDocument GetRefDataByIdent(int ident, RefNames refName, string propMask = null,
			int withChildItems = 1, bool onlyActive = true)
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, "GetRefData");
			rk7CmdElement.SetAttribute("RefName", refName.ToString());
			rk7CmdElement.SetAttribute("WithMacroProp", "1");
			rk7CmdElement.SetAttribute("IgnoreEnums", "1");
			rk7CmdElement.SetAttribute("RefItemIdent", ident.ToString());

			if (!string.IsNullOrEmpty(propMask))
			{
				rk7CmdElement.SetAttribute("PropMask", propMask);
			}

			if (withChildItems != 1)
			{
				rk7CmdElement.SetAttribute("WithChildItems", withChildItems.ToString());
			}

			if (onlyActive)
			{
				rk7CmdElement.SetAttribute("OnlyActive", "1");
			}

			return rk7QueryDocument;
		}

		/// <summary>
		/// Has no item selector, so it asks for the whole reference. WithBlobsData is written as
		/// "1" only when requested and is otherwise left out.
		/// </summary>
		public static XmlDocument GetRefData(RefNames refName, bool onlyActive, string propMask = null, bool withBlobsData = false)
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, "GetRefData");
			rk7CmdElement.SetAttribute("RefName", refName.ToString());
			rk7CmdElement.SetAttribute("WithMacroProp", "1");
			rk7CmdElement.SetAttribute("IgnoreEnums", "1");
			if (!string.IsNullOrEmpty(propMask))
			{
				rk7CmdElement.SetAttribute("PropMask", propMask);
			}
			if (withBlobsData)
			{
				rk7CmdElement.SetAttribute("WithBlobsData", "1");
			}
			if (onlyActive)
			{
				rk7CmdElement.SetAttribute("OnlyActive", "1");
			}

			return rk7QueryDocument;
		}

		/// <summary>
		/// propMask has no default here. A three-argument call such as GetRefData(r, true, null)
		/// therefore binds to the other overload, where null is taken as propMask.
		/// </summary>
		public static XmlDocument GetRefData(RefNames refName, bool onlyActive, PropFilters filters, string propMask, int withChildItems = 1)
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, "GetRefData");
			rk7CmdElement.SetAttribute("RefName", refName.ToString());
			rk7CmdElement.SetAttribute("WithMacroProp", "1");
			rk7CmdElement.SetAttribute("IgnoreEnums", "1");

			if (!string.IsNullOrEmpty(propMask))
			{
				rk7CmdElement.SetAttribute("PropMask", propMask);
			}

			if (withChildItems != 1)
			{
				rk7CmdElement.SetAttribute("WithChildItems", withChildItems.ToString());
			}

			// A null filters value adds no PROPFILTERS element. An empty PropFilters adds an empty
			// PROPFILTERS element. Because the keys come from a dictionary, each name appears in
			// at most one PROPFILTER.
			if (filters != null)
			{
				XmlNode propFiltersNode =
					rk7CmdElement.AppendChild(rk7QueryDocument.CreateElement("PROPFILTERS"));
				foreach (var filter in filters)
				{
					XmlElement propFilterElement = rk7QueryDocument.CreateElement("PROPFILTER");
					propFiltersNode.AppendChild(propFilterElement);
					propFilterElement.SetAttribute("Name", filter.Key);
					propFilterElement.SetAttribute("Value", filter.Value);
				}
			}

			// This attribute goes on RK7CMD itself, so setting it after the child elements does
			// not change where PROPFILTERS is placed.
			if (onlyActive)
			{
				rk7CmdElement.SetAttribute("OnlyActive", "1");
			}

			return rk7QueryDocument;
		}

		/// <summary>
		/// Sends the GetOrderMenu command with the station number in a Station child element. Its
		/// Id is the integer as text; for example, 5 gives Id="5".
		/// </summary>
		public static XmlDocument GetCashStationMenuItems(int cashStation)
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, RkCommands.GetOrderMenu.ToString());
			rk7CmdElement.SetAttribute("checkrests", "false");
			// Uses the local clock at build time with a 24-hour format, so a document built now
			// and sent later carries the build time.
			rk7CmdElement.SetAttribute("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			XmlElement stationElement = rk7QueryDocument.CreateElement("Station");
			rk7CmdElement.AppendChild(stationElement);
			stationElement.SetAttribute("Id", cashStation.ToString());
			return rk7QueryDocument;
		}

		/// <summary>
		/// Produces the same document as AnyCmd("GetSystemInfo").
		/// </summary>
		public static XmlDocument GetSystemInfo()
		{
			XmlElement rk7CmdElement;
			XmlDocument rk7QueryDocument = CreateHeader(out rk7CmdElement);
			rk7CmdElement.SetAttribute(CmdNodeName, RkCommands.GetSystemInfo.ToString());
			return rk7QueryDocument;
		}
	}

	/// <summary>
	/// Only the member names are used, passed as RefName through ToString, so renaming a member
	/// changes what is requested. The shown code never uses the numeric values.
	/// </summary>
	public enum RefNames
	{
		ALIASES,
		ALIASLANGUAGES,
		AVAILABILITYSCHEDULES,
		AWARDSPENALTIESGROUPS,
		AWARDSPENALTIESTYPES,
		BANDEDPROPSRIGHTS,
		BONUSTYPES,
		BRIGADES,
		BUSINESSPERIODS,
		CASHES,
		CASHGROUPS,
		CASHREPORTDETAILS,
		CATEGLIST,
		CHANGEABLEORDERTYPES,
		CHECKTABLES,
		CLASSIFICATORGROUPS,
		CLASSINFOGROUPS,
		CLASSINFOS,
		COLORMAPPINGS,
		COLORSCHEMES,
		CONSUMATORS,
		CONSUMTYPES,
		CURRENCIES,
		CURRENCYFACEVALUES,
		CURRENCYTYPES,
		DEFAULTERTYPES,
		DELIVERYZONES,
		DEPOSITCOLLECTREASONS,
		DEVICEDATALOOKUPITEMS,
		DEVICES,
		DISCOUNTCOMPOSITIONS,
		DISCOUNTDETAILS,
		DISCOUNTS,
		DISCOUNTTYPES,
		DISPLAYRESOLUTIONS,
		DOCUMENTMAKETSCHEMELINKS,
		DOCUMENTS,
		DOSINGDEVICES,
		EMPLOYEEGROUPDETAILS,
		EMPLOYEEGROUPS,
		EMPLOYEES,
		ENTRANCECARDTYPES,
		ENUMSTYPESDATAS,
		ENUMSTYPESINFOS,
		EXTBASECONFIGS,
		FILTERS,
		FISCDEVZRKEYS,
		FORMDETAILS,
		FORMS,
		FORMSCHEMECHILDS,
		FORMSCHEMES,
		FUNCTIONKEYGROUPS,
		FUNCTIONKEYS,
		FUNDSACCOUNTINGPLACES,
		GENERATEDPROPDATAS,
		GENERATEDPROPGROUPS,
		GENERATEDPROPTYPES,
		GUESTTYPES,
		HALLPLANS,
		IMAGELIST,
		IMAGENODES,
		INPDEVTYPES,
		KBDLAYOUTS,
		KBDTYPES,
		KURSES,
		LINKEDSYSTEMSCONFS,
		LINKEDSYSTEMSTYPES,
		MAKETS,
		MAKETSCHEMEDETAILS,
		MAKETSCHEMES,
		MCRALGORITHMS,
		MENUITEMS,
		MODIFIERS,
		MODIGROUPS,
		MODISCHEMEDETAILS,
		MODISCHEMES,
		OLAPCUBEEXTENDEDFIELDS,
		OLAPCUBEFIELDSDETAILS,
		OLAPCUBES,
		OLAPCUBESCHEMES,
		OLAPREPORTGROUPS,
		OLAPREPORTRIGHTS,
		OLAPREPORTS,
		OPERATIONCLASSES,
		OPERATIONS,
		ORDERVOIDS,
		PARAMETEREXCEPTIONS,
		PARAMETERHIERARHIES,
		PARAMETERS,
		PERIODDETAILS,
		PERIODGROUPS,
		PERIODS,
		PRICECONSTANTS,
		PRICECONSTANTTYPES,
		PRICEFORMULAS,
		PRICES,
		PRICETYPES,
		PRINTERPURPOSES,
		PRIVILEGEGROUPS,
		PRIVILEGES,
		RATECLASSES,
		REFLINKS,
		REPORTINGSERVERS,
		REPORTSERVERGROUPS,
		REPORTSERVERSYNCITEMS,
		RESTAURANTCONCEPTS,
		RESTAURANTFRANCHISES,
		RESTAURANTREGIONS,
		RESTAURANTS,
		RIGHTGROUPS,
		RIGHTS,
		ROLES,
		SCHEDULEDREPORTS,
		SCRIPTS,
		SCRIPTTYPES,
		SELECTORDETAILS,
		SELECTORGROUPS,
		SELECTORHIERARHIES,
		SELECTORS,
		SELECTORTYPES,
		SELECTORTYPEVSTRADEOBJ,
		SERVICECHECKS,
		SERVICESCHEMES,
		SERVINGPOSITIONS,
		STOREHOUSECONFIGS,
		SYNCDATAS,
		TABLEATTRIBUTES,
		TABLEGROUPS,
		TABLES,
		TARIFFDETAILS,
		TARIFFICATIONTYPES,
		TAXDISHRULES,
		TAXDISHTYPES,
		TAXES,
		TAXPAYRULES,
		TAXPAYTYPES,
		TAXRATES,
		TRADEGROUPDETAILS,
		TRADEGROUPS,
		UNCHANGEABLEORDERTYPES
	}

	/// <summary>
	/// Member names become CMD attribute values, as with RefNames.
	/// </summary>
	public enum RkCommands
	{
		GetOrderMenu,
		GetSystemInfo
	}
}
