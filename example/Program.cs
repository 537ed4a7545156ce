// The start: does the host's part (a kernel layer, a management layer over it, the plug-in loaded
// into it), makes a few objects and prints what a few jobs return through the management layer.
using System;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.FundamentalTypes;

public static class Example
{
	public static readonly string[] PropertySets =
	{
		"torneTec_EIF_Nameable", "torneTec_EIF_Addressable", "torneTec_EIF_Segmentable", "torneTec_EIF_Flagable",
		"torneTec_EIF_Typeable", "torneTec_EIF_Versionable", "torneTec_EIF_Actionable", "torneTec_EIF_Deleteable"
	};

	/// <summary>The kernel layer: the stored properties, the relations "Tree" and the Addressable pair, entity types "Module" and "Segment".</summary>
	public static Access CreateKernel()
	{
		var kernel = new Access("DataKernel", null);
		foreach (var name in new[] { "EntityTypeName", "Name", "Type", "Version", "Action" })
			kernel.DataAspect.DeclareProperty<string>(name);
		kernel.DataAspect.DeclareProperty<ulong>("Address");
		kernel.DataAspect.DeclareProperty<ulong>("Length");
		kernel.DataAspect.DeclareProperty<uint>("Flags");
		kernel.DataAspect.DeclareProperty<Bool3>("IsDeleted");
		kernel.DataAspect.DeclareProperty<IList<byte>>("Content");
		foreach (var name in new[] { "Tree", "torneTec_EIF_Addressable", "torneTec_EIF_AddressableInverse" })
			kernel.DataAspect.DeclareRelation(name);
		kernel.DataAspect.DeclareEntityType("Module");
		kernel.DataAspect.DeclareEntityType("Segment");
		return kernel;
	}

	/// <summary>A management layer over the kernel, with its own "IsDeleted", and the plug-in loaded into it.</summary>
	public static Access CreateManagement(Access kernel, params string[] propertySets)
	{
		var management = new Access("DataManagement", kernel);
		management.DataAspect.DeclareProperty<bool>("IsDeleted");
		management.DataAspect.Load(typeof(torneTec.EIF.Datamanager.Base.Relation.Relations).Assembly, propertySets);
		return management;
	}

	/// <summary>The handle the relation accessors read: the management layer, the kernel as "DataKernel".</summary>
	public static Container CreateHandle(Access management)
	{
		var handle = new Container("Handle", "Management and kernel layer");
		handle.Add(management);
		handle.Add(management.BaseAccess, "DataKernel");
		return handle;
	}

	public static IObjectBase Make(Access kernel, string type, string name, ulong address, ulong length)
	{
		var iObject = kernel.DataAspect.GetGenerator<IObjectBase>(type).Generate();
		kernel.DataAspect.GetDataAccessor<string>("Name").SetValue(iObject, name);
		kernel.DataAspect.GetDataAccessor<ulong>("Address").SetValue(iObject, address);
		kernel.DataAspect.GetDataAccessor<ulong>("Length").SetValue(iObject, length);
		return iObject;
	}

	static void Main()
	{
		var kernel = CreateKernel();
		var management = CreateManagement(kernel, PropertySets);
		var tree = kernel.DataAspect.GetRelationAccessor("Tree");
		var flash = Make(kernel, "Module", "Flash", 0x0, 0x1000);
		var boot = Make(kernel, "Segment", "Boot", 0x0, 0x100);
		var data = Make(kernel, "Segment", "Data", 0x100, 0x200);
		var bootCopy = Make(kernel, "Segment", "Boot", 0x300, 0x10);
		tree.Add(flash, null, null);
		tree.Add(new[] { boot, data, bootCopy }, flash, null);

		var aspect = management.DataAspect;
		var name = aspect.GetDataAccessor<string>("Name");
		var address = aspect.GetDataAccessor<ulong>("Address");
		Console.WriteLine("Name: {0}", name.GetValue(data));
		Console.WriteLine("Address: 0x{0:X}", address.GetValue(data));
		Console.WriteLine("AddressEnd: 0x{0:X}", aspect.GetDataAccessor<ulong>("AddressEnd").GetValue(data));

		var handle = CreateHandle(management);
		handle.Add(tree, "torneTec_EIF_Nameable");
		var named = aspect.GetRelationAccessor("torneTec_EIF_Nameable", handle, "Boot", new Container("Flags", "No flags"));
		Console.WriteLine("Children of {0} named Boot: {1}", name.GetValue(flash),
			string.Join(", ", named.Children(flash).Select(o => name.GetValue(o) + " at 0x" + address.GetValue(o).ToString("X"))));

		var clone = aspect.GetGenerator1<IObjectBase>("torneTec_EIF_Clone", new List<object>()).Generate(data);
		Console.WriteLine("Clone: {0}, {1}", name.GetValue(clone), aspect.GetDataAccessor<string>("EntityTypeName").GetValue(clone));
	}
}
