using System;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Management;

namespace torneTec.EIF.Datamanager.Base.Entities
{
	/// <summary>
	/// Represents the flagable data
	/// </summary>
	[PropertySet("torneTec_EIF_Flagable")]
	public class Flagable
	{
		TorneTec.Hbc.Data.Access dataKernel;
		TorneTec.Hbc.Data.Access dataManagement;
		IDataAccessor<uint> datFlags;
		
		/// <summary>
		/// Initialisation of the hash tables of data accessors
		/// </summary>		
		void InitAccessors()
		{
			// The accessor is looked up once per property set instance on the base layer, so every
			// Flags call decorates the same underlying accessor.
			datFlags = dataKernel.DataAspect.GetDataAccessor<uint>("Flags");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Flagable"/> class
		/// </summary>
		/// <param name="initInfo">Data layer of the DataKernel for access to basic data</param>
		public Flagable(IInitializationInfo initInfo)
		{
			this.dataKernel = initInfo.BaseAccess;
			this.dataManagement = initInfo.Access;
			
			InitAccessors();
		}

		#region Properties
		
		/// <summary>
		/// DataAccessor provider method for the property Flags
		/// </summary>
		/// <param name="args">are not used</param>
		/// <returns>dataAccessor</returns>
		[DataAccessorProvider]
		public IDataAccessor<uint> Flags(System.Collections.IList args)
		{
			// Each call wraps the base accessor in a new decorator, so the read-only setting
			// applies only to the returned accessor and never to datFlags itself.
			SimpleDecoratorDataAccessor<uint> dataAccessor = new SimpleDecoratorDataAccessor<uint>(datFlags);
			// Marking the decorator read-only keeps callers of this property set from writing
			// flags through it, while reads pass on to the base layer.
			dataAccessor.SettableFunction = SettableFunctions.ReadOnly;
			return dataAccessor;
		}
		#endregion
	}
}
