namespace torneTec.EIF.Datamanager.Base.Generator
{
#region Using Directives

using System.Collections;
using System.Collections.Generic;

using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Management;
using TorneTec.Hbc.Data;

using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Tools;

#if COMPAT_EIF_1_0
using torneTec.EIF.Datamanager.Base.Relation;
#else
#endif

#endregion

///<summary>
/// Provides the iterating, cloning and dispatching generators.
///</summary>
[Generator("torneTec_EIF_Iterating")]
[Generator("torneTec_EIF_Clone")]
[Generator("torneTec_EIF_Dispatching")]
public class Generators
{
    ///<summary>
    /// Dispatching tree generation. 
    ///</summary>
    [GeneratorProvider("torneTec_EIF_Dispatching")]
    public static IGenerator<IObjectBase> Dispatching(IInitializationInfo initInfo, IList args)
    {
        return new DispatchingGenerator(initInfo.Access, args);
    }

    ///<summary>
    /// Iterating generator construction method.
    ///</summary>
    [GeneratorProvider("torneTec_EIF_Iterating")]
    public static IGenerator<IObjectBase> Iterating(IInitializationInfo initInfo, IList args)
    {
        return new IteratingGenerator( args);
    }

    ///<summary>
    ///EIF Clonging generator construction method.
    ///</summary>
    [GeneratorProvider("torneTec_EIF_Clone")]
    public IGenerator<IObjectBase> Clone(IInitializationInfo initInfo, IList args)
    {
        return new CloningGenerator(initInfo.Access, initInfo.BaseAccess, args);
    }
}
}
