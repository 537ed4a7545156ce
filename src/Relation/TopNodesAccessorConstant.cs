namespace torneTec.EIF.Datamanager.Base.Relation
{
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data;
using System.Linq;

#endregion

/// <summary>
/// Top nodes accessor class with predefined set of top nodes.
/// </summary>
public class TopNodesAccessorConstant : DecoratorRelationAccessor
{
    /// <summary>
    /// Replaced by a concatenated sequence on each Add, so enumeration always sees the combined
    /// set.
    /// </summary>
    IEnumerable<IObjectBase> iObjectBaseList;

    /// <summary>
    /// Standard opcode constructor 
    /// </summary>
    /// <param name="iObjectBaseList">Predefined set of top nodes</param>
    public TopNodesAccessorConstant(IEnumerable<IObjectBase> iObjectBaseList)
    {
        this.iObjectBaseList = iObjectBaseList;
    }
    /// <summary>
    /// Generator method constructor 
    /// </summary>
    /// <param name="args">args[0] = handle, args[1] = eN (IEnumerable&lt;IObjectBase&gt;)</param>
    public TopNodesAccessorConstant(IList args)
    {
        // args[0] is not read; only the object set in args[1] is used.
        iObjectBaseList = (IEnumerable<IObjectBase>)args[1];
    }

    /// <summary>
    /// Returns predefined top nodes.
    /// </summary>
    public override IEnumerable<IObjectBase> TopNodes
    {
        get
        {
            return iObjectBaseList;
        }
    }

    #region IForest<IObjecBase) Implementation

    /// <summary>
    /// Returns always predefined set of top nodes.
    /// </summary>
    /// <param name="t">Not regarded</param>
    public override IEnumerable<IObjectBase> Children( IObjectBase t)
    {
        // Every object gets the same set as its children, the same as the top nodes.
        return iObjectBaseList;
    }
  
    /// <summary>
    /// Check, whether elements can be added to the top nodes
    /// </summary>
    /// <param name="eN">Set of top nodes</param>
    /// <returns>True, always</returns>
    public override IResult CanAdd(IEnumerable<IObjectBase> eN)
    {
        return Result.Success;
    }

    /// <summary>
    /// Adds set of tops nodes to existing set of top nodes
    /// </summary>
    /// <param name="eN">Additional set of tops nodes</param>
    /// <param name="parent">Returns Result.Error, if not null</param>
    /// <param name="follower">Returns Result.Error, if not null</param>
    /// <returns>True on succes, or false on error</returns>
    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
        // Top nodes have no parent or position, so adding below a parent or before a follower is
        // refused.
        if (parent != null)
            return Result.Error;
        if (follower != null)
            return Result.Error;
        // Concat is deferred, so later changes to the added sequence are still seen when the set
        // is enumerated.
        iObjectBaseList = iObjectBaseList.Concat(eN);
        return Result.Success;
    }

    /// <summary>
    /// Check, whether elements can be removed from top node set.
    /// </summary>
    /// <param name="eN">Not regarded</param>
    /// <returns>Not supported (throws exception)</returns>
    public override IResult CanRemove(IEnumerable<IObjectBase> eN)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Removes objects from top node set
    /// </summary>
    /// <param name="eN">Set of objects, which shall be removed from top node set</param>
    /// <param name="parent">should be null, because of tit is a root accessor</param>
    /// <returns>Not supported (throws exception)</returns>
    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
        throw new NotSupportedException();
    }
    #endregion
}
}
