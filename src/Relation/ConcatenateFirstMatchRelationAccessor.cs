/*
 * Combines two relation accessors so that reads come from the first and fall back to the second
 * only when the first yields nothing. Writes are routed item by item: an item goes to the first
 * accessor if it accepts it, and otherwise to the second if that one does. CanAdd and CanRemove
 * fail as soon as any single item is refused by both. The constructor accepts only a Container
 * followed by the two accessors and wires the second accessor's change events into this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data.Helpers.Misc;

using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
  public class ConcatenateFirstMatchRelationAccessor : DecoratorRelationAccessor
  {
    IRelationAccessor iRel2;

    #region Argumetes

    private static Type[][] ArgumentSchema = new Type[][]
      {
        //0
        new Type[]{typeof(Container),
        typeof(IRelationAccessor), typeof(IRelationAccessor)},
      };

    #endregion

    public ConcatenateFirstMatchRelationAccessor(IList args)
    {
      int schemaId = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
      switch(schemaId)
      {
        case 0:
          Decorated = (IRelationAccessor)args[1];
          iRel2 = (IRelationAccessor)args[2];
          break;
        default:
          throw new NotSupportedException();
      }
      // The same handler instance is subscribed and unsubscribed, so disconnecting removes exactly
      // what connecting added. The handler re-raises the second accessor's changes from this
      // accessor.
      var eH = new VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>>((obj, evArgs) => 
      { 
        this.RaiseEvent(obj, evArgs); 
      });
      ChangedWrapper.ConnectFunctor = new VoidFunctor<object>((n) => 
      { 
        iRel2.Changed += eH; 
      });
      ChangedWrapper.UnConnectFunctor = new VoidFunctor<object>((n) => 
      { 
        iRel2.Changed -= eH; 
      });
    }

    public override IEnumerable<IObjectBase> TopNodes
    {
      get
      {
        var result = Decorated.TopNodes;
        // The fallback applies to the whole call, not to each node. If the first accessor has any
        // top node, none from the second are returned.
        if (!result.Any())
        {
          result = iRel2.TopNodes;
        }
        return result;
      }
    }

    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
      var result = Decorated.Children(t);
      // A parent with any children in the first accessor never shows children from the second.
      if (!result.Any())
      {
        result = iRel2.Children(t);
      }
      return result;
    }

    public override IResult CanAdd(IEnumerable<IObjectBase> eN)
    {
      foreach (var en in eN)
      {
        if (!Decorated.CanAdd(en).Succeeded && !iRel2.CanAdd(en).Succeeded) 
        {
          return Result.Error;
        }
      }
      return Result.Success;
    }

    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
      foreach(var en in eN)
      {
        // An item refused by both accessors is skipped, and the method still returns
        // Result.Success, so only CanAdd reports that case.
        if (Decorated.CanAdd(en).Succeeded)
        {
          Decorated.Add(en, parent, follower);
        }
        else if(iRel2.CanAdd(en).Succeeded)
        {
          iRel2.Add(en, parent, follower);
        }
      }
      return Result.Success;
    }

    public override IResult CanRemove(IEnumerable<IObjectBase> eN)
    {
      foreach (var en in eN)
      {
        if (!Decorated.CanRemove(en).Succeeded && !iRel2.CanRemove(en).Succeeded)
        {
          return Result.Error;
        }
      }
      return Result.Success;
    }

    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      foreach (var en in eN)
      {
        // This uses the same routing as Add: the first accessor wins whenever it reports that it
        // can remove the item.
        if (Decorated.CanRemove(en).Succeeded)
        {
          Decorated.Remove(en, parent);
        }
        else if (iRel2.CanRemove(en).Succeeded)
        {
          iRel2.Remove(en, parent);
        }
      }
      return Result.Success;
    }
  }
}
