/*
 * Checks the relation accessors reached by their "torneTec_EIF_" names through a management layer,
 * each given the handle container ahead of its own arguments. Relations are declared and filled on
 * the kernel, and each accessor's reads and changes are compared as space-separated names.
 * Accessors that take functors call them at each read and keep the answer per parent and value.
 * Objects added straight to the underlying relation therefore stay hidden until something is added
 * through the accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using Xunit;
using CanAddRule = System.Func<TorneTec.Hbc.Data.IRelationAccessor, System.Collections.Generic.IEnumerable<TorneTec.Hbc.Data.IObjectBase>, TorneTec.Hbc.Data.IObjectBase, TorneTec.Hbc.Data.IObjectBase, TorneTec.Hbc.Data.IResult>;

/// <summary>Each relation accessor reached by name through the management layer.</summary>
public class RelationTests
{
	readonly Access kernel = Example.CreateKernel();
	readonly Access management;
	readonly Container handle;
	readonly Container flags = new Container("Flags", "No flags");
	readonly IDataAccessor<string> name;

	public RelationTests()
	{
		management = Example.CreateManagement(kernel, Example.PropertySets);
		handle = Example.CreateHandle(management);
		name = kernel.DataAspect.GetDataAccessor<string>("Name");
	}

	/// <summary>
	/// The handle always comes first, then the test's own arguments.
	/// </summary>
	IRelationAccessor Get(string accessor, params object[] args)
	{
		return management.DataAspect.GetRelationAccessor("torneTec_EIF_" + accessor, new object[] { handle }.Concat(args).ToArray());
	}

	IRelationAccessor Relation(string relation = "R")
	{
		return kernel.DataAspect.DeclareRelation(relation);
	}

	IObjectBase Make(string objectName, ulong address = 0, ulong length = 1, string type = "Segment")
	{
		return Example.Make(kernel, type, objectName, address, length);
	}

	IObjectBase[] Objects(string names)
	{
		return names.Split(' ').Select(n => Make(n)).ToArray();
	}

	string Names(IEnumerable<IObjectBase> objects)
	{
		return string.Join(" ", objects.Select(o => o == null ? "null" : name.GetValue(o)));
	}

	/// <summary>P with children at the given addresses, named after their address.</summary>
	IObjectBase Addresses(IRelationAccessor relation, params ulong[] addresses)
	{
		var parent = Make("P");
		relation.Add(parent, null, null);
		// Children are 0x10 long, so the one at 0x108 covers 0x108-0x117 and is named "108".
		relation.Add(addresses.Select(a => Make(a.ToString("X"), a, 0x10)).ToList(), parent, null);
		return parent;
	}

	/// <summary>
	/// Addressable gets no relation and reads the one added to the handle. P is at 0 and T at 0x10,
	/// so only T is a top node at 0x10.
	/// </summary>
	[Fact]
	public void AddressableKeepsTheObjectsAtTheAddress()
	{
		var tree = Relation();
		handle.Add(tree, "torneTec_EIF_Addressable");
		var p = Addresses(tree, 0x10, 0x20, 0x10);
		var top = Make("T", 0x10);
		tree.Add(top, null, null);

		Assert.Equal("10 10", Names(Get("Addressable", 0x10UL, flags).Children(p)));
		Assert.Equal("T", Names(Get("Addressable", 0x10UL, flags).TopNodes));

		// The queue gives one address per read, 0x10 then 0x20, so the first two reads differ.
		// new, added straight to tree at 0x20, stays hidden until added goes in through the
		// accessor.
		var addresses = new Queue<ulong>(new ulong[] { 0x10, 0x20, 0x20, 0x20 });
		var cached = Get("Addressable", new Func<ulong>(addresses.Dequeue), new Func<bool>(() => false), flags);
		Assert.Equal("10 10", Names(cached.Children(p)));
		Assert.Equal("20", Names(cached.Children(p)));
		tree.Add(Make("new", 0x20, 1), p, null);
		Assert.Equal("20", Names(cached.Children(p)));
		cached.Add(Make("added", 0x20, 1), p, null);
		Assert.Equal("20 new added", Names(cached.Children(p)));
		var q = Addresses(tree, 0x20);
		// A fresh accessor fixed at 0x20 sees P's current children.
		var fixedAddress = Get("Addressable", 0x20UL, new Func<bool>(() => false), flags);
		Assert.Equal("20 new added", Names(fixedAddress.Children(p)));
		Assert.Equal("20", Names(fixedAddress.Children(q)));
	}

	/// <summary>
	/// These read the kernel relations of the same names. Objects were only added under a, so
	/// neither has top nodes.
	/// </summary>
	[Fact]
	public void AddressableBaseAndInverseReadTheKernelRelations()
	{
		var forward = kernel.DataAspect.GetRelationAccessor("torneTec_EIF_Addressable");
		var inverse = kernel.DataAspect.GetRelationAccessor("torneTec_EIF_AddressableInverse");
		var o = Objects("a b c");
		forward.Add(o[1], o[0], null);
		inverse.Add(o[2], o[0], null);

		var addressableBase = Get("AddressableBase");
		var addressableInverse = Get("AddressableInverse");
		Assert.Empty(addressableBase.TopNodes);
		Assert.Empty(addressableInverse.TopNodes);
		Assert.Equal("b", Names(addressableBase.Children(o[0])));
		Assert.Equal("c", Names(addressableInverse.Children(o[0])));
	}

	/// <summary>
	/// 100 covers 0x100-0x10F, 110 covers 0x110-0x11F and 108 covers 0x108-0x117. 0x105 lies only
	/// in 100, and 0x110 lies in 110 and 108 but not in 100.
	/// </summary>
	[Fact]
	public void SegmentableKeepsTheObjectsWhoseRangeHoldsTheAddress()
	{
		var tree = Relation();
		handle.Add(tree, "torneTec_EIF_Segmentable");
		var p = Addresses(tree, 0x100, 0x110, 0x108);

		Assert.Equal("100", Names(Get("Segmentable", 0x105UL, flags).Children(p)));
		Assert.Equal("110 108", Names(Get("Segmentable", 0x110UL, flags).Children(p)));

		// Fixed at 0x10F, P keeps 100 and 108 after new is added straight to tree. Adding wide,
		// 0x100-0x11F, through the accessor brings new in too.
		var cached = Get("Segmentable", new Func<ulong>(() => 0x10FUL), new Func<bool>(() => false), flags);
		Assert.Equal("100 108", Names(cached.Children(p)));
		tree.Add(Make("new", 0x10F, 1), p, null);
		Assert.Equal("100 108", Names(cached.Children(p)));
		Assert.Equal("108", Names(cached.Children(Addresses(tree, 0x108))));
		var wide = Make("wide", 0x100, 0x20);
		cached.Add(wide, p, null);
		Assert.Equal("100 108 new wide", Names(cached.Children(p)));
		cached.Remove(wide, p);
		Assert.Equal("100 108 new", Names(cached.Children(p)));
	}

	[Fact]
	public void SegmentableFiltersAgainstASlaveRelation()
	{
		var first = Relation("First");
		var slave = Relation("Slave");
		first.Add(new[] { Make("a", 0, 10), Make("b", 10, 10) }, null, null);
		slave.Add(new[] { Make("c", 0, 10), Make("d", 20, 10) }, null, null);
		Func<ulong, ulong, List<IObjectBase>, IObjectBase> generator = (start, end, sources) => Make("gen", start, end - start + 1);

		Assert.Equal("a", Names(Get("Segmentable", first, slave, generator, "First, IntersectingSet").TopNodes));
		Assert.Equal("b", Names(Get("Segmentable", first, slave, generator, "First, IntersectingSetInv").TopNodes));
		Assert.Equal("b c d", Names(Get("Segmentable", first, slave, generator, "First, Second, Concatenate").TopNodes));
	}

	/// <summary>
	/// The queue gives y, then x. x has not been read for P before, so the x added straight to tree
	/// is included.
	/// </summary>
	[Fact]
	public void NameableKeepsTheObjectsWithTheName()
	{
		var tree = Relation();
		handle.Add(tree);
		var o = Objects("P x y x");
		tree.Add(o.Skip(1), o[0], null);

		Assert.Equal("x x", Names(Get("Nameable", "x", flags).Children(o[0])));
		var names = new Queue<string>(new[] { "y", "x" });
		var cached = Get("Nameable", new Func<string>(names.Dequeue), new Func<bool>(() => false), flags);
		Assert.Equal("y", Names(cached.Children(o[0])));
		tree.Add(Make("x"), o[0], null);
		Assert.Equal("x x x", Names(cached.Children(o[0])));
		var q = Make("Q");
		tree.Add(Make("x"), q, null);
		var fixedName = Get("Nameable", "x", new Func<bool>(() => false), flags);
		Assert.Equal("x x x", Names(fixedName.Children(o[0])));
		Assert.Equal("x", Names(fixedName.Children(q)));
	}

	/// <summary>
	/// Required then forbidden bits over a 0x3, b 0x1, c 0x7 and d 0x2. Requiring 0x1 without 0x4
	/// keeps a and b; requiring 0x2 keeps a, c and d.
	/// </summary>
	[Fact]
	public void FlagableKeepsTheObjectsWithRequiredAndWithoutForbiddenBits()
	{
		var tree = Relation();
		var flagsOf = kernel.DataAspect.GetDataAccessor<uint>("Flags");
		var o = Objects("P a b c d");
		tree.Add(o.Skip(1), o[0], null);
		uint[] values = { 0x3, 0x1, 0x7, 0x2 };
		for (int i = 0; i < values.Length; i++)
			flagsOf.SetValue(o[i + 1], values[i]);

		Assert.Equal("a b", Names(Get("Flagable", tree, 0x1u, 0x4u).Children(o[0])));
		var cached = Get("Flagable", tree, new Func<uint>(() => 0x2u), new Func<uint>(() => 0u), new Func<bool>(() => false));
		Assert.Equal("a c d", Names(cached.Children(o[0])));
		// e, added straight to tree, stays hidden under P until f goes in through the accessor;
		// the new parent q is answered fresh.
		var e = Make("e");
		flagsOf.SetValue(e, 0x2);
		tree.Add(e, o[0], null);
		Assert.Equal("a c d", Names(cached.Children(o[0])));
		var q = Make("Q");
		tree.Add(o[4], q, null);
		Assert.Equal("d", Names(cached.Children(q)));
		var f = Make("f");
		flagsOf.SetValue(f, 0x3);
		cached.Add(f, o[0], null);
		Assert.Equal("a c d e f", Names(cached.Children(o[0])));
	}

	/// <summary>
	/// Top nodes are P's children, and adding at the top adds under P. a is already there, so
	/// adding it again is refused.
	/// </summary>
	[Fact]
	public void TopNodesShowsTheChildrenOfANodeAsTopLevel()
	{
		var tree = Relation();
		var o = Objects("P a b");
		tree.Add(o[1], o[0], null);
		var topNodes = Get("TopNodes", o[0], tree);

		Assert.Equal("a", Names(topNodes.TopNodes));
		topNodes.Add(o[2], null, null);
		Assert.Equal("a b", Names(tree.Children(o[0])));
		Assert.Same(Result.Error, topNodes.CanAdd(o[1], null, null));
		Assert.Same(Result.Success, topNodes.CanRemove(o[1], null));
		topNodes.Remove(o[1], null);
		Assert.Equal("b", Names(topNodes.TopNodes));
	}

	/// <summary>
	/// The list is both the top nodes and every object's children; Add only appends at the top.
	/// </summary>
	[Fact]
	public void TopNodesConstantHasTheSetEverywhereAndOnlyAppendsAtTopLevel()
	{
		var o = Objects("a b c");
		var constant = Get("TopNodesConstant", new List<IObjectBase> { o[0], o[1] });

		Assert.Equal("a b", Names(constant.TopNodes));
		Assert.Equal("a b", Names(constant.Children(o[2])));
		Assert.Same(Result.Error, constant.Add(o[2], o[0], null));
		Assert.Same(Result.Error, constant.Add(o[2], null, o[0]));
		Assert.Same(Result.Success, constant.Add(o[2], null, null));
		Assert.Equal("a b c", Names(constant.TopNodes));
	}

	/// <summary>
	/// Two relations give top nodes from the first, and children and adds from the second. With
	/// four, adds go to the third and removes to the fourth, and the Can calls ask those relations.
	/// x is already in adds, so adding it again is refused; c under p is not in tops, so removing
	/// it there is refused.
	/// </summary>
	[Fact]
	public void RedirectSendsEachOperationToItsRelation()
	{
		var tops = Relation("Tops");
		var children = Relation("Children");
		var adds = Relation("Adds");
		var o = Objects("t p c x");
		tops.Add(o[0], null, null);
		children.Add(o[2], o[1], null);

		var redirect = Get("Redirect", tops, children);
		Assert.Equal("t", Names(redirect.TopNodes));
		Assert.Equal("c", Names(redirect.Children(o[1])));
		redirect.Add(o[3], o[1], null);
		Assert.Equal("c x", Names(children.Children(o[1])));

		var full = Get("Redirect", tops, children, adds, tops);
		full.Add(o[3], null, null);
		Assert.Equal("x", Names(adds.TopNodes));
		Assert.Same(Result.Error, full.CanAdd(o[3], null, null));
		Assert.Same(Result.Success, full.CanAdd(o[2], o[1], null));
		Assert.Same(Result.Success, full.CanRemove(o[0], null));
		Assert.Same(Result.Error, full.CanRemove(o[2], o[1]));
		full.Remove(o[0], null);
		Assert.Empty(tops.TopNodes);
	}

	/// <summary>
	/// Concatenate gives the first's children followed by the second's top nodes, so b c under a.
	/// ConcatenateDispatch gives both relations' children, b d. ConcatenateFirstMatch gives only a
	/// at the top.
	/// </summary>
	[Fact]
	public void ConcatenateAccessorsJoinTwoRelationsAndPassOnTheSecondsChanges()
	{
		var first = Relation("First");
		var second = Relation("Second");
		var o = Objects("a b c d");
		first.Add(o[0], null, null);
		first.Add(o[1], o[0], null);
		second.Add(o[2], null, null);
		second.Add(o[3], o[0], null);

		var concatenate = Get("Concatenate", first, second);
		var dispatch = Get("ConcatenateDispatch", first, second);
		var firstMatch = Get("ConcatenateFirstMatch", first, second);
		Assert.Equal("a c", Names(concatenate.TopNodes));
		Assert.Equal("b c", Names(concatenate.Children(o[0])));
		Assert.Equal("a c", Names(dispatch.TopNodes));
		Assert.Equal("b d", Names(dispatch.Children(o[0])));
		Assert.Equal("a", Names(firstMatch.TopNodes));
		Assert.Equal("d", Names(firstMatch.Children(o[3]).Concat(firstMatch.Children(o[2])).Concat(second.Children(o[0]))));

		// Changing second raises Changed once on each of the three.
		int changes = 0;
		foreach (var accessor in new[] { concatenate, dispatch, firstMatch })
			accessor.Changed += (sender, args) => changes++;
		second.Add(Make("e"), null, null);
		Assert.Equal(3, changes);

		// Changes go to the relation holding the pair: d is removed from second, b from first, and
		// a is added under c in first.
		dispatch.Remove(o[3], o[0]);
		Assert.Empty(second.Children(o[0]));
		firstMatch.Remove(o[1], o[0]);
		Assert.Empty(first.Children(o[0]));
		firstMatch.Add(o[0], o[2], null);
		Assert.Equal("a", Names(first.Children(o[2])));
	}

	[Fact]
	public void InvalidIsEmptyAndRefusesEveryChange()
	{
		var invalid = management.DataAspect.GetRelationAccessor("torneTec_EIF_Invalid");
		var a = Make("a");

		Assert.Empty(invalid.TopNodes);
		Assert.Empty(invalid.Children(a));
		Assert.Same(Result.Error, invalid.Add(a, null, null));
		Assert.Same(Result.Error, invalid.Remove(a, null));
		Assert.Same(Result.Error, invalid.CanRemoveRange(null, 0, 1));
		Assert.Same(Result.Error, invalid.CanRemove(a));
		Assert.Same(Result.Error, invalid.RemoveRange(null, 0, 1));
		Assert.Same(Result.Error, invalid.Set(a, new[] { a }));
		Assert.Same(Result.Error, invalid.CanSet(a, new[] { a }));
		Assert.Same(Result.Error, invalid.CanClear(a));
		Assert.Null(invalid.InverseRelation);
	}

	/// <summary>
	/// The rule passes only names starting with keep, or P, and governs reads, adds and removes
	/// alike. drop is hidden and refused both ways, while keep2 goes in and keep comes out.
	/// </summary>
	[Fact]
	public void RestrictedShortcutRuleDecidesVisibilityAddingAndRemoving()
	{
		var tree = Relation();
		var o = Objects("P keep drop keep2 drop2");
		tree.Add(new[] { o[0], o[2] }, null, null);
		tree.Add(new[] { o[1], o[2] }, o[0], null);
		CanAddRule rule = (relation, eN, parent, follower) => eN.All(n => name.GetValue(n).StartsWith("keep") || name.GetValue(n) == "P") ? Result.Success : Result.Error;
		var restricted = Get("Restricted", tree, rule);

		Assert.Equal("P", Names(restricted.TopNodes));
		Assert.Equal("keep", Names(restricted.Children(o[0])));
		Assert.Same(Result.Error, restricted.Add(o[4], o[0], null));
		Assert.Same(Result.Success, restricted.Add(o[3], o[0], null));
		Assert.Same(Result.Error, restricted.Remove(o[2], o[0]));
		Assert.Same(Result.Success, restricted.Remove(o[1], o[0]));
		Assert.Equal("drop keep2", Names(tree.Children(o[0])));
	}

	/// <summary>
	/// After the relation come the add rule, the remove rule, a top node filter and a child filter.
	/// With only the filters, adding is refused. With an always-passing add rule and an
	/// always-failing remove rule, the add works and the remove does not.
	/// </summary>
	[Fact]
	public void RestrictedResultFiltersReshapeTopNodesAndChildren()
	{
		var tree = Relation();
		var o = Objects("a b c");
		tree.Add(new[] { o[0], o[1] }, null, null);
		tree.Add(new[] { o[1], o[2] }, o[0], null);
		Func<IRelationAccessor, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> reverse = (relation, eN) => eN.Reverse();
		Func<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, IEnumerable<IObjectBase>> last = (relation, parent, eN) => eN.Skip(1);
		CanAddRule all = (relation, eN, parent, follower) => Result.Success;
		Func<IRelationAccessor, IEnumerable<IObjectBase>, IObjectBase, IResult> none = (relation, eN, parent) => Result.Error;

		var filtered = Get("Restricted", tree, reverse, last);
		Assert.Equal("b a", Names(filtered.TopNodes));
		Assert.Equal("c", Names(filtered.Children(o[0])));
		Assert.Same(Result.Error, filtered.Add(o[2], null, null));

		var full = Get("Restricted", tree, all, none, reverse, last);
		Assert.Equal("b a", Names(full.TopNodes));
		Assert.Same(Result.Success, full.Add(o[2], null, null));
		Assert.Same(Result.Error, full.Remove(o[2], null));
	}

	/// <summary>
	/// All flags false shows everything, and adding keep at the top succeeds, which is why ruled
	/// later shows keep as a top node. All true hides and refuses everything and leaves tree as it
	/// was. With only the fourth flag and the rule, drop is hidden and cannot be added, and
	/// removing keep is refused.
	/// </summary>
	[Fact]
	public void RestrictedFourBoolFormsSwitchEachRestrictionOff()
	{
		var tree = Relation();
		var o = Objects("P keep drop");
		tree.Add(o[0], null, null);
		tree.Add(new[] { o[1], o[2] }, o[0], null);
		CanAddRule rule = (relation, eN, parent, follower) => eN.All(n => name.GetValue(n) != "drop") ? Result.Success : Result.Error;

		var open = Get("Restricted", tree, false, false, false, false);
		Assert.Equal("keep drop", Names(open.Children(o[0])));
		Assert.Same(Result.Error, open.Add(o[1], o[0], null));
		Assert.Same(Result.Success, open.Add(o[1], null, null));

		var closed = Get("Restricted", tree, true, true, true, true);
		Assert.Empty(closed.TopNodes);
		Assert.Empty(closed.Children(o[0]));
		Assert.Same(Result.Error, closed.Add(o[2], null, null));
		Assert.Same(Result.Error, closed.RemoveRange(o[0], 0, 1));
		Assert.Equal("keep drop", Names(tree.Children(o[0])));

		var ruled = Get("Restricted", tree, false, false, false, true, rule);
		Assert.Equal("P keep", Names(ruled.TopNodes));
		Assert.Equal("keep", Names(ruled.Children(o[0])));
		Assert.Same(Result.Error, ruled.Add(o[2], null, null));
		Assert.Same(Result.Error, ruled.Remove(o[1], o[0]));
	}

	/// <summary>
	/// The dictionary maps a parent's entity type, with the empty key for the top, to the types
	/// allowed beneath it, and reads and adds follow it. The list form allows segments only, so
	/// removing module O is refused.
	/// </summary>
	[Fact]
	public void RestrictedEntityTypesPerParentTypeAndAsAList()
	{
		var tree = Relation();
		var module = Make("M", type: "Module");
		var other = Make("O", type: "Module");
		var segment = Make("S");
		tree.Add(new[] { module, segment }, null, null);
		tree.Add(new[] { segment, other }, module, null);
		var perParent = Get("Restricted", tree, new Dictionary<string, string[]> { { "", new[] { "Module" } }, { "Module", new[] { "Segment" } } });

		Assert.Equal("M", Names(perParent.TopNodes));
		Assert.Equal("S", Names(perParent.Children(module)));
		Assert.Empty(perParent.Children(segment));
		Assert.False(perParent.Add(Make("M2", type: "Module"), module, null).Succeeded);
		Assert.False(perParent.Add(Make("S2"), segment, null).Succeeded);
		Assert.True(perParent.Add(Make("S3"), module, null).Succeeded);
		Assert.Equal("S O S3", Names(tree.Children(module)));

		var list = Get("Restricted", tree, new[] { "Segment" });
		Assert.Equal("S", Names(list.TopNodes));
		Assert.Equal("S S3", Names(list.Children(module)));
		Assert.False(list.Remove(other, module).Succeeded);
		Assert.True(list.Remove(segment, module).Succeeded);
	}

	/// <summary>
	/// Only top nodes of members are shown or may be added. b stays hidden under P and can be added
	/// only after members gets it.
	/// </summary>
	[Fact]
	public void RestrictedToTheTopNodesOfAnotherRelation()
	{
		var tree = Relation();
		var members = Relation("Members");
		var o = Objects("P a b");
		tree.Add(new[] { o[0], o[1] }, null, null);
		tree.Add(new[] { o[1], o[2] }, o[0], null);
		members.Add(new[] { o[0], o[1] }, null, null);
		var restricted = Get("Restricted", tree, members);

		Assert.Equal("P a", Names(restricted.TopNodes));
		Assert.Equal("a", Names(restricted.Children(o[0])));
		Assert.False(restricted.Add(o[2], null, null).Succeeded);
		members.Add(o[2], null, null);
		Assert.True(restricted.Add(o[2], null, null).Succeeded);
	}

	/// <summary>
	/// a, the child, becomes the top node with P as its child. Adding b under a puts a under b in
	/// tree, and adding at the top is refused.
	/// </summary>
	[Fact]
	public void InvertedReadsTheRelationBackwardsAndAddsTheOtherWay()
	{
		var tree = Relation();
		var o = Objects("P a b");
		tree.Add(o[0], null, null);
		tree.Add(o[1], o[0], null);
		var inverted = Get("Inverted", tree);

		Assert.Equal("a", Names(inverted.TopNodes));
		Assert.Equal("P", Names(inverted.Children(o[1])));
		Assert.True(inverted.Add(o[2], o[1], null).Succeeded);
		Assert.Equal("a", Names(tree.Children(o[2])));
		Assert.True(inverted.Remove(o[2], o[1]).Succeeded);
		Assert.Empty(tree.Children(o[2]));
		Assert.False(inverted.Add(o[2], null, null).Succeeded);
		Assert.Equal("a", Names(inverted.TopNodes));
	}

	/// <summary>
	/// Nested has t over n1 and n2, and n1 over n3 and t, a cycle. Recursive gives t's own h3, then
	/// h1 through n3, then h2 through n2, without repeating h1 or t. HeadEntities leaves out t's
	/// own h3.
	/// </summary>
	[Fact]
	public void RecursiveAndHeadEntitiesFollowTheNestedRelationOnceEach()
	{
		var links = Relation("Links");
		var nested = Relation("Nested");
		var o = Objects("t n1 n2 n3 h1 h2 h3");
		nested.Add(new[] { o[1], o[2] }, o[0], null);
		nested.Add(new[] { o[3], o[0] }, o[1], null);
		links.Add(o[6], o[0], null);
		links.Add(o[4], o[3], null);
		links.Add(new[] { o[4], o[5] }, o[2], null);

		Assert.Equal("h3 h1 h2", Names(Get("Recursive", links, nested).Children(o[0])));
		Assert.Equal("h1 h2", Names(Get("HeadEntities", links, nested).Children(o[0])));
		Assert.False(Get("Recursive", links, nested).Add(o[4], o[0], null).Succeeded);
	}

	/// <summary>
	/// Top nodes linked from an anchor are kept: x links to a, and y, the only top node of anchors,
	/// links to c.
	/// </summary>
	[Fact]
	public void ConcatenatedKeepsTheObjectsLinkedToTheAnchors()
	{
		var tree = Relation();
		var links = Relation("Links");
		var anchors = Relation("Anchors");
		var o = Objects("x y a b c");
		tree.Add(new[] { o[2], o[3], o[4] }, null, null);
		links.Add(o[2], o[0], null);
		links.Add(o[4], o[1], null);
		anchors.Add(o[1], null, null);

		Assert.Equal("a", Names(Get("Concatenated", o[0], tree, links).TopNodes));
		Assert.Equal("c", Names(Get("Concatenated", anchors, tree, links).TopNodes));
	}

	[Fact]
	public void RelationChainFollowsEachRelationInTurn()
	{
		var first = Relation("First");
		var second = Relation("Second");
		var o = Objects("a b c d e");
		first.Add(o[0], null, null);
		first.Add(new[] { o[1], o[2] }, o[0], null);
		second.Add(new[] { o[3], o[4] }, o[0], null);
		second.Add(o[3], o[1], null);
		second.Add(o[4], o[2], null);
		// The cast passes the array as one argument; without it, an IRelationAccessor[] converts
		// to object[] and becomes the params array. First's top a leads through second to d and e,
		// and so do a's children b and c.
		var chain = Get("RelationChain", (object)new[] { first, second });

		Assert.Equal("d e", Names(chain.TopNodes));
		Assert.Equal("d e", Names(chain.Children(o[0])));
	}

	[Fact]
	public void ParentAsChildrenHasEachObjectAsItsOwnChild()
	{
		var accessor = Get("ParentAsChildren");
		var a = Make("a");

		Assert.Empty(accessor.TopNodes);
		Assert.Equal("a", Names(accessor.Children(a)));
		Assert.Same(Result.Error, accessor.CanAdd(a, null, null));
		Assert.Same(Result.Error, accessor.Add(a, null, null));
	}

	[Fact]
	public void FilteredKeepsWhatThePredicateKeeps()
	{
		var tree = Relation();
		var o = Objects("P keep drop");
		tree.Add(o[0], null, null);
		tree.Add(new[] { o[1], o[2] }, o[0], null);
		var filtered = Get("Filtered", tree, new Func<IObjectBase, bool>(n => name.GetValue(n) != "drop"));

		Assert.Equal("keep", Names(filtered.Children(o[0])));
		Assert.True(filtered.Add(new[] { Make("drop"), Make("keep2") }, o[0], null).Succeeded);
		Assert.Equal("keep drop keep2", Names(tree.Children(o[0])));
	}

	/// <summary>
	/// Each answer is the path from the top to a match. Reads of search continue from the last
	/// match: after A xA2 comes B xB1, and with backward set the next read goes back to A xA2. No
	/// match gives a single null.
	/// </summary>
	[Fact]
	public void SearchRecursiveFindsMatchesDepthFirstBothWays()
	{
		var tree = Relation();
		var o = Objects("A B A1 xA2 xB1");
		tree.Add(new[] { o[0], o[1] }, null, null);
		tree.Add(new[] { o[2], o[3] }, o[0], null);
		tree.Add(o[4], o[1], null);
		bool backward = false;
		var search = Get("SearchRecursive", tree, new Func<IObjectBase, bool>(n => name.GetValue(n).StartsWith("x")),
			new Func<bool>(() => true), new Func<bool>(() => backward));

		Assert.Equal("A xA2", Names(Get("SearchRecursive", tree, new Func<IObjectBase, bool>(n => name.GetValue(n).StartsWith("x"))).TopNodes));
		Assert.Equal("A xA2", Names(search.Children(null)));
		Assert.Equal("B xB1", Names(search.TopNodes));
		backward = true;
		Assert.Equal("A xA2", Names(search.TopNodes));
		Assert.Equal("null", Names(Get("SearchRecursive", tree, new Func<IObjectBase, bool>(n => false)).Children(null)));
	}

	/// <summary>
	/// The arguments are relation, start, stop and whether the stop is included; a start outside
	/// the relation gives nothing.
	/// </summary>
	[Fact]
	public void AreaRunsFromTheFirstObjectToTheStopObject()
	{
		var tree = Relation();
		var o = Objects("A B C D X");
		tree.Add(o.Take(4), null, null);

		Assert.Equal("B C", Names(Get("Area", tree, o[1], o[3], false).TopNodes));
		Assert.Equal("B C D", Names(Get("Area", tree, o[1], o[3], true).TopNodes));
		Assert.Equal("A B C D", Names(Get("Area", tree, null, null, true).TopNodes));
		Assert.Empty(Get("Area", tree, o[4], o[3], true).TopNodes);
	}

	/// <summary>
	/// Markers c and e lie under G2 and G3. Follower c gives G1 G2, up to c's group. Follower e
	/// gives G2 G3, from c's group on. No follower gives G3, from e's group on.
	/// </summary>
	[Fact]
	public void AreaObjectlevelingGivesTheLevelObjectsAroundTheFollower()
	{
		var tree = Relation();
		var o = Objects("Root G1 G2 G3 a b c d e");
		tree.Add(o[0], null, null);
		tree.Add(new[] { o[1], o[2], o[3] }, o[0], null);
		tree.Add(new[] { o[4], o[5] }, o[1], null);
		tree.Add(new[] { o[6], o[7] }, o[2], null);
		tree.Add(o[8], o[3], null);
		var groups = Get("TopNodes", o[0], tree);
		var parents = Get("Inverted", tree);
		var markers = Get("TopNodesConstant", new List<IObjectBase> { o[6], o[8] });

		Assert.Equal("G3", Names(Get("Area_Objectleveling_Objectsonlowestlevel", markers, groups, parents, null).TopNodes));
		Assert.Equal("G1 G2", Names(Get("Area_Objectleveling_Objectsonlowestlevel", markers, groups, parents, o[6]).TopNodes));
		Assert.Equal("G2 G3", Names(Get("Area_Objectleveling_Objectsonlowestlevel", markers, groups, parents, o[8]).TopNodes));
	}

	/// <summary>
	/// The keys are 2, 1, 2, so a comes first and c stays before b, as in the relation.
	/// </summary>
	[Fact]
	public void SortedOrdersByKeyKeepingRelationOrderForEqualKeys()
	{
		var tree = Relation();
		tree.Add(new[] { Make("c", 2), Make("a", 1), Make("b", 2) }, null, null);
		var address = kernel.DataAspect.GetDataAccessor<ulong>("Address");

		Assert.Equal("a c b", Names(Get("Sorted", tree, new Func<IObjectBase, object>(n => address.GetValue(n))).TopNodes));
	}

	/// <summary>
	/// c gives its ancestor G2 on the level, G1 gives itself, and Root, above the level, gives
	/// nothing.
	/// </summary>
	[Fact]
	public void ObjectsCurrentLevelGivesTheObjectOrAncestorOnTheLevel()
	{
		var tree = Relation();
		var o = Objects("Root G1 G2 c");
		tree.Add(o[0], null, null);
		tree.Add(new[] { o[1], o[2] }, o[0], null);
		tree.Add(o[3], o[2], null);
		var level = Get("Objects_Current_Level", Get("TopNodes", o[0], tree), Get("Inverted", tree));

		Assert.Equal("G2", Names(level.Children(o[3])));
		Assert.Equal("G1", Names(level.Children(o[1])));
		Assert.Empty(level.Children(o[0]));
	}
}
