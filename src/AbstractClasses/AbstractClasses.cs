using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Function;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Properties;
using TorneTec.Hbc.Data.Properties.Interfaces;
using torneTec.EIF.Datamanager.Base.Inheritable;
using torneTec.Common.Foundation.BasicDataStructures.Property;

namespace torneTec.EIF.Datamanager.Base.AbstractClasses
{
}
