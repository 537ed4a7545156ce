/*
 * Describes an object as a segment with a start address and a length. Address and Length are
 * read-only and wrap accessors resolved from the base access. AddressEnd is derived and writable,
 * and it reads and writes through accessors resolved from the management access. Setting
 * AddressEnd changes only the stored Length, so the start address never moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Tools;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using Result = TorneTec.Hbc.Data.Helpers.Misc.Result;

namespace torneTec.EIF.Datamanager.Base.Entities
{
    [PropertySet("torneTec_EIF_Segmentable")]
    public class Segmentable
    {
        Access dataKernel = null;
        Access dataManagement = null;
        IDataAccessor<UInt64> datAddress = null;
        IDataAccessor<UInt64> datLength = null;
        IDataAccessor<UInt64> datClientAddress = null;
        IDataAccessor<UInt64> datClientLength = null;

        void InitAccessors()
        {
            datAddress = dataKernel.DataAspect.GetDataAccessor<UInt64>("Address");
            datLength = dataKernel.DataAspect.GetDataAccessor<UInt64>("Length");
            // Unlike datAddress and datLength, these two are resolved on the management access,
            // and only AddressEnd uses them.
            datClientAddress = dataManagement.DataAspect.GetDataAccessor<UInt64>("Address");
            datClientLength = dataManagement.DataAspect.GetDataAccessor<UInt64>("Length");
        }

        public Segmentable(IInitializationInfo initInfo)
        {
            dataKernel = initInfo.BaseAccess;
            dataManagement = initInfo.Access;

            // Runs last because InitAccessors reads both dataKernel and dataManagement.
            this.InitAccessors();
        }

        [DataAccessorProvider("Address")]
        public IDataAccessor<UInt64> Address(IList args)
        {
            SimpleDecoratorDataAccessor<UInt64> retValue = new SimpleDecoratorDataAccessor<UInt64>(datAddress);
            retValue.SettableFunction = SettableFunctions.ReadOnly;
            return retValue;
        }

        [DataAccessorProvider("Length")]
        public IDataAccessor<UInt64> Length(IList args)
        {
            SimpleDecoratorDataAccessor<UInt64> retValue = new SimpleDecoratorDataAccessor<UInt64>(datLength);
            retValue.SettableFunction = SettableFunctions.ReadOnly;
            return retValue;
        }

        [DataAccessorProvider("AddressEnd")]
        public IDataAccessor<UInt64> AddressEnd(IList args)
        {
            SimpleDataAccessor<UInt64> retValue = new SimpleDataAccessor<UInt64>();
            retValue.SettableFunction = SettableFunctions.Writable;
            retValue.SetGetterFunction(
                (iObject) =>
                {
                    UInt64 adr = datClientAddress.GetValue(iObject);
                    UInt64 len = datClientLength.GetValue(iObject);
                    // The end is inclusive. Address 0x100 with length 0x10 gives 0x10F. A length
                    // of 0 returns the start address itself, the same result as length 1.
                    UInt64 end = len > 0 ? adr + len - 1 : adr;
                    return end;
                });

            retValue.SetSetterFunction(
                (pair) =>
                {
                    UInt64 adr = datClientAddress.GetValue(pair.First);
                    // An end below the start would need a negative length, so it is rejected with
                    // Result.Error and nothing is written.
                    if (pair.Second < adr)
                    {
                        return Result.Error;
                    }
                    else
                    {
                        // This is the inverse of the getter. Start 0x100 and end 0x10F store
                        // length 0x10. Setting the end equal to the start stores length 1, so this
                        // setter never produces length 0.
                        return datClientLength.SetValue(pair.First, pair.Second - adr + 1);
                    }
                });
        

            // Without this function the accessor would have no UInt64 value-type handling
            // attached.
            retValue.ValueTypeFunction = ValueTypeFunctions<UInt64>.Instance;
            return retValue;
        }
        

    }
}
