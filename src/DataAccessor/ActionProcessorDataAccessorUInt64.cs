using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.EIF.Action;
using TorneTec.Hbc.Data;

namespace torneTec.EIF.Datamanager.Base.DataAccessor
{
	/*! \brief Access data objects by wrapping string data access and conversion into an unsigned 64-bit integer result.
	   
	    The module is a wrapper of a given string <see cref="TorneTec.Hbc.Data.IDataAccessor"/> and
	    converts string results into unsigned 64-bit integer results.
	    
	    To convert a given string value into an integer value the function processor is applied. 
    
	    Providers are <see cref="GetValue"/> and <see cref="SetValue"/>.
	*/
	public class ActionProcessorDataAccessorUInt64 : DataAccessorBase<ulong>
	{

		private IFFunctionProcessor iFunctionProcessor;
		private IDataAccessor<string> iDataAccessorString;
		
		/*! \brief Creates an ActionProcessorDataAccessorUInt64 object using a <see cref="TorneTec.Hbc.Data.IDataAccessor"/>.

            Data will be converted as specified to ulong/string values.

            \param iDataAccessor data accessor interface
		*/
		public ActionProcessorDataAccessorUInt64 (IDataAccessor<string> iDataAccessor)
		{
			this.iDataAccessorString = iDataAccessor;
			// Without an explicit processor the default FunctionProcessorStandard2 interprets the
			// stored text.
			this.iFunctionProcessor = new FunctionProcessorStandard2();
		}

		/*! \brief Creates an ActionProcessorDataAccessorUInt64 object using a <see cref="TorneTec.Hbc.Data.IDataAccessor"/>.
            
		    Also intializes the used syntax interpretation by using the given
		    <see cref="torneTec.EIF.Action.IFFunctionProcessor"/> instance or creating a default one.

            Data will be converted as specified to ulong/string values.

            \param iDataAccessor data accessor interface
            \param iFunctionProcessor contains information about the used syntax to
                   transform the actions to operations
		*/
		public ActionProcessorDataAccessorUInt64 (IDataAccessor<string> iDataAccessor, IFFunctionProcessor iFunctionProcessor)
		{
			this.iDataAccessorString = iDataAccessor;
			// A null processor falls back to the same default as the single-argument constructor.
			this.iFunctionProcessor = iFunctionProcessor ?? new FunctionProcessorStandard2();
		}

		public override IResult SetValue(IObjectBase t, ulong v)
		{
			// Writes store the plain decimal text, so a value written here reads back through the
			// processor as that number.
			return iDataAccessorString.SetValue(t, v.ToString());
		}

		public override ulong GetValue (IObjectBase t)
		{
			// The processor evaluates the stored text as an expression to a signed long; the cast
			// is unchecked, so a negative result such as -1 becomes 18446744073709551615.
			long value = torneTec.EIF.Action.Action.ProcessAction (this.iFunctionProcessor, this.iDataAccessorString.GetValue(t));
			return (ulong) value;
		}
	}
}
