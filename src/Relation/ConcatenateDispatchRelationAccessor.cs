/*
 * Presents two relation accessors as one. Top nodes and children are the first relation's entries
 * followed by the second's. Add and remove requests are dispatched to each relation that accepts
 * the object. Change events from the second relation are re-raised as this accessor's own, and the
 * wrapper's functors attach and detach that forwarding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using Misc = TorneTec.Hbc.Data.Helpers.Misc;

namespace torneTec.EIF.Datamanager.Base.Relation
{
    public class ConcatenateDispatchRelationAccessor : DecoratorRelationAccessor
    {
        public override IEnumerable<IObjectBase> TopNodes
        {
            get
            {
                // Concat is lazy, so the combined sequence reflects both relations at the moment
                // it is enumerated, not when this getter runs.
                return Decorated.TopNodes.Concat(iRel2.TopNodes);
            }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase t)
        {
            IEnumerable<IObjectBase> retValue = Decorated.Children(t);
            IEnumerable<IObjectBase> list2 = iRel2.Children(t);
            
            return retValue.Concat(list2);
        }

        private static System.Type[][] ArgumentSchema =
        {
            new System.Type[] { typeof(Container), typeof(IRelationAccessor), typeof(IRelationAccessor) }
        };

        private IRelationAccessor iRel2;
        public ConcatenateDispatchRelationAccessor(System.Collections.IList args)
        {
            // Exactly one schema is accepted: a Container followed by two relations, and the first
            // becomes Decorated. Anything else throws.
            int argSchema = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            switch (argSchema)
            {
                case 0:
                    Decorated = (IRelationAccessor)args[1];
                    iRel2 = (IRelationAccessor)args[2];
                    break;
                default:
                    throw new NotSupportedException();
            }

            #region construct EventHandler delegator
            // One delegate instance is shared by subscribe and unsubscribe, so the -= removes
            // exactly the handler that += added.
            VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>> eH = new VoidFunctor<IForest<IObjectBase>, ForestChangedEventArgs<IObjectBase>>((obj, evArgs) => { this.RaiseEvent(obj, evArgs); });

            // Subscription to the second relation is left to the wrapper's connect functor instead
            // of happening in the constructor.
            ChangedWrapper.ConnectFunctor = new VoidFunctor<object>((n) =>
            {
                iRel2.Changed += eH;
            });

            // Code to deregister for events on the second relation accessor
            ChangedWrapper.UnConnectFunctor = new VoidFunctor<object>((n) =>
            {
                iRel2.Changed -= eH;
            });
            #endregion
        }

        public override IResult CanAdd(IEnumerable<IObjectBase> eN)
        {
            foreach (var entry in eN)
            {
                // An object fails only when neither relation can take it. One relation accepting
                // it is enough.
                if (!Decorated.CanAdd(entry).Succeeded && !iRel2.CanAdd(entry).Succeeded)
                {
                    return Misc.Result.Error;
                }
            }
            return Misc.Result.Success;
        }

        public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
        {
            foreach (var entry in eN)
            {
                // The two checks are independent. An object both relations accept is added to
                // both, and an object neither accepts is skipped. Success is returned regardless
                // of the inner Add results.
                if (Decorated.CanAdd(entry).Succeeded)
                {
                    Decorated.Add(entry, parent, follower);
                }
                if (iRel2.CanAdd(entry).Succeeded)
                {
                    iRel2.Add(entry, parent, follower);
                }
            }

            return Misc.Result.Success;
        }

        public override IResult CanRemove(IEnumerable<IObjectBase> eN)
        {
            foreach (var entry in eN)
            {
                if (!Decorated.CanRemove(entry).Succeeded && !iRel2.CanRemove(entry).Succeeded)
                {
                    return Misc.Result.Error;
                }
            }
            return Misc.Result.Success;
        }

        public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            foreach (var entry in eN)
            {
                // Uses the same dispatch as Add. The object is removed from each relation that
                // accepts the removal, with parent passed through unchanged.
                if (Decorated.CanRemove(entry).Succeeded)
                {
                    Decorated.Remove(entry, parent);
                }
                if (iRel2.CanRemove(entry).Succeeded)
                {
                    iRel2.Remove(entry, parent);
                }
            }

            return Misc.Result.Success;
        }

    }
}
