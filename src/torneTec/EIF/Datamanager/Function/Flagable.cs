using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using torneTec.EIF.Datamanager.Base.Entities;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;

namespace torneTec.EIF.Datamanager.Function
{
	/// <summary>
	/// Class to perform flag functions on flagable objects
	/// </summary>
	public class Flagable
	{
		/// <summary>
		/// Iterates through all elements and accumulates all where specified flags are set.
		/// </summary>
		/// <typeparam name="T">Flag type</typeparam>
		/// <param name="iObjectList">object list</param>
		/// <param name="iDatFlags">data accessor</param>
		/// <param name="flags">flags</param>
		/// <param name="flagsInv">inverted flags</param>
		/// <returns>Enumerable object list</returns>
		public static IEnumerable<IObjectBase> GetObjects<T>(IEnumerable<IObjectBase> iObjectList, IDataAccessor<T> iDatFlags, T flags, T flagsInv) where T : IConvertible
		{
			var retVal = new List<IObjectBase>();
			
			// Both masks are widened to ulong so that any IConvertible flag type can be compared
			// bitwise.
			var rawFlagInv = flagsInv.ToUInt64(null);
			var rawFlags = flags.ToUInt64(null);

			ulong rawFlag = 0;
			// With no inverted mask only the required bits are checked; with flags 0b0101, a
			// stored value 0b0111 passes and 0b0100 fails.
			if (0 == rawFlagInv)
			{
				foreach (var obj in iObjectList)
				{
					T flag = iDatFlags.GetValue(obj);
					rawFlag = flag.ToUInt64(null);
					if ((rawFlags & rawFlag) == rawFlags)
					{
						retVal.Add(obj);
					}
				}
			}
			else if (0 == rawFlags)
			{
				foreach (var obj in iObjectList)
				{
					T flag = iDatFlags.GetValue(obj);
					rawFlag = flag.ToUInt64(null);
					if  (0 == (rawFlagInv&rawFlag))
					{
						retVal.Add(obj);
					}
				}
			}
			else
			{
				// Both conditions apply here, and when both masks are 0 the first branch runs and
				// accepts every object.
				foreach (var obj in iObjectList)
				{
					T flag = iDatFlags.GetValue(obj);
					rawFlag = flag.ToUInt64(null);
					if ((rawFlags & rawFlag) == rawFlags &&
					    0 == (rawFlagInv&rawFlag))
					{
						retVal.Add(obj);
					}
				}
			}
			return retVal;
		}
	}
}
