/*
 * Checks that a kernel segment's Name reads back through a management layer holding all property
 * sets; the attribute runs the assembly's tests one at a time.
 */
using System.Linq;
using TorneTec.Hbc.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HostTests
{
	[Fact]
	public void PropertySetValueIsReadByNameFromTheManagementLayer()
	{
		var kernel = Example.CreateKernel();
		var management = Example.CreateManagement(kernel, Example.PropertySets);
		var iObject = Example.Make(kernel, "Segment", "Boot", 0x100, 0x10);

		Assert.Equal("Boot", management.DataAspect.GetDataAccessor<string>("Name").GetValue(iObject));
	}
}
