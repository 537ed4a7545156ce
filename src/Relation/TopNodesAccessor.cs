using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datamanager.Base.Relation
{
	/// <summary>
	/// Uses the children of a given node as top level of the relation
	/// </summary>
	public class TopNodesAccessor : DecoratorRelationAccessor
	{
		/// <summary>
		/// Specified node
		/// </summary>
		IObjectBase iObjectBase;
		/// <summary>
		/// Schema of the argument passed to the TopNodesAccessor's constructor
		/// </summary>
		Type[][] ArgumentSchema =
			new Type[][] { new Type[] { typeof(Container), typeof(IObjectBase), typeof(IRelationAccessor) } };
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TopNodesAccessor"/> class
		/// </summary>
		/// <param name="args">Argument list of the method</param>
		public TopNodesAccessor(IList args)
		{
			var check = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
			if (0 == check)
			{
				// Expected arguments: container, the node whose children become top nodes, and the
				// decorated relation accessor.
				this.iObjectBase = (IObjectBase)args[1];
				this.Decorated = (IRelationAccessor)args[2];
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Children of the specified node
		/// </summary>
		public override IEnumerable<IObjectBase> TopNodes
		{
			get {
				// The top level is built again from the node's current children on each access.
				return Decorated.Children(iObjectBase);
			}
		}

		/// <summary>
		/// Add method of relationaccessor class for parent and children
		/// </summary>
		/// <param name="eN">Enumerable object that should be add</param>
		/// <param name="parent">IObjectBase used as parent</param>
		/// <param name="follower">IObjectBase used as follower</param>
		/// <returns>Result Object</returns>
		public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			// A null parent means the top level of this view, so it is mapped to the chosen node;
			// objects added there become new top nodes.
			return ( null == parent ) ? Decorated.Add(eN, iObjectBase, follower) : Decorated.Add(eN, parent, follower);
		}

		/// <summary>
		/// Checks Add, with a null parent mapped to the specified node as in Add
		/// </summary>
		public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			return ( null == parent ) ? Decorated.CanAdd(eN, iObjectBase, follower) : Decorated.CanAdd(eN, parent, follower);
		}

		/// <summary>
		/// Remove Objects as children of the specified parent
		/// </summary>
		/// <param name="eN">IEnumerable item that should removed</param>
		/// <param name="parent">IObjectBase item used as parent</param>
		/// <returns>Returns Result object (result success or error)</returns>
		public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			// A null parent is mapped to the chosen node in the same way as in Add, so removal
			// from the top level removes its children.
			return ( null == parent ) ? Decorated.Remove(eN, iObjectBase) : Decorated.Remove(eN, parent);
		}

		/// <summary>
		/// Checks Remove, with a null parent mapped to the specified node as in Remove
		/// </summary>
		public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			return ( null == parent ) ? Decorated.CanRemove(eN, iObjectBase) : Decorated.CanRemove(eN, parent);
		}
	}
}
