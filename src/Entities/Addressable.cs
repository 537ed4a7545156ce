/*
 * Exposes an object's stored "Address" value as a writable UInt64 accessor for the
 * torneTec_EIF_Addressable property set. The constructor stores both accesses from the
 * initialization info and then resolves the underlying accessor once, so Address only wraps that
 * cached accessor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Tools;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.EIF.Datamanager.Base.Entities
{
    [PropertySet("torneTec_EIF_Addressable")]
    public class Addressable
    {
        Access dataKernel = null;
        Access dataManagement = null;
        IDataAccessor<UInt64> datAddress = null;

        void InitAccessors()
        {
            // Resolved on the base access (dataKernel), so the accessor reads the stored value
            // directly.
            datAddress = dataKernel.DataAspect.GetDataAccessor<UInt64>("Address");
        }

        public Addressable(IInitializationInfo initInfo)
        {
            dataKernel = initInfo.BaseAccess;
            dataManagement = initInfo.Access;

            // Must run after both fields are assigned, because InitAccessors reads dataKernel.
            this.InitAccessors();
        }

        [DataAccessorProvider()]
        public IDataAccessor<UInt64> Address(IList args)
        {
            // Each call builds a new decorator around the same cached accessor and marks it
            // Writable.
            SimpleDecoratorDataAccessor<UInt64> retValue = new SimpleDecoratorDataAccessor<UInt64>(datAddress);
            retValue.SettableFunction = SettableFunctions.Writable;
            return retValue;
        }

    }
}
