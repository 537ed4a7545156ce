/*
 * Checks each property set of the management layer on its own. A management DataAspect built over
 * the kernel with one named set is asked for a property, and its value is compared with what the
 * kernel holds: passed through, derived, or refused on write. Two helper accessors are covered
 * too, one evaluating stored action text as a number and one forwarding to another object.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Datamanager.Base.DataAccessor;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.Misc;
using Xunit;

public class PropertySetTests
{
	readonly Access kernel = Example.CreateKernel();

	/// <summary>
	/// Each call builds a fresh management layer over the same kernel, holding only the named
	/// property sets.
	/// </summary>
	DataAspect Management(params string[] propertySets)
	{
		return Example.CreateManagement(kernel, propertySets).DataAspect;
	}

	IObjectBase Make(string name = "Boot", ulong address = 0x100, ulong length = 0x10)
	{
		return Example.Make(kernel, "Segment", name, address, length);
	}

	void SetKernel<T>(string property, IObjectBase iObject, T value)
	{
		kernel.DataAspect.GetDataAccessor<T>(property).SetValue(iObject, value);
	}

	T Kernel<T>(string property, IObjectBase iObject)
	{
		return kernel.DataAspect.GetDataAccessor<T>(property).GetValue(iObject);
	}

	/// <summary>A read-only property reads the kernel value and refuses a write, leaving it as it was.</summary>
	void AssertReadOnly<T>(DataAspect management, string property, IObjectBase iObject, T stored, T other)
	{
		// Result.Error is compared by reference, so a refused write must return that shared
		// instance. The kernel value is read back to show nothing was written.
		var accessor = management.GetDataAccessor<T>(property);
		Assert.Equal(stored, accessor.GetValue(iObject));
		Assert.Same(Result.Error, accessor.SetValue(iObject, other));
		Assert.Equal(stored, Kernel<T>(property, iObject));
	}

	[Fact]
	public void NameableReadsTheKernelNameAndRefusesWrites()
	{
		AssertReadOnly(Management("torneTec_EIF_Nameable"), "Name", Make("Boot"), "Boot", "Other");
	}

	[Fact]
	public void AddressableReadsAndWritesTheKernelAddress()
	{
		var iObject = Make(address: 0x100);
		var address = Management("torneTec_EIF_Addressable").GetDataAccessor<ulong>("Address");

		Assert.Equal(0x100UL, address.GetValue(iObject));
		Assert.True(address.SetValue(iObject, 0x200).Succeeded);
		Assert.Equal(0x200UL, Kernel<ulong>("Address", iObject));
	}

	/// <summary>
	/// AddressEnd is inclusive: 0x100 + 0x10 - 1 = 0x10F. With length 0 the end is the address
	/// itself, 0x100, not one below it.
	/// </summary>
	[Fact]
	public void SegmentableAddressAndLengthAreReadOnlyAndAddressEndIsInclusive()
	{
		var management = Management("torneTec_EIF_Segmentable");
		var iObject = Make(address: 0x100, length: 0x10);
		AssertReadOnly(management, "Address", iObject, 0x100UL, 0x300UL);
		AssertReadOnly(management, "Length", iObject, 0x10UL, 0x30UL);

		var end = management.GetDataAccessor<ulong>("AddressEnd");
		Assert.Equal(0x10FUL, end.GetValue(iObject));
		SetKernel<ulong>("Length", iObject, 0);
		Assert.Equal(0x100UL, end.GetValue(iObject));
	}

	[Fact]
	public void SegmentableAddressEndWriteStoresTheLength()
	{
		var end = Management("torneTec_EIF_Segmentable").GetDataAccessor<ulong>("AddressEnd");
		var iObject = Make(address: 0x100, length: 1);

		Assert.True(end.SetValue(iObject, 0x10F).Succeeded);
		Assert.Equal(0x10UL, Kernel<ulong>("Length", iObject));

		Assert.False(end.SetValue(iObject, 0xFF).Succeeded);
		Assert.Equal(0x10UL, Kernel<ulong>("Length", iObject));
	}

	[Fact]
	public void FlagableReadsFlagsAndRefusesWrites()
	{
		var iObject = Make();
		SetKernel<uint>("Flags", iObject, 5);
		AssertReadOnly(Management("torneTec_EIF_Flagable"), "Flags", iObject, 5u, 1u);
	}

	/// <summary>
	/// Type is offered both as stored text and, under the same name, as a System.Type; a name that
	/// resolves to no type gives null.
	/// </summary>
	[Fact]
	public void TypeableReadsTheTypeTextAndResolvesItAsSystemType()
	{
		var management = Management("torneTec_EIF_Typeable");
		var iObject = Make();
		SetKernel("Type", iObject, "System.String");
		AssertReadOnly(management, "Type", iObject, "System.String", "System.Int32");

		var type = management.GetDataAccessor<Type>("Type");
		Assert.Equal(typeof(string), type.GetValue(iObject));
		SetKernel("Type", iObject, "No.Such.Type");
		Assert.Null(type.GetValue(iObject));
	}

	[Fact]
	public void VersionableReadsTheVersionAndRefusesWrites()
	{
		var iObject = Make();
		SetKernel("Version", iObject, "1.2");
		AssertReadOnly(Management("torneTec_EIF_Versionable"), "Version", iObject, "1.2", "2.0");
	}

	[Fact]
	public void ContentableGivesTheBytesAndTheirCountReadOnly()
	{
		var management = Management("torneTec_EIF_Contentable");
		var iObject = Make();
		// Declared as IList<byte> so that SetKernel infers T as IList<byte> and uses the kernel
		// accessor of that type rather than one for byte[].
		IList<byte> bytes = new byte[] { 1, 2, 3 };
		SetKernel("Content", iObject, bytes);

		AssertReadOnly(management, "Content", iObject, bytes, new byte[0]);
		// Length is derived from the content: three bytes give 3, and writing it is refused.
		var length = management.GetDataAccessor<ulong>("Length");
		Assert.Equal(3UL, length.GetValue(iObject));
		Assert.Same(Result.Error, length.SetValue(iObject, 7));
	}

	[Fact]
	public void ActionableReadsTheActionAndRefusesWrites()
	{
		var iObject = Make();
		SetKernel("Action", iObject, "0x10+2");
		AssertReadOnly(Management("torneTec_EIF_Actionable"), "Action", iObject, "0x10+2", "1");
	}

	/// <summary>
	/// A kernel True reads true and Undefined reads false until the flag is written through the
	/// management layer. That write reaches the kernel as True. Afterwards a kernel Undefined still
	/// reads true, while an explicit False wins.
	/// </summary>
	[Fact]
	public void DeleteablePropagatesToTheKernelAndFallsBackToTheOwnMark()
	{
		var isDeleted = Management("torneTec_EIF_Deleteable").GetDataAccessor<bool>("IsDeleted");
		var iObject = Make();

		SetKernel("IsDeleted", iObject, Bool3.True);
		Assert.True(isDeleted.GetValue(iObject));
		SetKernel("IsDeleted", iObject, Bool3.Undefined);
		Assert.False(isDeleted.GetValue(iObject));

		Assert.True(isDeleted.SetValue(iObject, true).Succeeded);
		Assert.Equal(Bool3.True, Kernel<Bool3>("IsDeleted", iObject));
		SetKernel("IsDeleted", iObject, Bool3.Undefined);
		Assert.True(isDeleted.GetValue(iObject));
		SetKernel("IsDeleted", iObject, Bool3.False);
		Assert.False(isDeleted.GetValue(iObject));
	}

	/// <summary>
	/// Stored text is evaluated and read as ulong: 0x10+2 gives 16 + 2 = 18, (3+4)*2 gives 14, and
	/// -1 wraps to 2^64 - 1. Writing 42 stores the decimal text "42", and an accessor made with
	/// null as its second argument reads that back as 42.
	/// </summary>
	[Fact]
	public void ActionProcessorEvaluatesTheStoredTextAndWritesDecimalText()
	{
		var text = Management("torneTec_EIF_Nameable").GetDataAccessor<string>("Action");
		var value = new ActionProcessorDataAccessorUInt64(text);
		var iObject = Make();

		foreach (var pair in new[] { Tuple.Create("0x10+2", 18UL), Tuple.Create("(3+4)*2", 14UL), Tuple.Create("-1", 18446744073709551615UL) })
		{
			text.SetValue(iObject, pair.Item1);
			Assert.Equal(pair.Item2, value.GetValue(iObject));
		}
		Assert.True(value.SetValue(iObject, 42).Succeeded);
		Assert.Equal("42", text.GetValue(iObject));
		Assert.Equal(42UL, new ActionProcessorDataAccessorUInt64(text, null).GetValue(iObject));
	}

	[Fact]
	public void DispatchingAccessorReadsAndWritesTheDispatchedObject()
	{
		var name = Management("torneTec_EIF_Versionable").GetDataAccessor<string>("Name");
		var source = Make("Source");
		var target = Make("Target");
		var accessor = new DispatchingReferencingDataAccessor<string>(t => new Pair<IObjectBase, IDataAccessor<string>>(target, name));

		Assert.Equal("Target", accessor.GetValue(source));
		Assert.True(accessor.SetValue(source, "Renamed").Succeeded);
		Assert.Equal("Renamed", Kernel<string>("Name", target));
		Assert.Equal("Source", Kernel<string>("Name", source));
		Assert.Same(ValueTypeFunctions<string>.Instance, accessor.ValueTypeFunction);
	}
}
