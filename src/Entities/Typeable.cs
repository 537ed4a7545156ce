/*
 * Exposes the stored "Type" string of an object through two read-only data accessors registered
 * under the same name. The constructor takes the base access and the access from the
 * initialization info and fetches the underlying "Type" accessor, so both provider methods read
 * the same stored value.
 */
using TorneTec.Hbc.Data.Management;
using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data;
using System.Collections;
using torneTec.EIF.Action;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data.Helpers.Function;
using System;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.ValueType;

namespace torneTec.EIF.Datamanager.Base.Entities {
[TorneTec.Hbc.Data.Management.PropertySetAttribute ("torneTec_EIF_Typeable")]
public class Typeable {
	Access dataKernel;
	Access dataManagement;

	IDataAccessor<string> datType;
/// <summary>
/// The underlying accessor comes from the kernel access, not from dataManagement.
/// </summary>
void InitAccessors () { datType = dataKernel.DataAspect.GetDataAccessor<string>("Type"); }

	public Typeable (IInitializationInfo initInfo) {
		dataKernel = initInfo.BaseAccess;
		dataManagement = initInfo.Access;
		InitAccessors ();
	}

	[TorneTec.Hbc.Data.Management.DataAccessorProviderAttribute("Type")]
	public IDataAccessor<string> Type (System.Collections.IList args) {
		// Wraps the stored accessor so the value can be read but not set.
		var dat = new SimpleDecoratorDataAccessor<string> (datType) {
			SettableFunction = SettableFunctions.ReadOnly};
		return dat;
	}
	[TorneTec.Hbc.Data.Management.DataAccessorProviderAttribute("Type")]
	public IDataAccessor<System.Type> TypeNew (System.Collections.IList args) {
		var dat = new SimpleDataAccessor<System.Type>();
		// Type.GetType resolves the stored string on each read and returns null when no type of
		// that name can be found.
		dat.SetGetterFunction(new Functor<IObjectBase, System.Type>(iObj => System.Type.GetType(datType.GetValue(iObj))));
		dat.SettableFunction = SettableFunctions.ReadOnly;
		return dat;
	}

}
}
