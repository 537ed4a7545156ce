/*
 * Wraps another relation accessor and caches, per address, the top nodes and children that
 * Function.Addressable.GetObjects returns from the decorated accessor's nodes. The address comes
 * from a getter read on every call. A flush getter decides before each read whether both caches
 * are emptied, and without one every read empties them. Adding or removing an object first drops
 * only the cache entries for that object's own address and then hands the change to the decorated
 * accessor.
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
using TorneTec.Hbc.Data.Management;

using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
  public class AddressableAccessor : DecoratorRelationAccessor
  {
    private Access access = null;
    private Access kernel = null;

    private Func<ulong> AddressGetter;
    private Func<bool> FlushGetter;

    private IDataAccessor<ulong> iDatAddress;

    #region Caching

    private Dictionary<ulong, IEnumerable<IObjectBase>> cacheTopNodes = new Dictionary<ulong, IEnumerable<IObjectBase>>();
    private Dictionary<Tuple<ulong, IObjectBase>, IEnumerable<IObjectBase>> cacheChilds = new Dictionary<Tuple<ulong, IObjectBase>, IEnumerable<IObjectBase>>();

    #endregion

    #region Argumetes

    /// <summary>
    /// The row index returned by ArgumentParser.CheckArgumentSchema selects the constructor case.
    /// The address is either a fixed ulong or a getter, each with or without a flush getter, and a
    /// Container always comes first and last.
    /// </summary>
    private Type[][] ArgumentSchema = new Type[][]
      {//0
        new Type[]{typeof(Container),
        typeof(ulong), typeof(Container)},
      //1
        new Type[]{typeof(Container), 
        typeof(ulong), typeof(Func<bool>), typeof(Container)},
      //2
        new Type[]{typeof(Container),
        typeof(Func<ulong>), typeof(Container)},
      //3
        new Type [] {typeof(Container), 
          typeof(Func<ulong>), typeof(Func<bool>), typeof(Container)}
      };

    #endregion

    public AddressableAccessor(IList args)
    {
      switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
      {
        case 0:
          // A fixed address is wrapped in a lambda so the rest of the class deals only with
          // getters. The lambda casts args[1] on each call, so the list stays referenced.
          InitMembers((Container)args[0], () => (ulong)args[1], null, (Container)args[2]);
          break;
        case 1:
          InitMembers((Container)args[0], () => (ulong)args[1], (Func<bool>)args[2], (Container)args[3]);
          break;
        case 2:
          InitMembers((Container)args[0], (Func<ulong>)args[1], null, (Container)args[2]);
          break;
        case 3:
          InitMembers((Container)args[0], (Func<ulong>)args[1], (Func<bool>)args[2], (Container)args[3]);
          break;

        default:
          throw new NotSupportedException();
      }
    }

    private void InitMembers(Container Handle, Func<ulong> AddressGetter, Func<bool> FlushGetter, Container Flags)
    {
      access = Handle.Get<Access>();
      kernel = Handle.Get<Access>("DataKernel");
      Decorated = Handle.Get<IRelationAccessor>("torneTec_EIF_Addressable");
      // An "Address" accessor supplied in the handle takes precedence, and otherwise the one from
      // the access's data aspect is used.
      iDatAddress = Handle.Get<IDataAccessor<ulong>>("Address") ?? access.DataAspect.GetDataAccessor<ulong>("Address");
      this.AddressGetter = AddressGetter;
      // With no flush getter, every read clears both caches, so cached results are reused only
      // when a getter returning false is supplied.
      this.FlushGetter = FlushGetter ?? (() => {return true;} );
    }


    public override IEnumerable<IObjectBase> TopNodes
    {
      get
      {
        // The address is read before any flush, and an entry is built only on a miss. For example,
        // two reads at address 5 with flush false return the same stored enumerable, while a read
        // at address 6 adds a second entry.
        var Address = AddressGetter();
        bool flush = FlushGetter();
        if (flush)
        {
          Flush();
        }
        if (!cacheTopNodes.ContainsKey(Address))
        {
          cacheTopNodes.Add(Address, Function.Addressable.GetObjects(Decorated.TopNodes, iDatAddress, Address));
        }

        return cacheTopNodes[Address];
        
      }
    }

    #region Overwride: IRelationAccessor

    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
      var Address = AddressGetter();
      bool flush = FlushGetter();
      if (flush)
      {
        Flush();
      }
      // Tuple.Create gives value equality on (address, parent), so the same parent under different
      // addresses gets separate entries.
      var key = Tuple.Create(Address, t);
      if (!cacheChilds.ContainsKey(key))
      {
        cacheChilds.Add(key, Function.Addressable.GetObjects(Decorated.Children(t), iDatAddress, Address));
      }

      return cacheChilds[key];
    }

    public IResult Add(IObjectBase obj, IObjectBase parent, IObjectBase follower)
    {
      var address = iDatAddress.GetValue(obj);
      // Only entries for this object's own address are dropped, and cached results for other
      // addresses stay.
      Flush(address);
      return Decorated.Add(obj, parent, follower);
    }


    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
      var result = Result.Success;
      foreach (var en in eN)
      {
        // A failing item marks the whole result as an error but does not stop the remaining items
        // from being added.
        if (Result.Success != Add(en, parent, follower))
        {
          result = Result.Error;
        }
      }
      return result;
    }

    public IResult Remove(IObjectBase obj, IObjectBase parent)
    {
      var address = iDatAddress.GetValue(obj);
      Flush(address);
      return Decorated.Remove(obj, parent);
    }

    public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
    {
      var result = Result.Success;
      foreach (var en in eN)
      {
        if (Result.Success != Remove(en, parent))
        {
          result = Result.Error;
        }
      }
      return result;
    }

    #endregion

    private void Flush()
    {
      cacheChilds = new Dictionary<Tuple<ulong, IObjectBase>, IEnumerable<IObjectBase>>();
      cacheTopNodes = new Dictionary<ulong, IEnumerable<IObjectBase>>();
    }

    private void Flush(ulong address)
    {
      // Matching keys are copied with ToList first, because removing from a Dictionary while
      // enumerating its Keys throws InvalidOperationException.
      foreach (var key in cacheChilds.Keys.Where(k => k.Item1 == address).ToList())
      {
        cacheChilds.Remove(key);
      }
      if (cacheTopNodes.ContainsKey(address))
      {
        cacheTopNodes.Remove(address);
      }
    }

  }
}
