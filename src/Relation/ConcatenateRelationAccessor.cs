using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data.Helpers.Misc;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
	/// <summary>
	/// Represents the elements of both given relation accessors.
	/// </summary>
	public class ConcatenateRelationAccessor : DecoratorRelationAccessor
	{
		/// <summary>
		/// Schema of the argument passed to the ConcatenateRelationAccessor's constructor
		/// </summary>
		static Type[][] ArgumentSchema = new Type[][] {
			new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(IRelationAccessor) }
		};

		/// <summary>
		/// Slave relation accessor (primary relation accessor is encapsulated in the decorator base class!)
		/// </summary>
		IRelationAccessor iRelSlave;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConcatenateRelationAccessor"/> class.
		/// </summary>
		/// <param name="args">List of arguments in this order: container, primary relation accessor, slave relation accessor</param>
		public ConcatenateRelationAccessor(IList args)
		{
			// A nonzero check means args did not match the single schema of container, primary and
			// slave accessors, and construction fails with NotSupportedException.
			var check = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
			if (0 == check)
			{
				Decorated = (IRelationAccessor)args[1];
				iRelSlave = (IRelationAccessor)args[2];
			}
			else
			{
				throw new NotSupportedException();
			}
			// Changes of the slave are forwarded through RaiseEvent, so listeners on this accessor
			// also see changes in the second relation.
			VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> eH = (obj, evArgs) => RaiseEvent(obj, evArgs);
			// The slave handler is attached only when ChangedWrapper connects and detached when it
			// disconnects, and the same eH instance is used for both so the removal matches.
			ChangedWrapper.ConnectFunctor = delegate(object n)
			{
				iRelSlave.Changed += eH;
			};
			ChangedWrapper.UnConnectFunctor = delegate(object n)
			{
				iRelSlave.Changed -= eH;
			};
		}

		/// <summary>
		/// The property TopNodes returns a read out of all TopNodes owned by this class.
		/// </summary>
		/// <value>TopNodes of both the combined relation accessors</value>
		public override IEnumerable<IObjectBase> TopNodes
		{
			get {
				return Decorated.TopNodes.Concat<IObjectBase>(iRelSlave.TopNodes);
			}
		}

		/// <summary>
		/// Returns the children of the given element followed by the top nodes of the slave relation accessor
		/// </summary>
		/// <param name="t">object whose children should be found</param>
		/// <returns>List of the children of the named object</returns>
		public override IEnumerable<IObjectBase> Children(IObjectBase t)
		{
			// Slave top nodes follow the children of every node, so the second relation reappears
			// under each node of the primary one.
			return Decorated.Children(t).Concat<IObjectBase>(iRelSlave.TopNodes);
		}
	}
}
