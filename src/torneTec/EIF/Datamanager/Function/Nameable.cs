using System.Collections.Generic;
using System.Linq;
using System.Collections;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.EIF.Datamanager.Base.Entities;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;

namespace torneTec.EIF.Datamanager.Function
{
	/// <summary>
	/// Class for do standard functions for nameable things
	/// </summary>
	public class Nameable
	{
		/// <summary>
		/// Method iterate through list and accumulate only elements with given name
		/// </summary>
		/// <param name="iObjectList">object list</param>
		/// <param name="iDatName">data accessor</param>
		/// <param name="name">name</param>
		/// <returns>Enumerable data</returns>
		public static IEnumerable<IObjectBase> GetObjects(IEnumerable<IObjectBase> iObjectList, IDataAccessor<string> iDatName, string name)
		{
			var retVal = new List<IObjectBase>();
			foreach (var obj in iObjectList)
			{
				// Names are compared with ordinal string equality, so matching is case-sensitive,
				// and a null name matches only objects whose name is null.
				var nam = iDatName.GetValue(obj);
				if (nam == name )
				{
					retVal.Add(obj);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Method iterate through list and accumulate only elements with given name
		/// </summary>
		/// <param name="iObjectList">object list</param>
		/// <param name="iDatName">data accessor</param>
		/// <param name="name">name</param>
		/// <returns>first element out of enumerable list</returns>
		public static IObjectBase GetObject(IEnumerable<IObjectBase> iObjectList, IDataAccessor<string> iDatName, string name)
		{
			// First throws InvalidOperationException when no object has the name, and when several
			// match the earliest in list order is returned.
			return GetObjects(iObjectList, iDatName, name).First();
		}
	}
}
