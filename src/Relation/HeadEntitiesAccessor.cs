using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

using torneTec.EIF.Tools;


namespace torneTec.EIF.Datamanager.Base.Relation
{
  /// <summary>
  /// This class creates an acessor, which is a relation accessor of both entities, i.e. all entities which are link related aswell 
  /// as entities that are head entities of one of those entities. 
  /// In terms of a forest and its subforests, on could look at the parameters of the class as following: The second parameter denominates
  /// the relation of the forest (of entities) while the third parameter denominates the relation of all subforests, which are rooted on a node of 
  /// the first forest.
  /// </summary>
  public class HeadEntitiesAccessor : DecoratorRelationAccessor
  {
    /// <summary>
    /// Relation followed to walk nested links; records it reaches are visited but never returned
    /// themselves.
    /// </summary>
    private IRelationAccessor iRelRecursion;
    /// <summary>
    /// Relation whose children of the end records of the nested walk form the result.
    /// </summary>
    private IRelationAccessor iRelHeadEntities;

    /// <summary>
    /// Only one accepted shape: a container, then the head-entities relation, then the nested
    /// relation.
    /// </summary>
    private Type[][] ArgumentSchema = new Type[][] {
      new Type[] { typeof (Container), typeof (IRelationAccessor), typeof (IRelationAccessor) } };

    public HeadEntitiesAccessor (IList args)
    {
      // Index 0 means args matched the single schema above; anything else is rejected by throwing.
      int iSchemaRes = ArgumentParser.CheckArgumentSchema (args, ArgumentSchema);

      if (iSchemaRes == 0)
      {
        iRelHeadEntities = (IRelationAccessor) args [1];
        iRelRecursion   = (IRelationAccessor) args [2];
      }
      else
        throw new NotSupportedException ();
    }

    private List<IObjectBase> ProcessedElements = new List<IObjectBase> (0);

    public override IEnumerable<IObjectBase> TopNodes
    {
      get { return iRelHeadEntities.TopNodes; }
    }

    /// <summary>
    /// Collects head entities of every end record reachable from t through the nested relation,
    /// without duplicates.
    /// </summary>
    public override IEnumerable<IObjectBase> Children (IObjectBase t)
    {
      List<IObjectBase> Information = new List<IObjectBase> ();
      // Fresh per call, so separate calls never share visited state and results do not depend on
      // earlier queries.
      List<IObjectBase> Processed   = new List<IObjectBase> ();
      AddChildren (Processed, Information, t);
      return Information;
    }

    public override IResult Add (IEnumerable<IObjectBase> eN, IObjectBase parent,
                                 IObjectBase follower)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    public override IResult CanAdd (IEnumerable<IObjectBase> eN, IObjectBase parent,
                                    IObjectBase follower)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    public override IResult CanAdd (IEnumerable<IObjectBase> eN)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    public override IResult Remove (IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    public override IResult CanRemove (IEnumerable<IObjectBase> eN,
                                       IObjectBase parent)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    public override IResult CanRemove (IEnumerable<IObjectBase> eN)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    public override IResult CanRemoveRange (IObjectBase parent, long first,
                                            long count)
    {
      return new Result (false, "Not supported by relation accessor");
    }

    /// <summary>
    /// A record with no nested children counts as an end record and contributes its head entities;
    /// a record with nested children contributes only through them.
    /// </summary>
    private void AddChildren(List<IObjectBase> Processed, List<IObjectBase> Information, 
                             IObjectBase parent)
    {
      IEnumerable<IObjectBase> Subtrees = iRelRecursion.Children(parent);
      // Any() enumerates the nested children once here and again in the loop below, so that
      // relation is queried twice.
      if (!Subtrees.Any()) {
        foreach (IObjectBase oB in iRelHeadEntities.Children (parent))
        {
          // A head entity shared by several end records is listed once, in first-seen order.
          if (!Information.Contains(oB)) 
            Information.Add(oB);
        }
      }
      else
      {
        foreach (IObjectBase oB in Subtrees)
        {
          // Guards against cycles and shared subtrees in the nested relation; without it a loop
          // would recurse until the stack overflows.
          if (!Processed.Contains(oB))
          {
            Processed.Add(oB);
            this.AddChildren(Processed, Information, oB);
          }
        }
      }
    }
  }
}
