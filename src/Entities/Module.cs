using TorneTec.Hbc.Data.Management;

namespace torneTec.EIF.Datamanager.Base.Entities
{
	/// <summary>
	/// Represents a module within the Datamanager
	/// </summary>
	public class Module
	{
		TorneTec.Hbc.Data.Access dataKernel;
		TorneTec.Hbc.Data.Access dataManagement;
		
		/// <summary>
		/// Initialisation of the hash tables of data accessors
		/// </summary>		
		void InitAccessors()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Module"/> class
		/// </summary>
		/// <param name="initInfo">Data layer of the DataKernel for access to basic data</param>
		public Module(IInitializationInfo initInfo)
		{
			// BaseAccess feeds dataKernel and Access feeds dataManagement; InitAccessors runs
			// after both are assigned so any accessor it adds can read either layer.
			this.dataKernel = initInfo.BaseAccess;
			this.dataManagement = initInfo.Access;
			
			InitAccessors();
		}
	}
}
