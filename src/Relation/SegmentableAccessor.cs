/*
 * Wraps a relation accessor and caches, per address, the top nodes and children that
 * Function.Segmentable.GetObjects returns using each object's "Address" start and "AddressEnd" end
 * values. An address getter is read on each call, and a flush getter decides before each read
 * whether both caches are emptied. Without an address getter the caches are bypassed and the
 * decorated nodes are used directly. A filter other than None then passes the nodes, the matching
 * slave nodes and a generator function to Function.Segmentable.Filter. Adding or removing an
 * object drops the cache entries whose address falls within that object's start-to-end range
 * before delegating.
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
  using FilterFlags = Datamanager.Function.Segmentable.FilterFlags;
  public class SegmentableAccessor : DecoratorRelationAccessor
  {
    private Access access = null;
    private Access kernel = null;

    private Func<ulong> AddressGetter;
    private Func<bool> FlushGetter;

    private IDataAccessor<ulong> iDatAddress;
    private IDataAccessor<ulong> iDatAddressEnd;

    private IRelationAccessor iRelSlave;

    /// <summary>
    /// Both caches are keyed by address, the child cache also by parent node.
    /// </summary>
    private Dictionary<ulong, IEnumerable<IObjectBase>> cacheTopNodes = new Dictionary<ulong, IEnumerable<IObjectBase>>();
    private Dictionary<Tuple<ulong, IObjectBase>, IEnumerable<IObjectBase>> cacheChilds = new Dictionary<Tuple<ulong, IObjectBase>, IEnumerable<IObjectBase>>();
    /// <summary>
    /// The generator is handed to Function.Segmentable.Filter, and it is set only by schema case 4.
    /// </summary>
    private Func<ulong, ulong, List<IObjectBase>, IObjectBase> GeneratorFunctor;

    /// <summary>
    /// Cases 0 to 3 set this to None, so the slave accessor is consulted only for accessors built
    /// through case 4.
    /// </summary>
    private FilterFlags Filter;

    public SegmentableAccessor(IList args)
    {
      switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
      {
        case 0:
          // Passing null for both accesses and both relation accessors means these cases take them
          // solely from the handle.
          InitMembers((Container)args[0], null, null, null, null, () => (ulong)args[1], null, null, FilterFlags.None, (Container)args[2]);
          break;
        case 1:
          InitMembers((Container)args[0], null, null, null, null, () => (ulong)args[1], (Func<bool>)args[2], null, FilterFlags.None, (Container)args[3]);
          break;
        case 2:
          InitMembers((Container)args[0], null, null, null, null, (Func<ulong>)args[1], null, null, FilterFlags.None, (Container)args[2]);
          break;
        case 3:
          InitMembers((Container)args[0], null, null, null, null, (Func<ulong>)args[1], (Func<bool>)args[2], null, FilterFlags.None, (Container)args[3]);
          break;
        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// This constructor accepts the same four handle-based schemas as the other one, plus case 4,
    /// which takes its accesses from the parameters instead of from the handle.
    /// </summary>
    public SegmentableAccessor(Access Access, Access AccessBase, IList args)
    {
      switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
      {
        case 0:
          InitMembers((Container)args[0], null, null, null, null, () => (ulong)args[1], null, null, FilterFlags.None, (Container)args[2]);
          break;
        case 1:
          InitMembers((Container)args[0], null, null, null, null, () => (ulong)args[1], (Func<bool>)args[2], null, FilterFlags.None, (Container)args[3]);
          break;
        case 2:
          InitMembers((Container)args[0], null, null, null, null, (Func<ulong>)args[1], null, null, FilterFlags.None, (Container)args[2]);
          break;
        case 3:
          InitMembers((Container)args[0], null, null, null, null, (Func<ulong>)args[1], (Func<bool>)args[2], null, FilterFlags.None, (Container)args[3]);
          break;

        case 4:
          // Case 4 passes no address getter, so reads skip the caches. Its filter string must name
          // a FilterFlags member, or Enum.Parse throws an ArgumentException.
          InitMembers(new Container("Dummy", "Dummy for initialization"), 
            Access, 
            AccessBase,
            (IRelationAccessor)args[1], 
            (IRelationAccessor)args[2], 
            null, 
            null, 
            (Func<ulong, ulong, List<IObjectBase>, IObjectBase>)args[3],
            (torneTec.EIF.Datamanager.Function.Segmentable.FilterFlags)Enum.Parse(typeof(torneTec.EIF.Datamanager.Function.Segmentable.FilterFlags), (string)args[4]), 
            new Container("Flags", "Dummy Flags"));
          break;


        default:
          throw new NotSupportedException();
      }
    }

    private void InitMembers(Container Handle, Access Access, Access AccessBase,
      IRelationAccessor iRelSegmentableBase, IRelationAccessor iRelSegmentableSecond, 
      Func<ulong> AddressGetter, Func<bool> FlushGetter,
      Func<ulong, ulong, List<IObjectBase>, IObjectBase> GeneratorFunctor,
      torneTec.EIF.Datamanager.Function.Segmentable.FilterFlags Filter,
      Container Flags)
    {
      // Each member prefers the handle's entry, and the explicit argument is used when the handle
      // yields null, which is how case 4's dummy handle gets its values.
      this.access = Handle.Get<Access>() ?? Access;
      kernel = Handle.Get<Access>("DataKernel") ?? AccessBase;
      Decorated = Handle.Get<IRelationAccessor>("torneTec_EIF_Segmentable") ?? iRelSegmentableBase;
      iRelSlave = Handle.Get<IRelationAccessor>("torneTec_EIF_Segmentable_Slave") ?? iRelSegmentableSecond;
      iDatAddress = Handle.Get<IDataAccessor<ulong>>("Address") ?? access.DataAspect.GetDataAccessor<ulong>("Address");
      iDatAddressEnd = Handle.Get<IDataAccessor<ulong>>("AddressEnd") ?? access.DataAspect.GetDataAccessor<ulong>("AddressEnd");
      this.AddressGetter = AddressGetter;
      // With no flush getter, every cached read clears both caches before looking up the address.
      this.FlushGetter = FlushGetter ?? (() => { return true; });
      this.GeneratorFunctor = GeneratorFunctor;
      this.Filter = Filter;
    }

    public override IEnumerable<IObjectBase> TopNodes
    {
      get
      {
        IEnumerable<IObjectBase> enumerable = null;
        // A null address getter, as in case 4, means no address is applied and the caches stay
        // unused.
        if (AddressGetter != null)
        {
          ulong Address = AddressGetter();
          bool flush = FlushGetter();
          if (flush)
          {
            Flush();
          }
          if (!cacheTopNodes.ContainsKey(Address))
          {
            cacheTopNodes.Add(Address, Function.Segmentable.GetObjects(Decorated.TopNodes, iDatAddress, iDatAddressEnd, Address));
          }
          enumerable = cacheTopNodes[Address];
        }
        else
        {
          enumerable = Decorated.TopNodes;
        }
        // Filtering runs after the cache lookup on every call, so the filtered result itself is
        // never cached.
        if (Filter != FilterFlags.None)
        {
          enumerable = Function.Segmentable.Filter(enumerable, iRelSlave.TopNodes, iDatAddress, iDatAddressEnd, GeneratorFunctor, Filter);
        }
        return enumerable;
      }
    }

    #region Overwride: IRelationAccessor

    public override IEnumerable<IObjectBase> Children(IObjectBase t)
    {
      IEnumerable<IObjectBase> enumerable = null;
      if (AddressGetter != null)
      {
        ulong Address = AddressGetter();
        bool flush = FlushGetter();
        if (flush)
        {
          Flush();
        }
        var key = Tuple.Create(Address, t);
        if (!cacheChilds.ContainsKey(key))
        {
          cacheChilds.Add(key, Function.Segmentable.GetObjects(Decorated.Children(t), iDatAddress, iDatAddressEnd, Address));
        }
        enumerable = cacheChilds[key];
      }
      else
      {
        enumerable = Decorated.Children(t);
      }
      if (Filter != FilterFlags.None)
      {
        enumerable = Function.Segmentable.Filter(enumerable, iRelSlave.Children(t), iDatAddress, iDatAddressEnd, GeneratorFunctor, Filter);
      }
      return enumerable;
    }

    /// <summary>
    /// This hides rather than overrides the base Add. It only drops the cache entries for the
    /// addresses the object covers before delegating.
    /// </summary>
    public IResult Add(IObjectBase obj, IObjectBase parent, IObjectBase follower)
    {
      var address = iDatAddress.GetValue(obj);
      Flush(address, iDatAddressEnd.GetValue(obj));
      return Decorated.Add(obj, parent, follower);
    }

    public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
    {
      var result = Result.Success;
      foreach(var en in eN)
      {
        // A failing item marks the result as an error, but the loop still adds the remaining
        // items.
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
      Flush(address, iDatAddressEnd.GetValue(obj));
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

    private void Flush(ulong address, ulong addressEnd)
    {
      // The range is inclusive at both ends. For example, an object spanning 100 to 199 removes
      // child entries keyed at 100 and 150 but keeps those at 50 and 200. ToList copies the keys
      // first so that removal does not disturb the enumeration.
      foreach (var key in cacheChilds.Keys.Where(k => address <= k.Item1 && k.Item1 <= addressEnd).ToList())
      {
        cacheChilds.Remove(key);
      }
      // Top-node entries are dropped over the same inclusive address range as the child entries.
      foreach (var key in cacheTopNodes.Keys.Where(k => address <= k && k <= addressEnd).ToList())
      {
        cacheTopNodes.Remove(key);
      }
    }

    #region Argumets

    /// <summary>
    /// Field initializers run before any constructor body, so this instance field is ready even
    /// though it is declared after the constructors that read it.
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
          typeof(Func<ulong>), typeof(Func<bool>), typeof(Container)},
      //4
        new Type [] {typeof(Container),
          typeof(IRelationAccessor),
          typeof(IRelationAccessor),
          typeof(Func<ulong, ulong, List<IObjectBase>, IObjectBase>),
          typeof(string)
          }
      };

    #endregion
  }
}
