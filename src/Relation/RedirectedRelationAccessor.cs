/*
 * Routes relation calls to separate accessors: top nodes come from one, children from another, and
 * add-style and remove-style calls go to two further accessors. When only three arguments are
 * given, the children accessor handles the add-style and remove-style calls too. Each method
 * forwards to its chosen accessor and returns that result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using Forest = System.Collections.Generic.IEnumerable<TorneTec.Hbc.Data.IObjectBase>;

using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
    public class RedirectedRelationAccessor : DecoratorRelationAccessor
    {
        #region fields
        IRelationAccessor iRelTopNodesAccessor;
        IRelationAccessor iRelChildrenAccessor;
        IRelationAccessor iRelAdd;
        IRelationAccessor iRelRemove;
        #endregion

        #region constructors

        /// <summary>
        /// Schema 0 is a Container plus two accessors, and schema 1 adds the add and remove
        /// accessors. The index returned by CheckArgumentSchema selects the switch case.
        /// </summary>
        readonly static Type[][] ArgumentSchema = new Type[][] { 
            new Type[] { typeof(Container), /* Access */ 
                typeof(IRelationAccessor), /* IRelationAccessor authoritative for TopNodes*/
                typeof(IRelationAccessor), /* IRelationAccessor authoritative for Children */
            },
            new Type[] { typeof(Container), /* Access */
                typeof(IRelationAccessor), /* IRelationAccessor authoritative for TopNodes*/
                typeof(IRelationAccessor), /* IRelationAccessor authoritative for Children */
                typeof(IRelationAccessor), /* IRelationAccessor authoritative for Add */
                typeof(IRelationAccessor), /* IRelationAccessor authoritative for Remove */
            }
        };

        public RedirectedRelationAccessor(IList args)
        {
            // args[0] must be a Container to match either schema but isn't read here; the
            // accessors start at index 1.
            switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
            {
                case 0:
                    this.iRelTopNodesAccessor = (IRelationAccessor)args[1];
                    this.iRelChildrenAccessor = (IRelationAccessor)args[2];
                    // In the three-argument form the children accessor also serves the add, set,
                    // clear and remove calls below.
                    this.iRelAdd = this.iRelChildrenAccessor;
                    this.iRelRemove = this.iRelChildrenAccessor;
                    // Decorated is the children accessor in both forms, and Children reads through
                    // Decorated rather than iRelChildrenAccessor.
                    this.Decorated = this.iRelChildrenAccessor;
                    break;
                case 1:
                    this.iRelTopNodesAccessor = (IRelationAccessor)args[1];
                    this.iRelChildrenAccessor = (IRelationAccessor)args[2];
                    this.iRelAdd = (IRelationAccessor)args[3];
                    this.iRelRemove = (IRelationAccessor)args[4];
                    this.Decorated = this.iRelChildrenAccessor;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion

        #region IRelationAccessor Members
        
      public override Forest TopNodes
        {
            // Top nodes come only from the first accessor, never from Decorated.
            get { return this.iRelTopNodesAccessor.TopNodes; }
        }


        public override Forest Children(IObjectBase t)
        {
            return this.Decorated.Children(t);
        }

      
        /// <summary>
        /// The parentless CanAdd overload asks the same add accessor as the positioned one.
        /// </summary>
        public override IResult CanAdd(Forest eN)
        {
            return this.iRelAdd.CanAdd(eN);
        }

        public override IResult CanAdd(Forest eN, IObjectBase parent, IObjectBase follower)
        {
            return iRelAdd.CanAdd(eN, parent, follower);
        }

        public override IResult Add(Forest eN, IObjectBase parent, IObjectBase follower)
        {
            return iRelAdd.Add(eN, parent, follower);
        }

        /// <summary>
        /// Setting children counts as an add-style call, so it goes to the add accessor.
        /// </summary>
        public override IResult CanSet(IObjectBase parent, Forest children)
        {
            return iRelAdd.CanSet(parent, children);
        }

        public override IResult Set(IObjectBase parent, Forest children)
        {
            return iRelAdd.Set(parent, children);
        }

        /// <summary>
        /// Clearing checks count as remove-style calls and go to the remove accessor.
        /// </summary>
        public override IResult CanClear(IObjectBase parent)
        {
            return iRelRemove.CanClear(parent);
        }

        public override IResult CanRemove(Forest eN)
        {
            return iRelRemove.CanRemove(eN);
        }

        public override IResult CanRemove(Forest eN, IObjectBase parent)
        {
            return iRelRemove.CanRemove(eN, parent);
        }

        /// <summary>
        /// first and count pass through unchanged; any range checks are left to the remove
        /// accessor.
        /// </summary>
        public override IResult CanRemoveRange(IObjectBase parent, long first, long count)
        {
            return iRelRemove.CanRemoveRange(parent, first, count);
        }

        public override IResult Remove(Forest eN, IObjectBase parent)
        {
            return iRelRemove.Remove(eN, parent);
        }

        public override IResult RemoveRange(IObjectBase parent, long first, long count)
        {
            return iRelRemove.RemoveRange(parent, first, count);
        }

        #endregion
    }
}
