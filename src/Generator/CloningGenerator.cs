/*
 * Creates n new objects from a source object, using the generator that the kernel registers under
 * the source's "EntityTypeName" value, and then copies relations onto them. The constructor picks
 * zero, one or two relation lists from the arguments, and InitMembers stores them along with the
 * type-name accessor. For each relation in the first list, the source's existing children are
 * linked to every new object. For each relation in the second list, every child is cloned through
 * this same method, with the same lists, and the copy is linked.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Generator;

using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Generator
{
  /// <summary>
  /// This class creates a generator for cloning a certain entity
  /// </summary>
  public class CloningGenerator : GeneratorBase<IObjectBase>
  {
    private Access Access;
    private Access Kernel;
    private IEnumerable<IRelationAccessor> iRelListObjectsToAdd;
    private IEnumerable<IRelationAccessor> iRelListObjectsToClone;
    IDataAccessor<string> iDatEntityTypeName;

    private Type[][] ArgumentSchema = new Type[][] 
      { 
        new Type[] { },
        new Type[] { typeof (IEnumerable<IRelationAccessor>)},
        new Type[] { typeof (IEnumerable<IRelationAccessor>) ,typeof (IEnumerable<IRelationAccessor>)}
      };

    public CloningGenerator(Access Access, Access Kernel, IList args)
    {

      // The case numbers match the rows of ArgumentSchema, so a missing list becomes an empty list
      // and its relation loop does nothing.
      switch (ArgumentParser.CheckArgumentSchema (args, ArgumentSchema))
      {
        case 0:
          InitMembers(Access, Kernel, new List<IRelationAccessor>(), new List<IRelationAccessor>());
          break;
        case 1:
          InitMembers(Access, Kernel, (IEnumerable<IRelationAccessor>) args[0], new List<IRelationAccessor>());
          break;
        case 2:
          InitMembers(Access, Kernel, (IEnumerable<IRelationAccessor>)args[0], (IEnumerable<IRelationAccessor>)args[1]);
          break;
        default:
          throw new NotSupportedException ();
      }
    }

    private void InitMembers(Access Access, Access Kernel, IEnumerable<IRelationAccessor> iRelObjectsAdd, IEnumerable<IRelationAccessor> iRelObjectsClone)
    {
      iDatEntityTypeName = Kernel.DataAspect.GetDataAccessor<string>("EntityTypeName");
      iRelListObjectsToAdd = iRelObjectsAdd;
      iRelListObjectsToClone = iRelObjectsClone;
      this.Access = Access;
      this.Kernel = Kernel;
    }

    public override IEnumerable<IObjectBase> GenerateMultiple1(int n, IList args)
    {
      List<IObjectBase> Generated = new List<IObjectBase> ();

      // args[0] must be the source object, and the cast throws if it is not.
      IObjectBase oBase = (IObjectBase) args[0];
      string strType = iDatEntityTypeName.GetValue ((IObjectBase) args[0]);

      IGenerator<IObjectBase> iGen = Kernel.DataAspect.GetGenerator<IObjectBase> (strType);
      if (iGen == null) 
      {
        // Without a generator for the type name, the result is a list holding a single null,
        // whatever n is.
        return new List<IObjectBase> () { null };
      }

      for (int i = 0; i < n; i++) 
      {
	    Generated.Add (iGen.Generate (oBase));
      }

      // Children are shared, not copied: with n = 2 and source children A and B, both new objects
      // get A and B.
      foreach (IRelationAccessor iR in iRelListObjectsToAdd) 
      {
		IEnumerable<IObjectBase> Clones = iR.Children (oBase);
		foreach (IObjectBase oGen in Generated) 
        {
		  iR.Add (Clones, oGen, null);
		}
      }

      foreach (IRelationAccessor iR in iRelListObjectsToClone) 
	  {
	    IEnumerable<IObjectBase> Subtree = iR.Children (oBase);
	    foreach (IObjectBase oGen in Generated) 
	    {
		  foreach (IObjectBase oOld in Subtree)
		  {
            // Each call clones one child, including that child's own add and clone relations, so
            // every new object gets separate copies: n = 2 and three children give six recursive
            // clones.
            iR.Add(this.GenerateMultiple1 (1, new List<Object>() { oOld }), oGen, null);
		  }
 	    }
      }

      return Generated;
    }

    public override string ToString ()
    {
      return "torneTec_EIF_Clone";
    }
  }
}
