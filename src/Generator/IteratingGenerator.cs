/*
 * Produces objects by running one inner generator once for each item of a provided sequence. For
 * each item the dispatcher receives the original count and arguments, the item and its zero-based
 * position. It returns the count and argument list for that run, and all outputs are appended in
 * order into one list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Generator;
using TorneTec.Hbc.Data.Helpers.Misc;
using Forest = System.Collections.Generic.IEnumerable<TorneTec.Hbc.Data.IObjectBase>;

using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Generator
{
    public class IteratingGenerator : GeneratorBase<IObjectBase>
    {
        #region fields

        Func<int, IList, IEnumerable> iEnumerableProvider;
        Func<int, IList, object, int, Pair<int, IList>> Dispatcher;
       IGenerator<IObjectBase> iGenerator;
        
        readonly Type[][] ArgumentSchema = new Type[][]{
            new Type[] { 
                typeof(Func<int, IList, IEnumerable>), // iEnumerableProvider
                typeof(Func<int, IList, object, int, Pair<int, IList>>), // Dispatcher
                typeof(IGenerator<IObjectBase>)
            }
        };

        #endregion

        #region constructors

        public IteratingGenerator(IList args)
        {
            // Only schema 0 is accepted: the provider, the dispatcher, then the inner generator,
            // in that order.
            switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
            {
                case 0:
                    InitMembers((Func<int, IList, IEnumerable>)args[0], // iEnumerableProvider
                        (Func<int, IList, object, int, Pair<int, IList>>)args[1], (IGenerator<IObjectBase>)args[2]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        void InitMembers(Func<int, IList, IEnumerable> iEnumerableProvider, Func<int, IList, object, int, Pair<int, IList>> dispatcher, IGenerator<IObjectBase> iGenerator)
        {
            this.iEnumerableProvider = iEnumerableProvider;
            this.Dispatcher = dispatcher;
            this.iGenerator = iGenerator;
        }
 
        #endregion

        #region overrides

        public override IEnumerable<IObjectBase> GenerateMultiple1(int n, IList args)
        {
            // n only sets the list's initial capacity, and the result holds whatever the runs
            // return: counts 2, 0 and 5 for three items give 7 objects. A negative n makes the
            // List constructor throw ArgumentOutOfRangeException.
            List<IObjectBase> eN = new List<IObjectBase>(n);

            int n1 = 0;
            foreach (object t in iEnumerableProvider(n, args))
            {
                //dispatch based on t and eN
                Pair<int, IList> dispatch = Dispatcher(n, args, t, n1++);

                // AddRange enumerates the inner generator's results here, so any lazy sequence is
                // fully consumed before the next item is dispatched.
                eN.AddRange(iGenerator.GenerateMultiple1(dispatch.First, dispatch.Second));
            }
            return  eN;
        }

        public override string ToString()
        {
            return "torneTec_EIF_Iterating"; //eif token for toolbase
        }

        #endregion

    }
}
