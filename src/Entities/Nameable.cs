using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Management;

namespace torneTec.EIF.Datamanager.Base.Entities
{
	/// <summary>
	/// Represents the nameable data
	/// </summary>
	[PropertySet("torneTec_EIF_Nameable")]
	public class Nameable
	{
		TorneTec.Hbc.Data.Access dataKernel;
		TorneTec.Hbc.Data.Access dataManagement;
		IDataAccessor<string> datName;
		
		/// <summary>
		/// Initialisation of the hash tables of data accessors
		/// </summary>		
		void InitAccessors()
		{
			// Name is read from the base layer once, and every Name call decorates this same
			// accessor.
			datName = dataKernel.DataAspect.GetDataAccessor<string>("Name");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Nameable"/> class
		/// </summary>
		/// <param name="initInfo">Data layer of the DataKernel for access to basic data</param>
		public Nameable(IInitializationInfo initInfo)
		{
			this.dataKernel = initInfo.BaseAccess;
			this.dataManagement = initInfo.Access;
			
			InitAccessors();
		}

		#region Properties
		
		/// <summary>
		/// DataAccessor provider method for the property Name
		/// </summary>
		/// <param name="args">are not used</param>
		/// <returns>dataAccessor</returns>
		[DataAccessorProvider]
		public IDataAccessor<string> Name(System.Collections.IList args)
		{
			SimpleDecoratorDataAccessor<string> dataAccessor = new SimpleDecoratorDataAccessor<string>(datName);
			// The returned decorator is read-only, so names cannot be written through this
			// property set.
			dataAccessor.SettableFunction = SettableFunctions.ReadOnly;
			return dataAccessor;
		}
		#endregion
	}
}
