using System;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Services the [ExtendMember] members of an adapter's extender (an IAdapterExtender) as dynamic
    /// members of the adapter.
    /// </summary>
    public class AdapterExtenderHelper : ExtenderHelper
    {
        private IAdapter mAdapter;

        public AdapterExtenderHelper(IAdapter adapter) : base(adapter)
        {
            mAdapter = adapter;
        }

        public void InitializeDynamicMembers(Type extenderType)
        {
            base.InitializeDynamicMembers(mAdapter, extenderType);
        }

        public IAdapterExtender CreateExtender(string extenderType)
        {
            return (IAdapterExtender)base.CreateExtender(mAdapter, extenderType);
        }
    }
}
