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
  /// as entities that are link related to other link related entities. 
  /// In terms of a forest and its subforests, on could look at the parameters of the class as following: The second parameter denominates
  /// the relation of the forest (of entities) while the third parameter denominates the relation of all subforests, which are rooted on a node of 
  /// the first forest.
  /// </summary>
  public class RecursiveAccessor : DecoratorRelationAccessor
  {
    /// <summary>
    /// Relation used only to reach further records; its records are not returned themselves.
    /// </summary>
    private IRelationAccessor iRelRecursion;
    /// <summary>
    /// Relation whose children form the result; it is also the decorated relation and supplies the
    /// top nodes.
    /// </summary>
    private IRelationAccessor iRelInfo;

    private Type[][] ArgumentSchema = new Type[][] {
      new Type[] { typeof (Container), typeof (IRelationAccessor), typeof (IRelationAccessor) } };
    
    public RecursiveAccessor (IList args)
    {
      // Index 0 means args matched the single schema; anything else throws.
      int iSchemaRes = ArgumentParser.CheckArgumentSchema (args, ArgumentSchema);

      if (iSchemaRes == 0)
      {
        iRelInfo = (IRelationAccessor) args [1];
        iRelRecursion   = (IRelationAccessor) args [2];
        this.decorated = iRelInfo;
      }
      else
        throw new NotSupportedException ();
    }

    private List<IObjectBase> ProcessedElements = new List<IObjectBase> (0);

    public override IEnumerable<IObjectBase> TopNodes
    {
      get { return iRelInfo.TopNodes; }
    }

    /// <summary>
    /// Returns the link children of t and of every record reachable from t through the nested
    /// relation, each once.
    /// </summary>
    public override IEnumerable<IObjectBase> Children (IObjectBase t)
    {
      List<IObjectBase> Information = new List<IObjectBase> ();
      // Visited set is local to the call, so results never depend on earlier queries.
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
    /// Unlike the head-entity walk, every visited record contributes its own children, whether or
    /// not it has nested children.
    /// </summary>
    private void AddChildren(List<IObjectBase> Processed, List<IObjectBase> Information, 
                             IObjectBase parent)
    {
      foreach (IObjectBase oB in iRelInfo.Children(parent))
      {
        // A child reached through several paths appears once, in first-seen order.
        if (!Information.Contains(oB)) 
          Information.Add(oB);
      }
			
      foreach (IObjectBase oB in iRelRecursion.Children(parent))
      {
        // Stops cycles and repeated subtrees in the nested relation; without it recursion would
        // not end on a loop.
        if (!Processed.Contains(oB))
        {
          Processed.Add(oB);
          this.AddChildren(Processed, Information, oB);
        }
      }
    }
  }
}
