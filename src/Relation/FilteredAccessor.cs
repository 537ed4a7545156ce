using System;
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
	/// This relation accessor is able to filter objects left out from the perspective of a relation
	/// </summary>
	public class FilteredAccessor : DecoratorRelationAccessor
	{
		/// <summary>
		/// Expected arguments: container, decorated relation accessor, and a predicate that returns
		/// true for objects to keep.
		/// </summary>
		Type[][] ArgumentSchema =
			new Type[][] { new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(Func<IObjectBase, bool>) } };
		
		IRelationAccessor iRelBase;
		Func<IObjectBase, bool> CheckFunctor;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilteredAccessor"/> class
		/// </summary>
		/// <param name="args">Arguments: Handle, decorated relation accessor, check functor</param>
		public FilteredAccessor(IList args)
		{
			var check = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
			if (0 == check)
			{
				// A nonzero schema check result means the arguments did not match and
				// NotSupportedException is thrown.
				InitMembers((IRelationAccessor)args[1], (Func<IObjectBase, bool>)args[2]);
			}
			else
			{
				throw new NotSupportedException();
			}
		}
		
		void InitMembers(IRelationAccessor iRelBase, Func<IObjectBase, bool> CheckFunctor)
		{
			this.iRelBase = iRelBase;
			this.CheckFunctor = CheckFunctor;
			// The same accessor is stored as iRelBase and as Decorated, so reads and writes reach
			// the same relation.
			this.Decorated = this.iRelBase;
		}

		/// <summary>
		/// property TopNodes
		/// </summary>
		public override IEnumerable<IObjectBase> TopNodes
		{
			get {
				// Top nodes are copied into a new list on each access, so the filter is applied
				// against current data every time.
				var retVal = new List<IObjectBase>();
				foreach(var obj in iRelBase.TopNodes)
				{
					if (CheckFunctor(obj))
					{
						retVal.Add(obj);
					}
				}
				return retVal;
			}
		}
		
		/// <summary>
		/// Retrieves the children of the forest
		/// </summary>
		/// <param name="t">The node in the forest</param>
		/// <returns>List of children</returns>
		public override IEnumerable<IObjectBase> Children(IObjectBase t)
		{
			// Only children accepted by CheckFunctor are returned, and the rest are hidden from
			// this view without being removed.
			var retVal = new List<IObjectBase>();
			foreach(var obj in iRelBase.Children(t))
			{
				if (CheckFunctor(obj))
				{
					retVal.Add(obj);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Adding the specified IObjectBase after the specified predecessor and as child of the specified parent
		/// </summary>
		/// <param name="obj">The object that should be added to the forest</param>
		/// <param name="parent">The parent of obj</param>
		/// <param name="follower">The predecessor oft obj. Follower is defined as left element</param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.IResult"/> <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if add was successful <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if add failed
		/// </returns>
		new public IResult Add(IObjectBase obj, IObjectBase parent, IObjectBase follower)
		{
			// A filtered-out object is not added but still reported as a result with true, so
			// callers cannot tell a skipped add from a real one by the flag alone.
			if (CheckFunctor(obj))
			{
				return Decorated.Add(obj, parent, follower);
			}
			return new Result(true, "Object was filtered");
		}

		/// <summary>
		/// Adding the specified IObjectBase enumeration after the specified predecessor and as child of the specified parent
		/// </summary>
		/// <param name="eN">eN contains all objects that should be added to the forest</param>
		/// <param name="parent">The parent of obj</param>
		/// <param name="follower">The predecessor oft obj. Follower is defined as left element</param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.IResult"/> <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if add was successful <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if add failed
		/// </returns>
		public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
		{
			IResult result = Result.Success;
			foreach (IObjectBase obj in eN)
			{
				// Every object is tried even after a failure, and one failing add is enough to
				// turn the overall result into Error.
				if (CheckFunctor(obj) && Result.Success != Decorated.Add(obj, parent, follower))
				{
					result = Result.Error;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Remove obj as child of the specified parent
		/// </summary>
		/// <param name="obj">obj should be removed to the forest</param>
		/// <param name="parent">obj will be removed as child of parent</param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.IResult"/> <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if remove was successful <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if remove failed
		/// </returns>
		new public IResult Remove(IObjectBase obj, IObjectBase parent)
		{
			// A filtered-out object is not removed and is reported with true, mirroring Add.
			if (CheckFunctor(obj))
			{
				return Decorated.Remove(obj, parent);
			}
			return new Result(true, "Object was filtered");
		}
		
		/// <summary>
		/// Removing Objects as children of the specified parent
		/// </summary>
		/// <param name="eN">Objects eN which should be removed.</param>
		/// <param name="parent">Objects will be removed as children of the parent.</param>
		/// <returns>
		/// <see cref="TorneTec.Hbc.Data.IResult"/> <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Success">TorneTec.Hbc.Data.Helpers.Misc.Result.Success</see> if remove was successful <br></br>
		/// <see cref="TorneTec.Hbc.Data.Helpers.Misc.Result.Error">TorneTec.Hbc.Data.Helpers.Misc.Result.Error</see> if remove failed
		/// </returns>
		public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
		{
			IResult result = Result.Success;
			foreach (IObjectBase obj in eN)
			{
				// CheckFunctor runs here and again inside Remove, so the predicate is evaluated
				// twice for each accepted object.
				if (CheckFunctor(obj) && Result.Success != Remove(obj, parent))
				{
					result = Result.Error;
				}
			}
			return result;
		}
	}
}
