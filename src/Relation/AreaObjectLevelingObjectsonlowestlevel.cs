using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.EIF.Datamanager.Base.Functions;
using torneTec.EIF.Tools;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

namespace torneTec.EIF.Datamanager.Base.Relation
{
	/// <summary>
	/// This Relation Accessor only shows the object of the lowest level in its children hierarchy
	/// </summary>
	public class AreaObjectLevelingObjectsonlowestlevel : DecoratorRelationAccessor
	{
		#region members and constants

		Container Handle;
		IRelationAccessor iRelFiltered;
		IRelationAccessor iRelParent;
		IObjectBase iObjFollower;

		/// <summary>
		/// Schema of the argument passed to the AreaObjectLevelingObjectsonlowestlevel's constructor
		/// </summary>
		Type[][] ArgumentSchema =
			new Type[][] { new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(IRelationAccessor), typeof(IRelationAccessor), typeof(IObjectBase) } };

		#endregion members and constants

		#region ctors

		/// <summary>
		/// Initializes a new instance of the <see cref="AreaObjectLevelingObjectsonlowestlevel"/> class
		/// </summary>
		/// <param name="args">
		/// args[0] HandleContainer,
		/// args[1] filtered RelationAccessor,
		/// args[2] decorated RelationAccessor,
		/// args[3] parent RelationAccessor,
		/// args[4] follower IObjectBase
		/// </param>
		public AreaObjectLevelingObjectsonlowestlevel(IList args)
		{
			var check = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
			
			if (0 == check)
			{
				// The argument order is container, filtered accessor, decorated accessor, parent
				// accessor and follower object; a nonzero schema check result throws
				// NotSupportedException.
				this.Handle = (Container)args[0];
				this.iRelFiltered = (IRelationAccessor)args[1];

				this.Decorated = (IRelationAccessor)args[2];
				this.iRelParent = (IRelationAccessor)args[3];
				this.iObjFollower = (IObjectBase)args[4];
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		#endregion ctors

		/// <summary>
		/// Top nodes are the lowest-level objects computed by ObjectLeveling from the filtered and
		/// decorated top nodes, using the parent accessor and follower.
		/// </summary>
		public override IEnumerable<IObjectBase> TopNodes
		{
			get {
				return ObjectLeveling.GetObjectsOnLowestLevel(Handle, iRelFiltered.TopNodes, Decorated.TopNodes, Decorated, iRelParent, iObjFollower);
			}
		}

		/// <summary>
		/// Children are computed in the same way as top nodes, but from the children of t in both
		/// the filtered and the decorated relations.
		/// </summary>
		public override IEnumerable<IObjectBase> Children(IObjectBase t)
		{
			return ObjectLeveling.GetObjectsOnLowestLevel(Handle, iRelFiltered.Children(t), Decorated.Children(t), Decorated, iRelParent, iObjFollower);
		}

		#region change

		/// <summary>
		/// Add method not supported
		/// </summary>
		/// <param name="eN">IEnumerable&lt;IObjectBase&gt; vector of objects</param>
		/// <param name="parent">
		/// parent, predeccessor the element(s) to add to location
		/// </param>
		/// <param name="follower">
		/// follower, successor element which should follow the element(s) to add
		/// </param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if add was successful <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if add failed
		/// </returns>
		public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			// This view is read-only, so every add, remove and query overload returns a false
			// result and leaves the decorated relation unchanged.
			return new Result(false, "Not supported by relation accessor");
		}

		/// <summary>
		/// CanAdd method not supported
		/// </summary>
		/// <param name="eN">IEnumerable&lt;IObjectBase&gt; vector of objects</param>
		/// <param name="parent">
		/// parent, predeccessor the element(s) to add to location
		/// </param>
		/// <param name="follower">
		/// follower, successor element which should follow the element(s) to add
		/// </param>
		/// <returns>Returns <see cref="Result"/></returns>
		public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			return new Result(false, "Not supported by relation accessor");
		}

		/// <summary>
		/// CanAdd method not supported
		/// </summary>
		/// <param name="eN">IEnumerable&lt;IObjectBase&gt; vector of objects</param>
		/// <returns>Returns <see cref="Result"/></returns>
		public override IResult CanAdd(IEnumerable<IObjectBase> eN)
		{
			return new Result(false, "Not supported by relation accessor");
		}

		/// <summary>
		/// Remove method not supported
		/// </summary>
		/// <param name="eN">IEnumerable&lt;IObjectBase&gt; vector of objects</param>
		/// <param name="parent">
		/// parent, predeccessor the element(s) to be removed
		/// </param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if remove was successful <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if remove failed
		/// </returns>
		public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			return new Result(false, "Not supported by relation accessor");
		}

		/// <summary>
		/// CanRemove method not supported
		/// </summary>
		/// <param name="eN">IEnumerable&lt;IObjectBase&gt; vector of objects</param>
		/// <param name="parent">
		/// parent, predeccessor the element(s) to be removed
		/// </param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if is removable <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if is not removable
		/// </returns>
		public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			return new Result(false, "Not supported by relation accessor");
		}

		/// <summary>
		/// CanRemove method not supported
		/// </summary>
		/// <param name="eN">IEnumerable&lt;IObjectBase&gt; vector of objects</param>
		/// <returns>Returns <see cref="Result"/></returns>
		public override IResult CanRemove(IEnumerable<IObjectBase> eN)
		{
			return new Result(false, "Not supported by relation accessor");
		}

		/// <summary>
		/// Can remove a range method not supported
		/// </summary>
		/// <param name="parent">parent</param>
		/// <param name="first">first index position</param>
		/// <param name="count">number of elements</param>
		/// <returns>Returns <see cref="Result"/></returns>
		public override IResult CanRemoveRange(IObjectBase parent, long first, long count)
		{
			return new Result(false, "Not supported by relation accessor");
		}

		#endregion change

		/// <summary>
		/// This method returns the name of the current relation accessor
		/// </summary>
		/// <returns>NewName</returns>
		public override string ToString()
		{
			// This fixed identifier names the relation accessor and is returned as its string
			// form.
			return "torneTec_EIF_Area_Objectleveling_Objectsonlowestlevel";
		}
	}
}
