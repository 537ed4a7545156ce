/*
 * Filters a decorated relation down to the objects that also appear as children in a second
 * relation. The filter applies to the top nodes and to each child list. The parents searched in
 * that second relation are either one fixed object or every top node of a third relation,
 * depending on which constructor schema matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
    public class ConcatenatedAccessor : DecoratorRelationAccessor
    {
        IObjectBase iObjectBase;
        IRelationAccessor iRelAccessBase;
        IRelationAccessor iRelAccessConcatenate;

        private System.Type[][] ArgumentSchema = 
        {
            new System.Type[] { typeof(Container), typeof(IObjectBase) ,     typeof(IRelationAccessor), typeof(IRelationAccessor) },
            new System.Type[] { typeof(Container), typeof(IRelationAccessor), typeof(IRelationAccessor), typeof(IRelationAccessor) }
        };

        public ConcatenatedAccessor(System.Collections.IList args)
        {
            // Schema 0 takes a fixed parent object and leaves iRelAccessBase null. Schema 1 sets
            // no fixed object and takes a third relation whose top nodes serve as parents. In
            // both, args[2] is the relation being filtered and args[3] is the one searched.
            switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
            {
                case 0:
                    iObjectBase = (IObjectBase)args[1];
                    Decorated = (IRelationAccessor)args[2];
                    iRelAccessConcatenate = (IRelationAccessor)args[3];
                break;
                case 1:
                    iObjectBase = null;
                    iRelAccessBase = (IRelationAccessor)args[1];
                    Decorated = (IRelationAccessor)args[2];
                    iRelAccessConcatenate = (IRelationAccessor)args[3];
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public override IEnumerable<IObjectBase> TopNodes
        {
            get
            {
                List<IObjectBase> retValue = new List<IObjectBase>();
                // Keeps the decorated relation's order and only tests membership of each entry.
                foreach ( IObjectBase entry in base.TopNodes )
                {
                    if (IsConcatenated(entry))
                        retValue.Add(entry);
                }
                return retValue;
            }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase t)
        {
            List<IObjectBase> retValue = new List<IObjectBase>();
            foreach (var entry in base.Children(t))
            {
                if ( IsConcatenated(entry))
                    retValue.Add(entry);
            }
            return retValue;
        }

        /// <summary>
        /// Each call queries the concatenation relation again: once for the fixed parent and once
        /// per base top node, for every object tested. With base top nodes P1 and P2, an object
        /// found among P2's children returns true.
        /// </summary>
        private bool IsConcatenated(IObjectBase iObject)
        {
            if ( iObjectBase != null )
            { 
                if ( iRelAccessConcatenate.Children(iObjectBase).Contains(iObject) )
                    { return true; }
            }
            if ( iRelAccessBase != null )
            {
                foreach (IObjectBase node in iRelAccessBase.TopNodes)
                {
                    IEnumerable<IObjectBase> retVal = iRelAccessConcatenate.Children(node);
                    if (retVal.Contains(iObject))
                        return true;
                }
            }
            
            // Returns false when the object is not found under any parent, or when neither parent
            // source was set.
            return false;
        }
    }
}
