using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.EIF.Datamanager.Base.Entities
{
    /// <summary>
    /// Deletion mark over the kernel's three-state flag and the management layer's own mark: a
    /// kernel value of true or false is the answer, its third value leaves it to the own mark.
    /// A write marks both.
    /// </summary>
    public class DeletePropagationDataAccessor : DataAccessorBase<bool>
    {
        IDataAccessor<Bool3> datKernelIsDeleted;
        IDataAccessor<bool> datIsDeleted;

        public DeletePropagationDataAccessor(IDataAccessor<Bool3> datKernelIsDeleted, IDataAccessor<bool> datIsDeleted)
        {
            this.datKernelIsDeleted = datKernelIsDeleted;
            this.datIsDeleted = datIsDeleted;
        }

        public override bool GetValue(IObjectBase t)
        {
            switch (datKernelIsDeleted.GetValue(t))
            {
                case Bool3.True:
                    return true;
                case Bool3.False:
                    return false;
                default:
                    return datIsDeleted.GetValue(t);
            }
        }

        public override IResult SetValue(IObjectBase t, bool v)
        {
            datIsDeleted.SetValue(t, v);
            return datKernelIsDeleted.SetValue(t, v ? Bool3.True : Bool3.False);
        }
    }
}
