/*
 * Exposes an entity's string "Action" value as a read-only data accessor. The constructor stores
 * both accesses from the initialization info before calling InitAccessors, because InitAccessors
 * resolves the underlying accessor through dataKernel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Function;

namespace torneTec.EIF.Datamanager.Base.Entities
{
  [PropertySet("torneTec_EIF_Actionable")]
  public class Actionable
  {
    private Access dataKernel = null;
    private Access dataManagement = null;

    IDataAccessor<string> datAction;

    private void InitAccessors()
    {
      datAction = dataKernel.DataAspect.GetDataAccessor<string>("Action");
    }

    #region Initialization

    public Actionable(IInitializationInfo initInfo)
    {
      this.dataKernel = initInfo.BaseAccess;
      this.dataManagement = initInfo.Access;
      InitAccessors();
    }

    #endregion

    #region DataAccessors

    [DataAccessorProvider("Action")]
    public IDataAccessor<string> Action(IList args)
    {
      // Each call wraps the same underlying accessor in a new read-only decorator, and args is not
      // used.
      return new SimpleDecoratorDataAccessor<string>(datAction) { SettableFunction = SettableFunctions.ReadOnly };
    }

    #endregion
  }
}
