namespace torneTec.EIF.Datamanager.Base.Relation
{
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data;
using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Tools;

#endregion

/// <summary>
/// RelationAccessor, that forwards the iterating task to a set of underlying accessors.
/// </summary>
public class RelationChainAccessor : DecoratorRelationAccessor
{
    IRelationAccessor[] iRelAccessorChain;
    Type[][] ArgumentSchema = new Type[][] {
                                                new Type[]{typeof(Container), typeof(IRelationAccessor[])},
                                            };
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    List<IObjectBase> ProcessedElements = new List<IObjectBase>(0);

    #region Construction

    public RelationChainAccessor(IList args)
    {
        switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
        {
            case 0:
                iRelAccessorChain = (IRelationAccessor[])args[1];
                break;
            default:
                throw new NotSupportedException();
        }
    }
    #endregion

    
    /// <summary>
    /// Consecutive iteration through the top nodes of the first underlying accessor.
    /// </summary>
    ///<remarks>
    /// Only that objects are regarded, which can be found by all underlying accessors.
    /// Objects from the top nodes of all other accessors are ignored.
    ///</remarks>
    public override IEnumerable<IObjectBase> TopNodes
    {
        get
        {
            // Top nodes of the first accessor are passed through every further accessor in the
            // chain as children.
            return GetChildren(1, iRelAccessorChain[0].TopNodes);
        }
    }


    #region IForest<IObjecBase) Implementation

    /// <summary>
    /// Consecutive iteration through the children of the first underlying accessor.
    /// </summary>
    /// <param name="t">Object for which children are to be searched.</param>
    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
        // The chain only starts from the first accessor's children; later accessors each add one
        // more child step.
        return GetChildren(1, iRelAccessorChain[0].Children(t));
    }
    #endregion

    
    #region Not Supported 

    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
        return new Result(false, "Not supported by relation accessor");
    }

    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
        return new Result(false, "Not supported by relation accessor");
    }
    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult CanAdd(IEnumerable<IObjectBase> eN)
    {
        return new Result(false, "Not supported by relation accessor");
    }

    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
        return new Result(false, "Not supported by relation accessor");
    }

    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
        return new Result(false, "Not supported by relation accessor");
    }
    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult CanRemove(IEnumerable<IObjectBase> eN)
    {
        return new Result(false, "Not supported by relation accessor");
    }
    ///<summary>
    /// For parsing not supported by this accessor.
    ///</summary>
    public override IResult CanRemoveRange(IObjectBase parent, long first, long count)
    {
        return new Result(false, "Not supported by relation accessor");
    }
    #endregion

    // Private methods

    private IEnumerable<IObjectBase> GetChildren(int level, IEnumerable<IObjectBase> eN)
    {
        // Past the last accessor, the current set is the result unchanged.
        if (level >= iRelAccessorChain.Length)
            return eN;

        List<IObjectBase>NewObjects = new List<IObjectBase>();

        // Each object is expanded by the accessor at this level and then by the rest of the chain;
        // duplicates are dropped in first-seen order, which costs a linear scan per insert.
        foreach (IObjectBase iObject in eN)
            foreach (IObjectBase iObjectChild in GetChildren(level + 1, iRelAccessorChain[level].Children(iObject)))
                if(!NewObjects.Contains(iObjectChild))
                    NewObjects.Add(iObjectChild);

        return NewObjects;
    }
}
}
