namespace torneTec.EIF.Datamanager.Base.Relation
{
#region Using Directives

using System.Collections;
using System.Collections.Generic;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data;

#endregion

/// <summary>
/// RelationAccessor returning always an empty set of objects.
/// </summary>
public class InvalidAccessor : DecoratorRelationAccessor
{
    /// <summary>
    /// One shared empty list is handed out for every query, so callers must not add to it.
    /// </summary>
    List<IObjectBase> emptyList = new List<IObjectBase>();

    /// <summary>
    /// The arguments are accepted for the generator signature but not used.
    /// </summary>
    public InvalidAccessor(IList args)
    {
    }

   
    /// <summary>
    /// Returns always an empty set.
    /// </summary>
    public override IEnumerable<IObjectBase> TopNodes
    {
        get
        {
            return emptyList;
        }
    }


    #region IForest<IObjecBase) Implementation
    /// <summary>
    /// Returns always an empty set.
    /// </summary>
    /// <param name="t">Not regarded.</param>
    /// <returns>Returns always an empty set.</returns>
    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
        return emptyList;
    }

    /// <summary>
    /// Does nothing and returns result error.
    /// </summary>
    /// <param name="eN">Not regarded.</param>
    /// <param name="parent">Not regarded.</param> 
    /// <param name="follower">Not regarded.</param>
    /// <returns>Returns always result error.</returns>
    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
        return Result.Error;
    }

    public override IResult CanAdd(IEnumerable<IObjectBase> eN)
    {
        return Result.Error;
    }

    public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
        return Result.Error;
    }

    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
        return Result.Error;
    }

    public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
        return Result.Error;
    }

    public override IResult CanRemoveRange(IObjectBase parent, long first, long count)
    {
        return Result.Error;
    }
    #endregion
}
}
