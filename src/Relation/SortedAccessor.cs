using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

using TorneTec.Hbc.Data.Helpers;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;

using torneTec.EIF.Tools;


namespace torneTec.EIF.Datamanager.Base.Relation
{
    /// <summary>
    /// This class creates an acessor, which is a relation accessor of an entity with subforest structure. 
    /// A subforest is sorted, which means that all children are sorted by a certain key using a key extractor method.
    /// </summary>
    public class SortedAccessor : DecoratorRelationAccessor
    {

        /// <summary>
        /// Relation whose top nodes and children are reordered; all changes pass through Decorated
        /// to it.
        /// </summary>
        private IRelationAccessor iRelBase;
        /// <summary>
        /// Key used for ordering; keys must be mutually comparable under the default comparer, or
        /// OrderBy throws when enumerated.
        /// </summary>
        private Func<IObjectBase, object> KeySelectorFunctor;

        private Type[][] ArgumentSchema = new Type[][]
            {
                new Type[] {typeof (Container), typeof (IRelationAccessor), typeof(Func<IObjectBase, object>)}
            };

        public SortedAccessor(IList args)
        {
            int iSchemaRes = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);

            if (iSchemaRes == 0)
            {
                InitMembers((IRelationAccessor)args[1], (Func<IObjectBase, object>)args[2]);
            }
            else
                throw new NotSupportedException();
        }

        private void InitMembers(IRelationAccessor iRelBase, Func<IObjectBase, object> KeySelectorFunctor)
        {
            this.iRelBase = iRelBase;
            this.KeySelectorFunctor = KeySelectorFunctor;
            // Setting Decorated lets the inherited add and remove members act on the unsorted
            // relation.
            this.Decorated = iRelBase;
        }


        public override IEnumerable<IObjectBase> TopNodes
        {
            // OrderBy is a stable sort, so records with equal keys keep their relation order;
            // sorting is deferred until enumeration.
            get { return iRelBase.TopNodes.OrderBy(KeySelectorFunctor); }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase t)
        {
            return iRelBase.Children(t).OrderBy(KeySelectorFunctor);
        }
    }
}
