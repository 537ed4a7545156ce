/*
 * Exercises generators reached by their "torneTec_EIF_" names through a management layer, and the
 * static selection helpers of Addressable, Flagable, Nameable and Segmentable. Each instance
 * builds its own kernel and a management layer with all Example.PropertySets over it. Objects are
 * made on the kernel as segments and read back through management accessors by Names and Ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data;
using Xunit;
using FilterFlags = torneTec.EIF.Datamanager.Function.Segmentable.FilterFlags;
using Segments = torneTec.EIF.Datamanager.Function.Segmentable;

/// <summary>The generators reached by name through the management layer, and the helper functions.</summary>
public class GeneratorFunctionTests
{
	readonly Access kernel = Example.CreateKernel();
	readonly DataAspect management;
	readonly IDataAccessor<string> name;
	readonly IDataAccessor<ulong> address;
	readonly IDataAccessor<ulong> addressEnd;

	public GeneratorFunctionTests()
	{
		management = Example.CreateManagement(kernel, Example.PropertySets).DataAspect;
		name = management.GetDataAccessor<string>("Name");
		address = management.GetDataAccessor<ulong>("Address");
		addressEnd = management.GetDataAccessor<ulong>("AddressEnd");
	}

	/// <summary>
	/// Turns an inclusive end into a length: 0x100 to 0x10F gives 0x10, and the defaults give
	/// length 1.
	/// </summary>
	IObjectBase Make(string objectName, ulong start = 0, ulong end = 0)
	{
		return Example.Make(kernel, "Segment", objectName, start, end - start + 1);
	}

	string Names(IEnumerable<IObjectBase> objects)
	{
		return string.Join(" ", objects.Select(o => o == null ? "null" : name.GetValue(o)));
	}

	/// <summary>
	/// Prints decimal, so 0x100 to 0x10F reads "256-271".
	/// </summary>
	string Ranges(IEnumerable<IObjectBase> objects)
	{
		return string.Join(" ", objects.Select(o => address.GetValue(o) + "-" + addressEnd.GetValue(o)));
	}

	IGenerator<IObjectBase> Generator(string generator, params object[] args)
	{
		return management.GetGenerator1<IObjectBase>("torneTec_EIF_" + generator, args);
	}

	/// <summary>
	/// Items hands back args[0] as the list to walk. The dispatcher records each index and returns
	/// index + 1 with no further arguments. The expected 6 objects equal 1 + 2 + 3, all made by the
	/// inner Module generator.
	/// </summary>
	[Fact]
	public void IteratingCallsTheInnerGeneratorOncePerItemWithItsIndex()
	{
		var indices = new List<int>();
		Func<int, IList, IEnumerable> items = (n, args) => (IEnumerable)args[0];
		Func<int, IList, object, int, Pair<int, IList>> dispatcher = (n, args, item, index) =>
		{
			indices.Add(index);
			return new Pair<int, IList>(index + 1, new List<object>());
		};
		var iterating = Generator("Iterating", items, dispatcher, management.GetGenerator<IObjectBase>("Module"));

		var generated = iterating.GenerateMultiple1(3, new List<object> { new[] { "a", "b", "c" } }).ToList();
		Assert.Equal(new[] { 0, 1, 2 }, indices);
		Assert.Equal(6, generated.Count);
		Assert.All(generated, o => Assert.Equal("Module", management.GetDataAccessor<string>("EntityTypeName").GetValue(o)));
	}

	/// <summary>
	/// A clone's Links child is the source's own object, while Parts subtrees, down to CC, are
	/// copied anew for each clone. Without either list, only two copies named S are checked.
	/// </summary>
	[Fact]
	public void CloneCopiesTheObjectLinksChildrenAndClonesSubtrees()
	{
		var links = kernel.DataAspect.DeclareRelation("Links");
		var parts = kernel.DataAspect.DeclareRelation("Parts");
		var source = Make("S", 0x100, 0x10F);
		var linked = Make("L");
		var part = Make("C");
		links.Add(linked, source, null);
		parts.Add(part, source, null);
		parts.Add(Make("CC"), part, null);

		Assert.Equal("S S", Names(Generator("Clone").GenerateMultiple1(2, new List<object> { source })));
		var clones = Generator("Clone", new List<IRelationAccessor> { management.GetRelationAccessor("Links") },
			new List<IRelationAccessor> { management.GetRelationAccessor("Parts") }).GenerateMultiple1(2, new List<object> { source }).ToList();
		Assert.Equal("256-271 256-271", Ranges(clones));
		foreach (var clone in clones)
		{
			Assert.Same(linked, links.Children(clone).Single());
			var clonedPart = parts.Children(clone).Single();
			Assert.NotSame(part, clonedPart);
			Assert.Equal("C", name.GetValue(clonedPart));
			Assert.Equal("CC", Names(parts.Children(clonedPart)));
			Assert.DoesNotContain(parts.Children(clonedPart).Single(), parts.Children(part));
		}
		Assert.NotSame(parts.Children(clones[0]).Single(), parts.Children(clones[1]).Single());

		// With the source's entity type set to "Unknown", the one requested clone comes back as
		// null.
		kernel.DataAspect.GetDataAccessor<string>("EntityTypeName").SetValue(source, "Unknown");
		Assert.Equal(new IObjectBase[] { null }, Generator("Clone").GenerateMultiple1(1, new List<object> { source }));
	}

	[Fact]
	public void DispatchingCreatesTheNamedGeneratorOncePerArgumentListAndRetriesUnknownNames()
	{
		var links = kernel.DataAspect.DeclareRelation("Links");
		var source = Make("S");
		var linked = Make("L");
		links.Add(linked, source, null);
		var key = new List<object> { new List<IRelationAccessor> { links } };
		string generatorName = "torneTec_EIF_Clone";
		Func<int, IList, Quadruple<string, IList, int, IList>> dispatcher = (n, args) =>
			new Quadruple<string, IList, int, IList>(generatorName, key, n, args);
		var dispatching = Generator("Dispatching", dispatcher);

		Assert.Equal("S S", Names(dispatching.GenerateMultiple1(2, new List<object> { source })));
		// Clearing the key list afterwards leaves the Clone already made for it in use: the next
		// copy still gets the Links child.
		key.Clear();
		var reused = dispatching.GenerateMultiple1(1, new List<object> { source }).Single();
		Assert.Same(linked, links.Children(reused).Single());

		// An unknown name yields nothing and is tried again on the next call, which succeeds once
		// the entity type Later exists.
		generatorName = "Later";
		Assert.Empty(dispatching.GenerateMultiple1(1, new List<object>()));
		kernel.DataAspect.DeclareEntityType("Later");
		Assert.Single(dispatching.GenerateMultiple1(1, new List<object>()));
	}

	/// <summary>
	/// Flags are 0x3, 0x1 and 0x6, and Flagable takes required then forbidden bits. Required 0x1
	/// keeps 0x3 and 0x1; forbidden 0x6 keeps 0x1; required 0x2 with forbidden 0x4 keeps 0x3; zero
	/// for both keeps all.
	/// </summary>
	[Fact]
	public void AddressableFlagableAndNameableSelectObjects()
	{
		var o = new[] { Make("a", 0x10), Make("b", 0x20), Make("a", 0x10) };
		var flags = management.GetDataAccessor<uint>("Flags");
		uint[] values = { 0x3, 0x1, 0x6 };
		for (int i = 0; i < o.Length; i++)
			kernel.DataAspect.GetDataAccessor<uint>("Flags").SetValue(o[i], values[i]);

		Assert.Equal(new[] { o[0], o[2] }, torneTec.EIF.Datamanager.Function.Addressable.GetObjects(o, address, 0x10));
		Assert.Empty(torneTec.EIF.Datamanager.Function.Addressable.GetObjects(o, address, 0x30));
		Assert.Equal(new[] { o[0], o[1] }, torneTec.EIF.Datamanager.Function.Flagable.GetObjects(o, flags, 0x1u, 0u));
		Assert.Equal(new[] { o[1] }, torneTec.EIF.Datamanager.Function.Flagable.GetObjects(o, flags, 0u, 0x6u));
		Assert.Equal(new[] { o[0] }, torneTec.EIF.Datamanager.Function.Flagable.GetObjects(o, flags, 0x2u, 0x4u));
		Assert.Equal(o, torneTec.EIF.Datamanager.Function.Flagable.GetObjects(o, flags, 0u, 0u));
		Assert.Equal(new[] { o[0], o[2] }, torneTec.EIF.Datamanager.Function.Nameable.GetObjects(o, name, "a"));
		Assert.Same(o[1], torneTec.EIF.Datamanager.Function.Nameable.GetObject(o, name, "b"));
		Assert.Throws<InvalidOperationException>(() => torneTec.EIF.Datamanager.Function.Nameable.GetObject(o, name, "c"));
	}

	/// <summary>
	/// Ends are inclusive: a is 0-9, b 10-19, c 15-24. GetObject gives null both when two objects
	/// hold the address, as at 15, and when none does, as at 30.
	/// </summary>
	[Fact]
	public void SegmentableFindsObjectsAndOffsetsByAddress()
	{
		var o = new[] { Make("a", 0, 9), Make("b", 10, 19), Make("c", 15, 24) };
		ulong offset;

		Assert.Equal("b c", Names(Segments.GetObjects(o, address, addressEnd, 17)));
		Assert.Same(o[0], Segments.GetObject(o, address, addressEnd, 9));
		Assert.Null(Segments.GetObject(o, address, addressEnd, 15));
		Assert.Null(Segments.GetObject(o, address, addressEnd, 30));
		// The offset is 19 - 10 = 9. Address 20 is past b's end 19, so the call fails with offset
		// 0.
		Assert.True(Segments.GetOffset(o[1], address, addressEnd, 19, out offset));
		Assert.Equal(9UL, offset);
		Assert.False(Segments.GetOffset(o[1], address, addressEnd, 20, out offset));
		Assert.Equal(0UL, offset);

		// Segment d is 100-109 and its content is 0xA0-0xA9, so 104 maps to index 4. Remaining is
		// what is left in the segment after the returned bytes: 3 after taking 3 from 104, and 0
		// when 10 from 107 is cut to 3.
		var segment = Make("d", 100, 109);
		var content = Enumerable.Range(0xA0, 10).Select(v => (byte)v).ToArray();
		ulong remaining;
		Assert.Equal(new byte[] { 0xA4, 0xA5, 0xA6, 0xA7, 0xA8, 0xA9 }, Segments.GetContent(segment, address, addressEnd, 104, content));
		Assert.Equal(new byte[] { 0xA4, 0xA5, 0xA6 }, Segments.GetContent(segment, address, addressEnd, 104, 3, content, out remaining));
		Assert.Equal(3UL, remaining);
		Assert.Equal(new byte[] { 0xA7, 0xA8, 0xA9 }, Segments.GetContent(segment, address, addressEnd, 107, 10, content, out remaining));
		Assert.Equal(0UL, remaining);
		Assert.Empty(Segments.GetContent(segment, address, addressEnd, 110, content));
		Assert.Empty(Segments.GetContent(segment, address, addressEnd, 110, 3, content, out remaining));
	}

	/// <summary>
	/// First is a 0-9, b 10-19, c 30-39; second is d 0-9, e 15-24, f 40-49; First or Second picks
	/// the set returned. IntersectingSet keeps matching ranges, a and d, not b, which only overlaps
	/// e. TouchingSet keeps any overlap. Concatenate keeps ranges right next to one of the other
	/// set, as b after d. Each Inv flag keeps the rest.
	/// </summary>
	[Fact]
	public void SegmentableFilterSelectionsInBothDirections()
	{
		var first = new[] { Make("a", 0, 9), Make("b", 10, 19), Make("c", 30, 39) };
		var second = new[] { Make("d", 0, 9), Make("e", 15, 24), Make("f", 40, 49) };
		var expected = new Dictionary<FilterFlags, string[]>
		{
			{ FilterFlags.IntersectingSet, new[] { "a", "d" } },
			{ FilterFlags.IntersectingSetInv, new[] { "b c", "e f" } },
			{ FilterFlags.TouchingSet, new[] { "a b", "d e" } },
			{ FilterFlags.TouchingSetInv, new[] { "c", "f" } },
			{ FilterFlags.Concatenate, new[] { "b c", "d f" } },
			{ FilterFlags.ConcatenateInv, new[] { "a", "e" } },
		};
		foreach (var selection in expected)
		{
			Assert.Equal(selection.Value[0], Names(Segments.Filter(first, second, address, addressEnd, null, FilterFlags.First | selection.Key)));
			Assert.Equal(selection.Value[1], Names(Segments.Filter(first, second, address, addressEnd, null, FilterFlags.Second | selection.Key)));
		}
		Assert.Empty(Segments.Filter(first, second, address, addressEnd, null, FilterFlags.TouchingSet));
	}

	/// <summary>
	/// The generator records the names a range was built from and makes a segment spanning it.
	/// </summary>
	[Fact]
	public void SegmentableFilterGeneratesObjectsForRanges()
	{
		var sources = new List<string>();
		Func<ulong, ulong, List<IObjectBase>, IObjectBase> generator = (start, end, from) =>
		{
			sources.Add(Names(from));
			return Make("new", start, end);
		};
		Func<IEnumerable<IObjectBase>, IEnumerable<IObjectBase>, FilterFlags, string> filter =
			(first, second, flags) => Ranges(Segments.Filter(first, second, address, addressEnd, generator, flags));
		var window = new[] { Make("w", 10, 20) };
		var overlapping = new[] { Make("x", 15, 30), Make("y", 25, 40) };

		Assert.Equal("0-9", filter(new[] { Make("a", 0, 9) }, new[] { Make("d", 0, 9) }, FilterFlags.First | FilterFlags.IntersectingSet | FilterFlags.Regenerate));
		// ExtendTouching grows w 10-20 through x 15-30 and then y 25-40, which only touches x, to
		// 10-40. Swapping the sets and using Second gives the same.
		Assert.Equal("10-40", filter(window, overlapping, FilterFlags.First | FilterFlags.ExtendTouching));
		Assert.Equal("w x y", sources.Last());
		Assert.Equal("10-40", filter(overlapping, window, FilterFlags.Second | FilterFlags.ExtendTouching));
		Assert.Equal("5-20", filter(window, new[] { Make("s", 5, 15) }, FilterFlags.First | FilterFlags.ExtendTouching));
		Assert.Equal("5-20", filter(new[] { Make("s", 5, 15) }, window, FilterFlags.Second | FilterFlags.ExtendTouching));
		// ExtendConcatenating joins adjacent ranges in address order: c, a, b give 0-29.
		Assert.Equal("0-29", filter(new[] { Make("a", 10, 19) }, new[] { Make("b", 20, 29), Make("c", 0, 9) }, FilterFlags.First | FilterFlags.ExtendConcatenating));
		Assert.Equal("c a b", sources.Last());
		// ReduceTouching cuts the other set out. 0-99 without 40-59 splits into 0-39 and 60-99.
		// 5050-5099 loses 5000-5080 and leaves 5081-5099. A fully covered range leaves nothing.
		Assert.Equal("0-39 60-99", filter(new[] { Make("a", 0, 99) }, new[] { Make("o", 40, 59) }, FilterFlags.First | FilterFlags.ReduceTouching));
		Assert.Equal("5081-5099", filter(new[] { Make("a", 5050, 5099) }, new[] { Make("o", 5060, 5070), Make("p", 5000, 5080) }, FilterFlags.First | FilterFlags.ReduceTouching));
		Assert.Equal("", filter(new[] { Make("a", 7000, 7099) }, new[] { Make("o", 7050, 7060), Make("p", 6900, 7200) }, FilterFlags.First | FilterFlags.ReduceTouching));
		// Move lays the ranges one after another from m's start: a at 100-109, b at 110-114. In
		// the next case b would start at 110, past m's end 109, and gets no object.
		Assert.Equal("100-109 110-114", filter(new[] { Make("a", 0, 9), Make("b", 0, 4) }, new[] { Make("m", 100, 200) }, FilterFlags.First | FilterFlags.Move));
		Assert.Equal("100-109", filter(new[] { Make("a", 0, 9), Make("b", 0, 0) }, new[] { Make("m", 100, 109) }, FilterFlags.First | FilterFlags.Move));
	}
}
