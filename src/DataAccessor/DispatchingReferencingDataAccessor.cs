using torneTec.Common.Foundation.FundamentalTypes;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.ValueType;
using TorneTec.Hbc.Data.Helpers.Function;

namespace torneTec.EIF.Datamanager.Base.DataAccessor
{
	/// <summary>
	/// A dataaccessor that forwards calls to other dataaccessors and their targets based on a dispatching function.
	/// </summary>
	public class DispatchingReferencingDataAccessor<T> : DataAccessorBase<T>
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="dispatcher">
		/// A function that given a <see cref="TorneTec.Hbc.Data.IObjectBase"/> returns the pair of a new <see cref="TorneTec.Hbc.Data.IObjectBase"/>
		/// and a <see cref="TorneTec.Hbc.Data.IDataAccessor`1"/>.
		/// </param>
		public DispatchingReferencingDataAccessor (System.Func<IObjectBase, Pair<IObjectBase, IDataAccessor<T>>> dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		private System.Func<IObjectBase, Pair<IObjectBase, IDataAccessor<T>>> dispatcher;

		#region DataAccessorBase<T>
		public override IResult SetValue (IObjectBase t, T v)
		{
			// The dispatcher picks the target object and the accessor; the write goes to that
			// pair, not to the original object.
			var d = dispatcher.Invoke (t);
			return d.Second.SetValue (d.First, v);
		}

		public override T GetValue (IObjectBase t)
		{
			var d = dispatcher.Invoke (t);
			return d.Second.GetValue (d.First);
		}


		public override IFunction<IObjectBase,IType> ValueTypeFunction {
			get {
				// The value type comes from T alone, independent of whatever accessor the
				// dispatcher picks.
				return ValueTypeFunctions<T>.Instance;
			}
		}
		#endregion
	}
}
