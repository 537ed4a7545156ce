/*
 * Wraps a relation accessor and filters its top nodes and children by a flags value read from each
 * object's "Flags" data accessor, caching the filtered results. The flag and inverse-flag getters
 * are called on every read, so the filter can change between calls. A flush getter decides whether
 * the whole cache is dropped first; when none is given, every read drops it. Adding or removing
 * objects drops only cache entries whose flags key is covered by the object's own flags, then
 * passes the change on to the wrapped accessor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using Forest = System.Collections.Generic.IEnumerable<TorneTec.Hbc.Data.IObjectBase>;
using TorneTec.Hbc.Data.Helpers.Misc;

using torneTec.EIF.Tools;
using torneTec.EIF.Datamanager.Function;

namespace torneTec.EIF.Datamanager.Base.Relation
{
    public class FlagableAccessor<T> : DecoratorRelationAccessor where T : IConvertible
    {
        #region fields 
      
        Access access;

        /// <summary>
        /// Read at every TopNodes or Children call; the pair forms the cache key and is passed to
        /// Flagable.GetObjects.
        /// </summary>
        Func<T> FlagsGetter;
        Func<T> FlagsInvGetter;
        Func<bool> FlushGetter;

        /// <summary>
        /// Both caches are keyed first by flags, then by flagsInv (children also by parent);
        /// Flush(value) drops a whole flags entry, so every flagsInv result under it goes at once.
        /// </summary>
        Dictionary<T, Dictionary<T, Forest>> cacheTopNodes = new Dictionary<T, Dictionary<T, Forest>>();
        Dictionary<T, Dictionary<Tuple<T, IObjectBase>, Forest>> cacheChilds = new Dictionary<T, Dictionary<Tuple<T, IObjectBase>, Forest>>();

        IDataAccessor<T> iDatFlags;

        #endregion

        #region constrcutors

        readonly Type[][] ArgumentSchema = new Type[][] {
            new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(T), typeof(T) },
            new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(T), typeof(T), typeof(Func<bool>) },
            new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(Func<T>), typeof(Func<T>) },
            new Type[] { typeof(Container), typeof(IRelationAccessor), typeof(Func<T>), typeof(Func<T>), typeof(Func<bool>) }
            };

        public FlagableAccessor(Access Access, IList args)
        {
            // Schemas 0 and 1 take fixed flag values and wrap them in getters that read args[2]
            // and args[3] on each call, so all four forms share one field layout. Schemas 1 and 3
            // add the flush getter.
            switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
            {
                case 0:
                    InitMembers((Container)args[0], (IRelationAccessor)args[1], () => (T)args[2], () => (T)args[3], null);
                    break;
                case 1:
                    InitMembers((Container)args[0], (IRelationAccessor)args[1], () => (T)args[2], () => (T)args[3], (Func<bool>)args[4]);
                    break;
                case 2:
                    InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<T>)args[2], (Func<T>)args[3], null);
                    break;
                case 3:
                    InitMembers((Container)args[0], (IRelationAccessor)args[1], (Func<T>)args[2], (Func<T>)args[3], (Func<bool>)args[4]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region initialization

        void InitMembers(Container Handle, IRelationAccessor iRelBase, Func<T> FlagsGetter, Func<T> FlagsInvGetter, Func<bool> FlushGetter)
        {
            // The Access comes from the Container, and the filter's flag values come from its data
            // accessor named "Flags", read as T.
            this.access = Handle.Get<Access>();
            this.Decorated = iRelBase;

            this.iDatFlags = this.access.DataAspect.GetDataAccessor<T>("Flags");

            this.FlagsGetter = FlagsGetter;
            // Without a flush getter every read flushes, so results are filtered afresh on each
            // call and the cache keeps only the latest result.
            this.FlushGetter = FlushGetter ?? (() => true);
            this.FlagsInvGetter = FlagsInvGetter;
        }

        #endregion

        #region RelationAccessor
        public override Forest TopNodes
        {
            get {
                //calculate flags
                T flags = FlagsGetter();
                T flagsInv = FlagsInvGetter();

                bool flush = FlushGetter();

                // The flush runs before the lookup, so any entry added below is built from the
                // current state of the wrapped accessor.
                if (flush) {
                    Flush();
                }

                //no cache for master
                if (!cacheTopNodes.ContainsKey(flags)) {
                    cacheTopNodes.Add(flags, new Dictionary<T, Forest>());
                }
                //no cach with this flag
                if (!cacheTopNodes[flags].ContainsKey(flagsInv)) {
                    //filter by flags and cache result
                    cacheTopNodes[flags].Add(flagsInv, Flagable.GetObjects(Decorated.TopNodes, iDatFlags, flags, flagsInv));
                }
                //return cache
                return cacheTopNodes[flags][flagsInv];
            }
        }

        public override Forest Children(IObjectBase t)
        {
            //calculate flags
            T flags = FlagsGetter();
            T flagsInv = FlagsInvGetter();
            var key = Tuple.Create(flagsInv, t);

            bool flush = FlushGetter();

            // A flush empties both caches, so here the flags entry is created unconditionally and
            // filled for this parent. The else branch is the usual create-if-missing path.
            if (flush) {
                Flush();
                cacheChilds.Add(flags, new Dictionary<Tuple<T, IObjectBase>, Forest>());
                cacheChilds[flags].Add(key, Flagable.GetObjects(Decorated.Children(t), iDatFlags, flags, flagsInv));
            } else {
                //no cache for master
                if (!cacheChilds.ContainsKey(flags)) {
                    cacheChilds.Add(flags, new Dictionary<Tuple<T, IObjectBase>, Forest>());
                }

                //no cach with this flag
                if (!cacheChilds[flags].ContainsKey(key)) {
                    //filter by flags and cache result
                    cacheChilds[flags].Add(key, Flagable.GetObjects(Decorated.Children(t), iDatFlags, flags, flagsInv));
                }
            }
            //return cache
            return cacheChilds[flags][key];
        }

        /// <summary>
        /// Only the cache entries whose flags the object's own flag value has are dropped; entries
        /// under other flags keys stay as they were.
        /// </summary>
        public IResult Add(IObjectBase obj, IObjectBase parent, IObjectBase follower)
        {
            //flush cache (for onlly this kind)
            T value = iDatFlags.GetValue(obj);
            //flush
            this.Flush(value);

            //add
            return Decorated.Add(obj, parent, follower);

        }

        /// <summary>
        /// Each item goes through the single-object Add, so each flushes by its own flags. A
        /// failing item turns the result into Result.Error, but the remaining items are still
        /// added.
        /// </summary>
        public override IResult Add(Forest eN, IObjectBase parent, IObjectBase follower)
        {
            IResult result = Result.Success;
            foreach (IObjectBase item in eN) {
                if (!(this.Add(item, parent, follower) == Result.Success)) {
                    result = Result.Error;
                }
            }
            return result;
        }

        public IResult Remove(IObjectBase obj, IObjectBase parent)
        {
            //flush cache (for onlly this kind)
            T value = iDatFlags.GetValue(obj);
            //flush
            this.Flush(value);

            //remove
            return Decorated.Remove(obj, parent);

        }

        /// <summary>
        /// As with Add, each item is removed with its own flags flush, and any failure makes the
        /// overall result Result.Error.
        /// </summary>
        public override IResult Remove(Forest eN, IObjectBase parent)
        {
            IResult result = Result.Success;
            foreach (IObjectBase item in eN) {
                if (!(this.Remove(item, parent) == Result.Success)) {
                    result = Result.Error;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces both dictionaries rather than clearing them, so the cached results for every
        /// flags key are dropped.
        /// </summary>
        void Flush()
        {
            cacheChilds = new Dictionary<T, Dictionary<Tuple<T, IObjectBase>, Forest>>();
            cacheTopNodes = new Dictionary<T, Dictionary<T, Forest>>();
        }

        void Flush(T value)
        {
            // A cached flags key is dropped when all of its bits are set in value. For example,
            // value 0b0110 drops keys 0b0100, 0b0110 and 0, but keeps 0b0001.
            var raw = value.ToUInt64(null);
            Func<T, bool> reached = f => { var rawFlags = f.ToUInt64(null); return (rawFlags & raw) == rawFlags; };
            // The keys are copied with ToList before removal because a dictionary can't be changed
            // while its key collection is being enumerated.
            foreach (var flags in cacheChilds.Keys.Where(reached).ToList())
                cacheChilds.Remove(flags);
            foreach (var flags in cacheTopNodes.Keys.Where(reached).ToList())
                cacheTopNodes.Remove(flags);
        }
        #endregion
    }
}
