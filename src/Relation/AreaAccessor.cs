/*
 * Narrows a decorated relation to a contiguous run of siblings between a start object and an end
 * object. The narrowing is applied both to the top nodes and to every child list. The constructor
 * fixes both bounding objects and whether the end object itself is included. The two providers
 * ignore their argument and return those constructor arguments.
 */
using System;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
    public class AreaAccessor : DecoratorRelationAccessor
    {
        Func<IObjectBase, IObjectBase> ObjectFirstProvider;
        Func<IObjectBase, IObjectBase> ObjectNextProvider;
        bool DeliverNextObject;

        private System.Type[][] ArgumentSchema =
        {
            new System.Type[] { typeof(Container), typeof(IRelationAccessor), typeof(IObjectBase), typeof(IObjectBase), typeof(bool) }
        };

        public AreaAccessor(System.Collections.IList args)
        {
            // Only one schema is accepted: a Container, the relation to filter, the start object,
            // the end object and the include-end flag. Any other argument list throws.
            int argSchema = ArgumentParser.CheckArgumentSchema(args, ArgumentSchema);
            if (argSchema == 0)
            {
                Decorated = (IRelationAccessor)args[1];
                ObjectFirstProvider = new System.Func<IObjectBase, IObjectBase>((obj) => { return (IObjectBase)args[2]; });
                ObjectNextProvider = new System.Func<IObjectBase, IObjectBase>((obj) => { return (IObjectBase)args[3]; });
                DeliverNextObject = (bool)args[4];
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public override IEnumerable<IObjectBase> TopNodes
        {
            get
            {
                return ChildrenNew(Decorated.TopNodes);
            }
        }

        public override IEnumerable<IObjectBase> Children(IObjectBase t)
        {
            return ChildrenNew(Decorated.Children(t));
        }

        IEnumerable<IObjectBase> ChildrenNew(IEnumerable<IObjectBase> Objects )
        {
            List<IObjectBase> retValue = new List<IObjectBase>();

            IObjectBase refObjectAlpha = ObjectFirstProvider(null);
            IObjectBase refObjectOmega = ObjectNextProvider(null);

            IEnumerator<IObjectBase> enumAlpha = Objects.GetEnumerator();
            bool MoveNext = enumAlpha.MoveNext();

            if (!MoveNext)
            {
                return retValue;
            }
            
            // A null start means the run begins at the first object. Otherwise objects are skipped
            // until the start object is found by reference comparison. If the start never appears,
            // the result is empty.
            if ( refObjectAlpha != null )
                while (refObjectAlpha != enumAlpha.Current && MoveNext)
                {
                    MoveNext = enumAlpha.MoveNext();
                }

            // Collects from the start up to, but not including, the end object. A null end, or an
            // end that never appears, collects through to the last object.
            while (refObjectOmega != enumAlpha.Current && MoveNext)
            {
                retValue.Add(enumAlpha.Current);
                MoveNext = enumAlpha.MoveNext();
            }

            // The end object is appended only when the flag is set and the end was actually
            // reached. For siblings A, B, C, D with start B and end D, the result is B, C, or B,
            // C, D when the flag is set.
            if (DeliverNextObject && refObjectOmega != null && MoveNext)
                retValue.Add(refObjectOmega);

            return retValue;
        }

    }
}
