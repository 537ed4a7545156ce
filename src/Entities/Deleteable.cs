/*
 * Supplies the IsDeleted property for the torneTec_EIF_Deleteable property set by pairing the base
 * access's three-state IsDeleted value with the management access's boolean IsDeleted accessor.
 */
using System;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.EIF.Datamanager.Base.Entities
{
    [PropertySet("torneTec_EIF_Deleteable")]
    public class Deleteable
    {
        Access dataKernel = null;
        Access dataManagement = null;
        IDataAccessor<Bool3> datIsDeleted = null;
                
        void InitAccessors()
        {
            datIsDeleted = dataKernel.DataAspect.GetDataAccessor<Bool3>("IsDeleted");
        }

        public Deleteable(IInitializationInfo initInfo)
        {
            dataKernel = initInfo.BaseAccess;
            dataManagement = initInfo.Access;

            this.InitAccessors();
        }

        [DataAccessorProvider()]
        public IDataAccessor<bool> IsDeleted(System.Collections.IList args)
        {
            // DeletePropagationDataAccessor receives the Bool3 base accessor first and the Boolean
            // management accessor second. The management accessor is looked up again on every call
            // instead of being cached.
            DeletePropagationDataAccessor retValue = new DeletePropagationDataAccessor(datIsDeleted, dataManagement.DataAspect.GetDataAccessor<Boolean>("IsDeleted"));
            return retValue;
        }
    }
}
