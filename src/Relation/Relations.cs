/*
 * Declares a set of named relation accessors and gives each name a static provider method that
 * returns the accessor for a given argument list. Each provider hands a factory lambda to
 * RelationAccessorCache, which decides whether to run it. Most providers use CacheByArgumentObject
 * and construct a dedicated accessor class from args. AddressableBase, AddressableInverse and
 * ParentAsChildren use CacheAsDefaultObject instead. AddressableBase, AddressableInverse and
 * ObjectCurrentLevel build no class of their own; they assemble other named accessors through the
 * data aspect's GetRelationAccessor, so those names must resolve when the lambda runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Management;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation {
	#region Get Accessor from Accessor Factory Methods
	/// <summary>
	/// Each name listed on the class matches the name on one RelationAccessorProvider method below,
	/// so adding or renaming a provider means updating both places to keep the two lists in step.
	/// </summary>
	[RelationAccessor ("torneTec_EIF_ConcatenateFirstMatch")]
	[RelationAccessor ("torneTec_EIF_Restricted")]
	[RelationAccessor ("torneTec_EIF_Inverted")]
	[RelationAccessor ("torneTec_EIF_Addressable")]
	[RelationAccessor ("torneTec_EIF_AddressableBase")]
	[RelationAccessor ("torneTec_EIF_Objects_Current_Level")]
	[RelationAccessor ("torneTec_EIF_Segmentable")]
	[RelationAccessor ("torneTec_EIF_Nameable")]
	[RelationAccessor ("torneTec_EIF_Flagable")]
	[RelationAccessor ("torneTec_EIF_TopNodes")]
	[RelationAccessor ("torneTec_EIF_TopNodesConstant")]
	[RelationAccessor ("torneTec_EIF_Redirect")]
	[RelationAccessor ("torneTec_EIF_Concatenate")]
	[RelationAccessor ("torneTec_EIF_ConcatenateDispatch")]
	[RelationAccessor ("torneTec_EIF_Invalid")]
	[RelationAccessor ("torneTec_EIF_AddressableInverse")]
	[RelationAccessor ("torneTec_EIF_Recursive")]
	[RelationAccessor ("torneTec_EIF_HeadEntities")]
	[RelationAccessor ("torneTec_EIF_Concatenated")]
	[RelationAccessor ("torneTec_EIF_RelationChain")]
	[RelationAccessor ("torneTec_EIF_ParentAsChildren")]
	[RelationAccessor ("torneTec_EIF_Filtered")]
	[RelationAccessor ("torneTec_EIF_SearchRecursive")]
	[RelationAccessor ("torneTec_EIF_Area")]
	[RelationAccessor ("torneTec_EIF_Area_Objectleveling_Objectsonlowestlevel")]
	[RelationAccessor ("torneTec_EIF_Sorted")]
	public class Relations {
		private static Dictionary<IList, IRelationAccessor> iRelSegmentableCache = new Dictionary<IList, IRelationAccessor> ();

		/// <summary>
		/// The single accepted argument shape for ObjectCurrentLevel is a Container followed by two
		/// relation accessors. ObjectCurrentLevel casts args[0], args[1] and args[2] to these types
		/// in this order once the check returns 0.
		/// </summary>
		private static Type[][] Occurrence2CurrentLevelObjectsArgumentSchema = new Type[1][]
		{
			new Type[]{typeof(Container), typeof(IRelationAccessor), typeof(IRelationAccessor)}
		};

		[RelationAccessorProvider ("torneTec_EIF_Addressable")]
		public static IRelationAccessor Addressable (IInitializationInfo initInfo, IList args) {
			// The lambda is handed to the cache rather than called here, so an AddressableAccessor
			// is only constructed when the cache invokes it. The 0 passed alongside args is the
			// same value every provider in this class uses.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Addressable", args, 0, 
			(name2, args2) => { return new AddressableAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_AddressableBase")]
		public static IRelationAccessor AddressableBaseRelation (IInitializationInfo initInfo, IList args) {
			// The cached value is not a new class but a Redirect accessor, so the result depends
			// on whatever the data aspects return for the nested names at the moment the cache
			// runs the lambda.
			return RelationAccessorCache.CacheAsDefaultObject ("torneTec_EIF_AddressableBase", args, 0, 
			(name2, args2) => {
				// The Redirect and Invalid accessors come from the current access, while the
				// Addressable accessor comes from BaseAccess, so two different data aspects are
				// involved. args[0] is read directly, so args needs at least one element when the
				// lambda runs.
				return initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Redirect", args [0], initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Invalid"),
				initInfo.BaseAccess.DataAspect.GetRelationAccessor ("torneTec_EIF_Addressable"));
			});
		}

		[RelationAccessorProvider ("torneTec_EIF_AddressableInverse")]
		public static IRelationAccessor AddressableInverseRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheAsDefaultObject ("torneTec_EIF_AddressableInverse", args, 0, 
			(name2, args2) => {
				// Built the same way as AddressableBase, except that the last argument is the base
				// access's AddressableInverse accessor rather than its Addressable one.
				return initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Redirect", args [0], initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Invalid"),
				initInfo.BaseAccess.DataAspect.GetRelationAccessor ("torneTec_EIF_AddressableInverse"));
			});
		}

		[RelationAccessorProvider ("torneTec_EIF_Segmentable")]
		public static IRelationAccessor Segmentable (IInitializationInfo initInfo, IList args) {
			// Segmentable is given both the current access and the base access, in that order,
			// besides args.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Segmentable", args, 0,
			(name2, args2) => { return new SegmentableAccessor (initInfo.Access, initInfo.BaseAccess, args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Nameable")]
		public static IRelationAccessor Nameable (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Nameable", args, 0, (name2, args2) => { return new NameableAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Flagable")]
		public static IRelationAccessor Flagable (IInitializationInfo initInfo, IList args) {
			// The flag accessor is instantiated with uint as its type argument and receives the
			// current access ahead of args.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Flagable", args, 0, (name2, args2) => { return new FlagableAccessor<uint> (initInfo.Access, args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_TopNodes")]
		public static IRelationAccessor TopNodes (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_TopNodes", args, 0, (name2, args2) => { return new TopNodesAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_TopNodesConstant")]
		public static IRelationAccessor TopNodesConstant (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_TopNodesConstant", args, 0, (name2, args2) => { return new TopNodesAccessorConstant (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Redirect")]
		public static IRelationAccessor RedirectedRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Redirect", args, 0, (name2, args2) => { return new RedirectedRelationAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Concatenate")]
		public static IRelationAccessor ConcatenateRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Concatenate", args, 0, (name2, args2) => { return new ConcatenateRelationAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_ConcatenateDispatch")]
		public static IRelationAccessor ConcatenateDispatchRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_ConcatenateDispatch", args, 0, 
			(name2, args2) => { return new ConcatenateDispatchRelationAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_ConcatenateFirstMatch")]
		public static IRelationAccessor ConcatenateFirstMatchRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_ConcatenateFirstMatch", args, 0, 
			(name2, args2) => { return new ConcatenateFirstMatchRelationAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Invalid")]
		public static IRelationAccessor InvalidRelation (IInitializationInfo initInfo, IList args) {
			// The Invalid accessor is cached like any other, and AddressableBase and
			// AddressableInverse obtain it by name as an argument to Redirect.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Invalid", args, 0, (name2, args2) => { return new InvalidAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Restricted")]
		public static IRelationAccessor RestrictedRelation (IInitializationInfo initInfo, IList args) {
			// The argument order here is BaseAccess first and Access second, the reverse of
			// Segmentable's, so keep it matched to what RestrictedAccessor's constructor expects.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Restricted", args, 0, (name2, args2) => { return new RestrictedAccessor (initInfo.BaseAccess, initInfo.Access, args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Inverted")]
		public static IRelationAccessor InvertedRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Inverted", args, 0, (name2, args2) => { return new InvertedAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Recursive")]
		public static IRelationAccessor RecursiveRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Recursive", args, 0, (name2, args2) => { return new RecursiveAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_HeadEntities")]
		public static IRelationAccessor HeadEntitiesRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_HeadEntities", args, 0, (name2, args2) => { return new HeadEntitiesAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Concatenated")]
		public static IRelationAccessor ConcatenatedRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Concatenated", args, 0, (name2, args2) => { return new ConcatenatedAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_RelationChain")]
		public static IRelationAccessor RelationChainRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_RelationChain", args, 0, (name2, args2) => { return new RelationChainAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_ParentAsChildren")]
		public static IRelationAccessor ParentAsChildrenRelation (IInitializationInfo initInfo, IList args) {
			// ParentAsChildren, like AddressableBase and AddressableInverse, goes through
			// CacheAsDefaultObject instead of CacheByArgumentObject.
			return RelationAccessorCache.CacheAsDefaultObject ("torneTec_EIF_ParentAsChildren", args, 0, (name2, args2) => { return new ParentAsChildrenRelationAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Filtered")]
		public static IRelationAccessor FilteredRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Filtered", args, 0, (name2, args2) => { return new FilteredAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_SearchRecursive")]
		public static IRelationAccessor SearchRecursiveRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_SearchRecursive", args, 0, (name2, args2) => { return new SearchRecursiveAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Area")]
		public static IRelationAccessor AreaRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Area", args, 0, (name2, args2) => { return new AreaAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Area_Objectleveling_Objectsonlowestlevel")]
		public static IRelationAccessor AreaObjectlevelingObjectsonlowestlevelRelation (IInitializationInfo initInfo, IList args) {
			// The constructed type is AreaObjectLevelingObjectsonlowestlevel, while the registered
			// name spells the words as Objectleveling_Objectsonlowestlevel.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Area_Objectleveling_Objectsonlowestlevel", args, 0, 
			(name2, args2) => { return new AreaObjectLevelingObjectsonlowestlevel (args); });              
		}

		[RelationAccessorProvider ("torneTec_EIF_Sorted")]
		public static IRelationAccessor SortedRelation (IInitializationInfo initInfo, IList args) {
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Sorted", args, 0, (name2, args2) => { return new SortedAccessor (args); });
		}

		[RelationAccessorProvider ("torneTec_EIF_Objects_Current_Level")]
		public static IRelationAccessor ObjectCurrentLevel (IInitializationInfo initInfo, IList args) {
			// All work, including the schema check, happens inside the lambda, so bad arguments
			// surface only when the cache invokes the factory, not when ObjectCurrentLevel is
			// entered.
			return RelationAccessorCache.CacheByArgumentObject ("torneTec_EIF_Objects_Current_Level", args, 0, (name2, args2) => {
				// The result is compared with 0, the index of the only alternative in
				// Occurrence2CurrentLevelObjectsArgumentSchema.
				int numFulfilledSchema = ArgumentParser.CheckArgumentSchema (args, Occurrence2CurrentLevelObjectsArgumentSchema);
				Container container;
				IRelationAccessor hasObject, isHead;

				// Only the first schema alternative is handled. Any other result falls through to
				// the exception below.
				if (numFulfilledSchema == 0) {
					container = (Container)args [0];
					hasObject = (IRelationAccessor)args [1];
					isHead = (IRelationAccessor)args [2];

					// The result is assembled inside out. First, Restricted(container,
					// ParentAsChildren(container), hasObject) is built. Second,
					// Recursive(container, Restricted(container, isHead, hasObject), isHead) is
					// built. ConcatenateDispatch then combines both under the same container.
					// Every nested name is resolved through the current access's data aspect, and
					// each of those providers applies its own caching.
					return initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_ConcatenateDispatch", container,
					initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Restricted", container,
					initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_ParentAsChildren", container),
					hasObject),
					initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Recursive", container,
					initInfo.Access.DataAspect.GetRelationAccessor ("torneTec_EIF_Restricted", container, isHead, hasObject),
					isHead));
				}
				// This is reached whenever the arguments do not match the schema. The exception is
				// thrown from within the factory lambda, so it propagates out of the cache call.
				throw new NotSupportedException ();                    
			});
		}


	}
	#endregion
	
}
