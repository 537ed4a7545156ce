using System.Collections;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datamanager.Base.Relation
{
	/// <summary>
	/// ParentAsChildrenRelationAccessor
	/// </summary>
	public class ParentAsChildrenRelationAccessor : DecoratorRelationAccessor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ParentAsChildrenRelationAccessor"/> class.
		/// </summary>
		/// <param name="args">are not used</param>
		public ParentAsChildrenRelationAccessor(IList args)
		{
		}

		#region RelationAccessor

		/// <summary>
		/// The property TopNodes returns an empty list.
		/// </summary>
		/// <value>Empty list</value>
		public override IEnumerable<IObjectBase> TopNodes
		{
			get
			{
				// No top nodes exist, so this accessor only yields content when Children is asked
				// for a specific node.
				return new IObjectBase[0];
			}
		}

		/// <summary>
		/// Returns its first parameter.
		/// </summary>
		/// <param name="t">IObjectBase</param>
		/// <returns>Children of the parent, which is t itself.</returns>
		public override IEnumerable<IObjectBase> Children(IObjectBase t)
		{
			// Each node is its own only child, giving a one-element list rather than looking up
			// real children.
			return new IObjectBase[] {t};
		}

		#endregion
	}
}
