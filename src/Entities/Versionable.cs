/*
 * Publishes an object's stored "Version" string as a read-only accessor for the
 * torneTec_EIF_Versionable property set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.EIF.Datamanager.Base.Entities
{
    [PropertySet("torneTec_EIF_Versionable")]
    public class Versionable
    {
        Access dataKernel = null;
        Access dataManagement = null;
        IDataAccessor<String> datVersion = null;
        
        void InitAccessors()
        {
            datVersion = dataKernel.DataAspect.GetDataAccessor<String>("Version");
        }

        public Versionable(IInitializationInfo initInfo)
        {
            dataKernel = initInfo.BaseAccess;
            dataManagement = initInfo.Access;

            // Called last because it reads dataKernel, which must already be assigned.
            this.InitAccessors();
        }

        [DataAccessorProvider()]
        public IDataAccessor<String> Version(System.Collections.IList args)
        {
            // Each call returns a new decorator around the cached base accessor. ReadOnly keeps
            // the version from being set through this property.
            SimpleDecoratorDataAccessor<String> retValue = new SimpleDecoratorDataAccessor<String>(datVersion);
            retValue.SettableFunction = SettableFunctions.ReadOnly;
            return retValue;
        }


    }
}
