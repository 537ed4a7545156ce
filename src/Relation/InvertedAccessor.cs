/*
 * Shows a relation in the reverse direction. Reads go to Decorated.InverseRelation and return an
 * empty list when it is null. Writes pass each element to the single-item Add, CanAdd, Remove and
 * CanRemove of Decorated. Batch writes return Success when every element succeeds, and otherwise
 * the last failing result. Overloads without a parent always return Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TorneTec.Hbc.Data;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

using torneTec.EIF.Tools;


namespace torneTec.EIF.Datamanager.Base.Relation
{
  /// <summary>
  /// This class creates an accessor, which is an inverted accessor of a given entity. Assuming that the entity represents a forest, 
  /// the children of any node are mutated to the parents and vice versa. Simillary the nodes that were top nodes will become leafs.
  /// </summary>
    
  public class InvertedAccessor : DecoratorRelationAccessor
  {
    /// <summary>
    /// The container comes first and is only checked here; the relation comes second.
    /// </summary>
    Type[][] ArgumentSchema = new Type[][] { new Type[] { typeof(Container), typeof(IRelationAccessor) } };
    /// <summary>
    /// This shared empty list is returned for reads when Decorated has no inverse relation.
    /// </summary>
    private IList<IObjectBase> iListDummy = new List<IObjectBase>(0);
    public InvertedAccessor(IList args)
    {
      int iSchemaRes = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
      if (iSchemaRes == 0)
      {
        // The relation being inverted, and the one that receives all writes.
        Decorated = (IRelationAccessor)args[1];
      }
      else
        throw new NotSupportedException();
    }

    /// <summary>
    /// Top nodes of the inverse relation; a missing inverse yields no nodes rather than an error.
    /// </summary>
    public override IEnumerable<IObjectBase> TopNodes
    {
      get { 
            if (this.Decorated.InverseRelation  == null) 
              return iListDummy;
            return this.Decorated.InverseRelation.TopNodes; 
          }
    }

    public override IEnumerable<IObjectBase> Children(IObjectBase t) 
    {
      if (this.Decorated.InverseRelation == null) 
        return iListDummy;
      return this.Decorated.InverseRelation.Children (t); 
    }

    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent,
                                IObjectBase follower)
    {
      // An empty eN leaves WholeResult at Success.
      IResult WholeResult = Result.Success;
      IResult result = null;
      foreach (IObjectBase iB in eN) {
        result = base.Decorated.Add (parent, iB, follower);
        // A result counts as a failure unless it is the Result.Success instance itself; later
        // failures overwrite earlier ones.
        if (Result.Success != result)
          WholeResult = result;
      }
      return WholeResult;
    }

    public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent,
                                   IObjectBase follower)
    {
      IResult WholeResult = Result.Success;
      IResult result = null;
      foreach (IObjectBase iB in eN) {
        result = base.Decorated.CanAdd (parent, iB, follower);
        if (Result.Success != result)
          WholeResult = result;
      }
      return WholeResult;
    }

    public override IResult CanAdd(IEnumerable<IObjectBase> eN)
    {
      // Adding without a parent has no meaning in the inverted view.
      return Result.Error;
    }

    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      IResult WholeResult = Result.Success;
      IResult result = null;
      // The copy fixes the set of elements before any removal, so the loop does not enumerate a
      // sequence that the removals may change.
      foreach (IObjectBase iB in new List<IObjectBase>(eN)) {
        result = base.Decorated.Remove (parent, iB);
        // Unlike Add, this checks Succeeded rather than identity with Result.Success.
        if (!result.Succeeded)
          WholeResult = result;
      }
      return WholeResult;
    }

    public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      IResult WholeResult = Result.Success;
      IResult result = null;
      foreach (IObjectBase iB in eN) {
        result = base.Decorated.CanRemove (parent, iB);
        if (!result.Succeeded)
          WholeResult = result;
      }
      return WholeResult;
    }

    public override IResult CanRemove(IEnumerable<IObjectBase> eN)
    {
      // Removing without a parent is rejected, as with the matching CanAdd overload.
      return Result.Error;
    }

    public override IResult CanRemoveRange(IObjectBase parent, long first,
                                           long count)
    {
      // Range removal by position is not offered in the inverted view.
      return Result.Error;
    }
  }
}
