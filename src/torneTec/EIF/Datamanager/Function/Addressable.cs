/*
 * Performs a linear search that returns, in input order, every object whose value from the given
 * UInt64 accessor equals the requested address. An empty result means no object matched.
 */
using System;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Function
{
    public class Addressable
    {
        public static IEnumerable<IObjectBase> GetObjects(IEnumerable<IObjectBase> iObjectList, IDataAccessor<UInt64> iDatAddress, UInt64 address)
        {
            List<IObjectBase> retValue = new List<IObjectBase>();
            foreach (IObjectBase iObject in iObjectList)
            {
                // All matches are kept, so duplicate addresses yield several objects.
                if (iDatAddress.GetValue(iObject) == address)
                {
                    retValue.Add(iObject);
                }
            }
            return retValue;
        }
    }
}
