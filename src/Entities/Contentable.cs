using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Management;

namespace torneTec.EIF.Datamanager.Base.Entities
{
	/// <summary>
	/// Provides byte stream access
	/// </summary>
	[PropertySet("torneTec_EIF_Contentable")]
	public class Contentable
	{
		TorneTec.Hbc.Data.Access dataKernel;
		TorneTec.Hbc.Data.Access dataManagement;
		IDataAccessor<System.Collections.Generic.IList<byte>> iDatKernelContent;
		IDataAccessor<System.Collections.Generic.IList<byte>> iDatClientContent;

		#region private methods

		/// <summary>
		/// Initialisation of the hash tables of data accessors
		/// </summary>
		void InitAccessors()
		{
			// Content comes from the base layer and is exposed by Content, while the second
			// accessor from the management layer feeds only Length.
			iDatKernelContent = dataKernel.DataAspect.GetDataAccessor<System.Collections.Generic.IList<byte>>("Content");
			iDatClientContent = dataManagement.DataAspect.GetDataAccessor<System.Collections.Generic.IList<byte>>("Content");
		}
		#endregion private methods

		#region public method
		/// <summary>
		/// Initializes a new instance of the <see cref="Contentable"/> class
		/// </summary>
		/// <param name="initInfo">Data layer of the DataKernel for access to basic data</param>
		public Contentable(IInitializationInfo initInfo)
		{
			this.dataKernel = initInfo.BaseAccess;
			this.dataManagement = initInfo.Access;

			InitAccessors();
		}
		#endregion public method

		#region Data accessor provider methods

		/// <summary>
		/// DataAccessor provider method for property Length
		/// </summary>
		/// <param name="args">are not used</param>
		/// <returns>dataAccessor</returns>
		[DataAccessorProvider("Length")]
		public IDataAccessor<ulong> Length(System.Collections.IList args)
		{
			SimpleDataAccessor<ulong> dataAccessor = new SimpleDataAccessor<ulong>();
			dataAccessor.SetGetterFunction(iObject =>
			                               {
			                               		// Length counts bytes in the management layer's
			                               		// Content, which is a different accessor from the
			                               		// one behind Content.
			                               		IList<byte> byteNavigableList = iDatClientContent.GetValue(iObject);
			                               		// The count is widened to ulong, so a list of 1024
			                               		// bytes gives a Length of 1024.
			                               		return (ulong)byteNavigableList.Count;
			                               });
			// Any attempt to set Length returns Error, matching the read-only settable function
			// below.
			dataAccessor.SetSetterFunction(pair => Result.Error);
			dataAccessor.ValueTypeFunction = ValueTypeFunctions<ulong>.Instance;			
			dataAccessor.SettableFunction = SettableFunctions.ReadOnly;
			return dataAccessor;
		}
		
		/// <summary>
		/// DataAccessor provider method for property Content
		/// </summary>
		/// <param name="args">are not used</param>
		/// <returns>dataAccessor</returns>
		[DataAccessorProvider("Content")]
		public IDataAccessor<IList<byte>> Content(System.Collections.IList args)
		{
			// Content decorates the base layer accessor as read-only, so this property set never
			// writes bytes.
			SimpleDecoratorDataAccessor<IList<byte>> dataAccessor = new SimpleDecoratorDataAccessor<IList<byte>>(iDatKernelContent);
			dataAccessor.SettableFunction = SettableFunctions.ReadOnly;
			return dataAccessor;
		}
		#endregion Data accessor provider methods
	}
}
