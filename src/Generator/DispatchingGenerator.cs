/*
 * Generates objects by handing each call to another generator picked at run time. The dispatcher
 * turns the requested count and arguments into four values: a generator name, the arguments to
 * fetch that generator with, the count to generate and the arguments to generate with. The
 * generator is fetched from the data aspect of Access once per name and argument list, then reused
 * from Cache.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data.Helpers.Generator;
using TorneTec.Hbc.Data.Helpers.Misc;
using Forest = System.Collections.Generic.IEnumerable<TorneTec.Hbc.Data.IObjectBase>;

using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Generator
{
    public class DispatchingGenerator : GeneratorBase<IObjectBase>
    {
        #region fields

        Access Access;
        /// <summary>
        /// Maps (n, args) to a generator name, that generator's lookup arguments, the count to
        /// generate, and the arguments for that generation.
        /// </summary>
        Func<int, IList, Quadruple<string, IList, int, IList>> Dispatcher;
        readonly Type[][] ArgumentSchema = new Type[][]{
            new Type[] { 
                typeof(Func<int, IList, Quadruple<string, IList, int, IList>>) // Dispatcher
            }
        };

        /// <summary>
        /// Generators are keyed by name, then by the argument list used to fetch them. The inner
        /// key uses the list's own equality, which for arrays and List&lt;T&gt; is reference
        /// identity. An equal but newly built list therefore misses and fetches again.
        /// </summary>
        Dictionary<string, Dictionary<IList, IGenerator<IObjectBase>>> Cache = new Dictionary<string, Dictionary<IList, IGenerator<IObjectBase>>>();

        #endregion

        #region constructors

        public DispatchingGenerator(Access Access, IList args)
        {
            // Only schema 0, a single dispatcher delegate, is accepted; any other argument shape
            // throws.
            switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
            {
                case 0:
                    InitMembers(Access, (Func<int, IList, Quadruple<string, IList, int, IList>>)args[0]);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        void InitMembers(Access Access, Func<int, IList, Quadruple<string, IList, int, IList>> dispatcher)
        {
            this.Dispatcher = dispatcher;
            this.Access = Access;
        }

        public DispatchingGenerator(IInitializationInfo initInfo)
        {
            this.Access = initInfo.Access;
        }

        #endregion

        #region overrides

        public override IEnumerable<IObjectBase> GenerateMultiple1(int n, IList args)
        {
            //dispatch
            Quadruple<string, IList, int, IList> qd = Dispatcher(n, args);
            //select generator
            IGenerator<IObjectBase> iGen = null;
            if (!(this.Cache.ContainsKey(qd.First))) {
                this.Cache.Add(qd.First, new Dictionary<IList, IGenerator<IObjectBase>>());
            }
            if (!this.Cache[qd.First].ContainsKey(qd.Second)) {

                iGen = Access.DataAspect.GetGenerator1<IObjectBase>(qd.First, qd.Second);
                // When no generator is found the call returns an empty list and nothing is cached,
                // so the next call with the same name and list asks the data aspect again.
                if (iGen == null) {
                    return new List<IObjectBase>();
                }
                this.Cache[qd.First].Add(qd.Second, iGen);
            } else {
                iGen = this.Cache[qd.First][qd.Second];
            }
            //generate
            return iGen.GenerateMultiple1(qd.Third,qd.Fourth);
        }

        public override string ToString()
        {
            return "torneTec_EIF_Dispatching"; //eif token for toolbase
        }

        #endregion

    }
}
