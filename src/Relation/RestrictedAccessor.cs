/*
 * Wraps another relation accessor and narrows what it exposes. Top nodes and children pass through
 * a filter delegate, and adds and removes first pass a permission delegate; Add and Remove forward
 * to the wrapped accessor only when that check returns Result.Success. The four delegate fields
 * start out refusing every change and returning no nodes. The constructor replaces some or all of
 * them according to which argument schema the argument list matches. The schemas differ in how the
 * delegates are built: taken straight from the caller, derived from one can-add test, switched by
 * flags, or checked against entity type names or the top nodes of a second accessor. The wrapped
 * accessor is passed to every delegate as its first argument, so the same closures work against
 * whatever Decorated holds when they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Tools;

namespace torneTec.EIF.Datamanager.Base.Relation
{
    /// <summary>
    /// Restricted accessor for relations.
    /// </summary>
    /// <remarks>This is an EIF data kernel extension class. This class restricts the
    /// <see cref="IRelationAccessor"/>'s functionality (with respect to add/remove methods and the enumeration result)
    /// via delegates.</remarks>
    public class RestrictedAccessor : DecoratorRelationAccessor
    {
        //Schema for arguments
        private System.Type[][] ArgumentSchema = new System.Type[][]
        {
            new[] {typeof (Container), typeof (IRelationAccessor), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult>)}, //Expanded accessor
            new[] {typeof (Container), typeof (IRelationAccessor), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>), typeof (Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>)}, //result filter for top nodes and children
            new[] {typeof (Container), typeof (IRelationAccessor), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult>), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>), typeof (Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>)}, //full control
            new[] {typeof (Container), typeof (IRelationAccessor), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>)}, //new shortcut interface
            
            new[] {typeof (Container), typeof (IRelationAccessor), typeof (bool), typeof (bool), typeof (bool), typeof (bool), typeof (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>)}, //predefined selection of control (per bool): TopNodes, children, canAdd, canRemove, (additionalCanAdd override)
            new[] {typeof (Container), typeof (IRelationAccessor), typeof (bool), typeof (bool), typeof (bool), typeof (bool)}, //predefined selection of control (per bool): TopNodes, children, canAdd, canRemove
            //basic dispatching - restricts results of children/topnodes by fixed lists of entity types
            new System.Type [] {typeof (Container), typeof (IRelationAccessor), typeof (Dictionary<string, string[]>) }, // available entity types for parents (dictionary of parent entity type in dat -> array of available child entity types
            new System.Type [] {typeof (Container), typeof (IRelationAccessor), typeof (string[]) }, // available entity types for all elements
            
            //Restrict Relation types based on its nodes
            new System.Type [] {typeof (Container), typeof (IRelationAccessor), typeof (IRelationAccessor)}
        };

        private TorneTec.Hbc.Data.Access dataKernel;
        private TorneTec.Hbc.Data.Access dataClient;

        /// <summary>
        /// Default add check refuses everything with Result.Error. It stays in place for schema 1,
        /// and for schemas 4 and 5 when their can-add flag is true.
        /// </summary>
        private Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult> FuncCanAdd =
            delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
            {
                return Result.Error;
            };

        /// <summary>
        /// Default remove check, also Result.Error. Remove and both CanRemove overloads consult it,
        /// so nothing can be removed until it is replaced. It is kept by schema 1, and by schemas 4
        /// and 5 when their can-remove flag is true.
        /// </summary>
        private Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult> FuncCanRemove =
            delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
            {
                return Result.Error;
            };

        /// <summary>
        /// Default top-node filter ignores its input and returns the shared empty defaultList.
        /// Schema 0, and schemas 4 and 5 with the top-nodes flag true, keep it and so show no top
        /// nodes.
        /// </summary>
        private Func<IRelationAccessor, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> FuncTopNodes =
            delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
            {
                return defaultList;
            };

        /// <summary>
        /// Default children filter, likewise returning the empty defaultList whatever the parent.
        /// It is kept by schema 0, and by schemas 4 and 5 when their children flag is true.
        /// </summary>
        private Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> FuncChildren =
            delegate(IRelationAccessor iRel, IObjectBase parent, IEnumerable<IObjectBase> eN)
            {
                return defaultList;
            };

        /// <summary>
        /// Creates a new instance of <see cref="RestrictedAccessor"/>. 
        /// </summary>
        /// <param name="dataKernel">Data kernel access.</param>
        /// <param name="dataClient">Data client access.</param>
        /// <param name="args">Valid argument list expected.</param>
        /// <exception cref="NotSupportedException">If the given arguments match no supported schema.</exception>
        public RestrictedAccessor(Access dataKernel, Access dataClient, IList args)
        {
            this.dataClient = dataClient;
            this.dataKernel = dataKernel;

            // The returned value picks one of the cases below. Any value without a case reaches
            // default and throws NotSupportedException, so no half-configured accessor is
            // produced.
            switch (ArgumentParser.CheckArgumentSchema(args, ArgumentSchema))
            {
                // Only the add and remove checks come from the caller. Top nodes and children keep
                // their empty defaults, so changes are gated by the caller's checks while nothing
                // is listed.
                case 0: //Expanded accessor
                    Decorated = (IRelationAccessor)args[1];
                    FuncCanAdd = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>)args[2];
                    FuncCanRemove = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult>)args[3];
                    break;
                // Only the two result filters come from the caller. Adds and removes keep the
                // Result.Error defaults, giving a filtered view that refuses every change.
                case 1: //Modified Top Nodes and children results 
                    Decorated = (IRelationAccessor)args[1];
                    FuncTopNodes = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>)args[2];
                    FuncChildren = (Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>)args[3];
                    break;
                // All four delegates come from the caller, in the order add check, remove check,
                // top-node filter, children filter.
                case 2: //Full control
                    Decorated = (IRelationAccessor)args[1];
                    FuncCanAdd = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>)args[2];
                    FuncCanRemove = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult>)args[3];
                    FuncTopNodes = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>)args[4];
                    FuncChildren = (Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>)args[5];
                    break;
                // One can-add test drives everything. A node is listed if adding it alone under
                // the parent with a null follower would succeed, and a remove is allowed exactly
                // when adding the same nodes with a null follower would be.
                case 3: //shortcut control for Add function
                    FuncCanAdd = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>)args[2];

                    // Calls FuncCanAdd once per node with a one-element list and keeps the nodes
                    // whose result is Result.Success. For example, for nodes [A, B] where only A
                    // passes, the result is [A]. The FuncCanAdd field is read when the filter
                    // runs, not when it is created.
                    Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> Filter =
                        delegate(IRelationAccessor iRel, IObjectBase parent, IEnumerable<IObjectBase> eN)
                        {
                            IList<IObjectBase> result = new List<IObjectBase>();
                            foreach (IObjectBase iObject in eN)
                            {
                                if (Result.Success == FuncCanAdd(iRel, new List<IObjectBase>(1) { iObject }, parent, null))
                                    result.Add(iObject);
                            }
                            return result;
                        };

                    Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult> FuncCanRemoveShortcut =
                        delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
                        {
                            // The follower is null because removal has no position argument to
                            // pass on.
                            return FuncCanAdd(iRel, eN, parent, null);
                        };
                    FuncCanRemove = FuncCanRemoveShortcut;
                    
                    Decorated = (IRelationAccessor)args[1];
                    // Top nodes have no parent, so the shared filter is asked with a null parent.
                    FuncTopNodes = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
                    {
                        return Filter(iRel, null, eN);
                    };
                    FuncChildren = Filter;
                    break;

                // Flags at args[2] to args[5] stand for top nodes, children, can-add and
                // can-remove. A false flag replaces that delegate, and a true flag keeps its
                // refusing or empty default. args[6] becomes the add test only when the can-add
                // flag is false. The derived remove check and filters call whatever FuncCanAdd
                // holds at that time. With flags (false, false, true, false), FuncCanAdd stays
                // Result.Error, so every remove is refused and both filters return empty lists.
                case 4: //shortcut control of Add function
                    // Same per-node visibility test as the single-test schema: a node is kept only
                    // if FuncCanAdd gives Result.Success for it alone.
                    Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> FilterAdd =
                        delegate(IRelationAccessor iRel, IObjectBase parent, IEnumerable<IObjectBase> eN)
                        {
                            IList<IObjectBase> result = new List<IObjectBase>();
                            foreach (IObjectBase iObject in eN)
                            {
                                if (Result.Success == FuncCanAdd(iRel, new List<IObjectBase>(1) { iObject }, parent, null))
                                    result.Add(iObject);
                            }
                            return result;
                        };
                    Decorated = (IRelationAccessor)args[1];
                    if (!(bool)args[4])
                        FuncCanAdd = (Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>)args[6];
                    if (!(bool)args[5])
                        FuncCanRemove = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
                        {
                            return FuncCanAdd(iRel, eN, parent, null);
                        };
                    if (!(bool)args[2])
                        FuncTopNodes = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
                        {
                            return FilterAdd(iRel, null, eN);
                        };
                    if (!(bool)args[3])
                        FuncChildren = FilterAdd;

                    break;
                // Same flag layout as the previous schema but without an add override. A false
                // flag makes that operation pass straight through to the wrapped accessor, and a
                // true flag keeps the refusing or empty default. For example, flags (true, false,
                // false, true) give no top nodes, unfiltered children, adds judged by the wrapped
                // accessor's CanAdd, and every remove refused.
                case 5:
                    // Identity filter: returns the wrapped accessor's own sequence, not a new
                    // list.
                    Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> FilteriForest =
                        delegate(IRelationAccessor iRel, IObjectBase parent, IEnumerable<IObjectBase> eN)
                        {
                            return eN;
                        };
                    Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult> CanAddiForest =
                        delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
                        {
                            // iRel is Decorated here, because every call site in this class passes
                            // Decorated.
                            return iRel.CanAdd(eN, parent, follower);
                        };
                    Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult> CanRemoveiForest =
                        delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
                        {
                            return iRel.CanRemove(eN, parent);
                        };

                    Decorated = (IRelationAccessor)args[1];

                    // The parameter 'false' means that the parent isn't a parent but the query retrieve all items from data kernel of all parents.
                    if (!(bool)args[2])
                        FuncTopNodes = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
                        {
                            return FilteriForest(iRel, null, eN);
                        };
                    if (!(bool)args[3])
                        FuncChildren = FilteriForest;
                    if (!(bool)args[4])
                        FuncCanAdd = CanAddiForest;
                    if (!(bool)args[5])
                        FuncCanRemove = CanRemoveiForest;
                    break;
                // The dictionary maps a parent's entity type name to the child type names allowed
                // under it. Parents whose type is not a key list no children and accept no adds or
                // removes. The entity type accessor is fetched once from dataClient and captured
                // by all three delegates below.
                case 6: // Basic entity type based dispatching
                    {
                        // Parameter restrictions
                        var EntityTypeDispatch = (Dictionary<string, string[]>)args[2];

                        // Entity type info
                        var iDatEntityType = dataClient.DataAspect.GetDataAccessor<string>("EntityTypeName");

                        // Result restricted by allowed entity types dependent on parents
                        Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>
                            FilterEntities =
                                delegate(IRelationAccessor iRel, IObjectBase iObjectParent, IEnumerable<IObjectBase> eN)
                                {
                                    // Builds a new list, in input order, of the nodes whose entity
                                    // type name is allowed for the parent's type. For example,
                                    // with {"Folder" -> ["Doc"]} and the children [Doc1, Img1] of
                                    // a Folder, only Doc1 is returned.
                                    var lResult = new List<IObjectBase>();

                                    // obtain parent entity type
                                    var parentEntityType = "";
                                    // A null parent, as passed for top nodes, is looked up under
                                    // the empty-string key. Top nodes therefore appear only if the
                                    // dictionary has an entry for that key.
                                    if (iObjectParent != null)
                                        parentEntityType = iDatEntityType.GetValue(iObjectParent);

                                    // An unmapped parent type returns an empty list here rather
                                    // than reaching the indexer below, which would throw
                                    // KeyNotFoundException.
                                    if (!EntityTypeDispatch.ContainsKey(parentEntityType))
                                        return lResult;

                                    // get allowed children entity types
                                    var allowedTypes = EntityTypeDispatch[parentEntityType];

                                    // Enumerable.Contains on the string array uses default string
                                    // equality, so type names must match exactly, including case.
                                    foreach (var iObject in eN)
                                    {
                                        // get child entity type
                                        if (allowedTypes.Contains(iDatEntityType.GetValue(iObject)))
                                            lResult.Add(iObject);
                                    }
                                    return lResult;
                                };

                        // Restricting filter operation
                        Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>
                            FuncCanAddDispatch =
                                delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
                                {
                                    // obtain parent entity type
                                    var parentEntityType = "";
                                    // Checks run in order: the parent type must be mapped, then
                                    // every node's type must be allowed, stopping at the first
                                    // node that fails. Only when all pass is iRel.CanAdd asked, so
                                    // the wrapped accessor can still refuse. An empty node list
                                    // passes the type checks and goes straight to iRel.
                                    if (parent != null)
                                        parentEntityType = iDatEntityType.GetValue(parent);

                                    if (!EntityTypeDispatch.ContainsKey(parentEntityType))
                                        return new Result(false,
                                                          "Parent entity type is not handled by restricted relation accessor");

                                    // get allowed children entity types
                                    var allowedTypes = EntityTypeDispatch[parentEntityType];

                                    // get child entity type, check it
                                    foreach (var iObject in eN)
                                        if (!allowedTypes.Contains(iDatEntityType.GetValue(iObject)))
                                            return
                                                new Result(false,
                                                           "At least one child entity type is not handled by restricted relation accessor");

                                    // operation allowed -> delegate
                                    return iRel.CanAdd(eN, parent, follower);
                                };

                        // Restricting filter operation
                        Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult> FuncCanRemoveDispatch =
                            delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
                            {
                                // obtain parent entity type
                                var parentEntityType = "";
                                // Mirrors the add check above: same parent lookup, the same
                                // per-node type test, and then the wrapped CanRemove.
                                if (parent != null)
                                    parentEntityType = iDatEntityType.GetValue(parent);

                                if (!EntityTypeDispatch.ContainsKey(parentEntityType))
                                    return new Result(false,
                                                      "Parent entity type is not handled by restricted relation accessor");

                                // get allowed children entity types
                                var allowedTypes = EntityTypeDispatch[parentEntityType];

                                // get child entity type, check it
                                foreach (var iObject in eN)
                                {
                                    // The type name is read per node, and the first one not in the
                                    // allowed array fails the whole remove.
                                    string currentType = iDatEntityType.GetValue(iObject);
                                    if (!allowedTypes.Contains(currentType))
                                        return
                                            new Result(false,
                                                       "At least one child entity type is not handled by restricted relation accessor");
                                }

                                // operation allowed -> delegate
                                return iRel.CanRemove(eN, parent);
                            };

                        // These delegates receive the wrapped accessor as iRel when they run, so
                        // assigning Decorated after building them does not change their behavior.
                        Decorated = (IRelationAccessor)args[1];

                        // Creating internal restricted functions for topNodes, children (same for data kernel and client)         
                        // The parameter 'false' means that the parent isn't a parent but the query retrieves all items from data kernel of all parents.
                        FuncTopNodes = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
                        {
                            return FilterEntities(iRel, null, eN);
                        };
                        // Children and top nodes share one filter; top nodes differ only by the
                        // null parent.
                        FuncChildren = FilterEntities;
                        FuncCanAdd = FuncCanAddDispatch;
                        FuncCanRemove = FuncCanRemoveDispatch;
                        break;
                    }

                // One array of allowed entity type names applies to every node, whatever its
                // parent. Nodes of other types are hidden, and adds or removes that include one
                // fail before the wrapped accessor is asked.
                case 7: // Basic entity type based dispatching
                    {
                        // Parameter restrictions
                        var EntityTypeDispatch = (string[])args[2];

                        // Entity type info
                        var iDatEntityType = dataClient.DataAspect.GetDataAccessor<string>("EntityTypeName");

                        // Result restricted by allowed entity types
                        Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>
                            FilterEntities2 =
                                delegate(IRelationAccessor iRel, IObjectBase source, IEnumerable<IObjectBase> eN)
                                {
                                    // Ignores source, so top nodes and children are filtered
                                    // alike. For example, allowed ["Doc"] turns [Doc1, Img1, Doc2]
                                    // into [Doc1, Doc2].
                                    var lResult = new List<IObjectBase>();

                                    foreach (var iObject in eN)
                                        // get child entity type
                                        if (EntityTypeDispatch.Contains(iDatEntityType.GetValue(iObject)))
                                            lResult.Add(iObject);
                                    return lResult;
                                };

                        // Restricting filter operation
                        Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>
                            FuncCanAddDispatch2 =
                                delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
                                {
                                    // get child entity type, check it
                                    foreach (var iObject in eN)
                                        if (!EntityTypeDispatch.Contains(iDatEntityType.GetValue(iObject)))
                                            return
                                                new Result(false,
                                                           "At least one element cannot be handled by this restricted relation accessor");

                                    // operation allowed -> delegate
                                    return Decorated.CanAdd(eN, parent, follower);
                                };

                        // Restricting filter operation
                        Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult>
                            FuncCanRemoveDispatch2 =
                                delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
                                {
                                    // get child entity type, check it
                                    foreach (var iObject in eN)
                                    {
                                        // The first node whose type name is not listed fails the
                                        // whole remove; otherwise Decorated.CanRemove decides.
                                        string currentType = iDatEntityType.GetValue(iObject);
                                        if (!EntityTypeDispatch.Contains(currentType))
                                            return
                                                new Result(false,
                                                           "At least one element cannot be handled by this restricted relation accessor");
                                    }
                                    // operation allowed -> delegate
                                    return Decorated.CanRemove(eN, parent);
                                };

                        // The check delegates above read the Decorated field when they run, so
                        // they use the accessor assigned here.
                        Decorated = (IRelationAccessor)args[1];

                        // Creating internal restricted functions for topNodes, children (same for data kernel and client)         
                        // The parameter 'false' means that the parent isn't a parent but the query retrieve all items from data kernel of all parents.
                        FuncTopNodes = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
                        {
                            return FilterEntities2(iRel, null, eN);
                        };
                        FuncChildren = FilterEntities2;
                        FuncCanAdd = FuncCanAddDispatch2;
                        FuncCanRemove = FuncCanRemoveDispatch2;
                        break;
                    }
                // A second accessor at args[2] decides which nodes are allowed: a node passes only
                // if it is among that accessor's top nodes. The comparison uses ==, which is
                // reference equality because both operands are interface-typed. Its TopNodes is
                // enumerated again for every node checked, so each check sees its current state.
                case 8: // Restrict top node relation types, by z-elements
                    var iRelTop = (IRelationAccessor)args[2];

                    Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>>
                            FilterEntities3 =
                                delegate(IRelationAccessor iRel, IObjectBase source, IEnumerable<IObjectBase> eN)
                                {
                                    // Keeps the nodes found among iRelTop's top nodes and drops
                                    // repeats. For input [A, B, A] with top nodes {A, C}, the
                                    // result is [A]. The inner loop stops at the first match
                                    // either way.
                                    var lresult = new List<IObjectBase>();

                                    foreach (var iObject in eN)
                                    {
                                        foreach (var iTopNode in iRelTop.TopNodes)
                                        {
                                            if (iTopNode == iObject)
                                            {
                                                if (lresult.Contains(iObject))
                                                    break;
                                                else
                                                {
                                                    lresult.Add(iObject);
                                                    break;
                                                }
                                                    
                                            }
                                        }
                                    }
                                    return lresult;
                                };

                    // Restricting filter operation
                    Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IObjectBase, IResult>
                        FuncCanAddDispatch3 =
                            delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
                            {
                                // found is reset for each node. The first node not among the top
                                // nodes fails the whole call, and only when all are found does
                                // Decorated.CanAdd decide. An empty node list goes straight to
                                // Decorated.
                                bool found = false;
                                foreach (var iObject in eN)
                                {
                                    found = false;

                                    foreach (var iTopNode in iRelTop.TopNodes)
                                    {
                                        if (iTopNode == iObject)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                        return new Result(false, "At least one element cannot be handled by this restricted relation accessor");
                                }
                                // operation allowed -> delegate
                                return Decorated.CanAdd(eN, parent, follower);
                            };

                    // Restricting filter operation
                    Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult>
                        FuncCanRemoveDispatch3 =
                            delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN, IObjectBase parent)
                            {
                                // Same membership test as the add check, ending in
                                // Decorated.CanRemove once every node has been found.
                                bool found = false;
                                foreach (var iObject in eN)
                                {
                                    found = false;

                                    foreach (var iTopNode in iRelTop.TopNodes)
                                    {
                                        if (iTopNode == iObject)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                        return new Result(false, "At least one element cannot be handled by this restricted relation accessor");
                                }

                                // operation allowed -> delegate
                                return Decorated.CanRemove(eN, parent);
                            };
                    // The delegates above read Decorated only when called, so this assignment
                    // after them still takes effect.
                    Decorated = (IRelationAccessor)args[1];

                    // Creating internal restricted functions for topNodes, children (same for data kernel and client)         
                    FuncTopNodes = delegate(IRelationAccessor iRel, IEnumerable<IObjectBase> eN)
                        {
                            return FilterEntities3(iRel, null, eN);
                        };
                    FuncChildren = FilterEntities3;
                    FuncCanAdd = FuncCanAddDispatch3;
                    FuncCanRemove = FuncCanRemoveDispatch3;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #region IRelationAccessor Members
        /// <summary>
        /// Reads the wrapped accessor's top nodes on every access and passes them through
        /// FuncTopNodes. Depending on the schema, the result is a fresh list, the wrapped sequence
        /// itself, or the shared empty list.
        /// </summary>
        public override IEnumerable<IObjectBase> TopNodes
        {
            get { return FuncTopNodes(Decorated, Decorated.TopNodes); }
        }

        /// <summary>
        /// Reads and writes the same Decorated property the rest of the class uses.
        /// </summary>
        private IRelationAccessor RestrictedRelationAccessor
        {
            get { return Decorated; }
            set { Decorated = value; }
        }

        /// <summary>
        /// The wrapped accessor's unfiltered children of t are fetched first. FuncChildren then
        /// decides which to return, with t passed as the parent.
        /// </summary>
        public override IEnumerable<IObjectBase> Children(IObjectBase t)
        {
            return FuncChildren(Decorated, t, Decorated.Children(t));
        }

        /// <summary>
        /// Goes through this accessor's own CanAdd, so the installed FuncCanAdd gates the call. Any
        /// result other than Result.Success is returned as is, and the wrapped Add never runs.
        /// </summary>
        public override IResult Add(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
        {
            IResult result = CanAdd(eN, parent, follower);
            if (Result.Success != result)
                return result;

            return Decorated.Add(eN, parent, follower);
        }

        public override IResult CanAdd(IEnumerable<IObjectBase> eN, IObjectBase parent, IObjectBase follower)
        {
            return FuncCanAdd(Decorated, eN, parent, follower);
        }

        /// <summary>
        /// This overload has no position, so it passes a null parent and follower. The dictionary
        /// schema looks that up under the empty-string key, and the list and top-node schemas
        /// ignore it.
        /// </summary>
        public override IResult CanAdd(IEnumerable<IObjectBase> eN)
        {
            return FuncCanAdd(Decorated, eN, null, null);
        }

        /// <summary>
        /// Same gate as Add: the remove check must return Result.Success before Decorated.Remove is
        /// called, and otherwise its result is returned unchanged.
        /// </summary>
        public override IResult Remove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            IResult result = CanRemove(eN, parent);
            if (Result.Success != result)
                return result;

            return Decorated.Remove(eN, parent);
        }

        public override IResult CanRemove(IEnumerable<IObjectBase> eN, IObjectBase parent)
        {
            return FuncCanRemove(Decorated, eN, parent);
        }
        /// <summary>
        /// A null parent is passed, which the dictionary schema resolves under the empty-string
        /// key.
        /// </summary>
        public override IResult CanRemove(IEnumerable<IObjectBase> eN)
        {
            return FuncCanRemove(Decorated, eN, null);
        }

        /// <summary>
        /// Always refuses, whatever parent and range are given, without consulting FuncCanRemove or
        /// the wrapped accessor.
        /// </summary>
        public override IResult CanRemoveRange(IObjectBase parent, long first, long count)
        {
            return Result.Error;
        }
        #endregion

        /// <summary>
        /// Static, so it is initialized before any instance exists and the default filters can
        /// return it. Every accessor that keeps a default filter shares this one empty list.
        /// </summary>
        private static IEnumerable<IObjectBase> defaultList = new List<IObjectBase>(0);

    }
}
