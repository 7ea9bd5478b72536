using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// A stack of its own session for a branch of execution that runs on the locals of another stack;
	/// it keeps that stack referenced while it is.
	/// </summary>
	public class VirtualStack : BaseStack
	{
		private readonly BaseStack mParentStack;
		private int mReferenceCount;

		public VirtualStack(BaseStack parentStack)
		{
			mParentStack = parentStack;
		}

		public override Automator Automator
		{
			get { return mParentStack.Automator; }
		}

		public override BaseStack RootStack
		{
			get { return mParentStack.RootStack; }
		}

		internal override int RefCount
		{
			get { return mReferenceCount; }
		}

		internal override void IncrementRefCount()
		{
			System.Threading.Interlocked.Increment(ref mReferenceCount);
			mParentStack.IncrementRefCount();
		}

		internal override void DecrementRefCount()
		{
			System.Threading.Interlocked.Decrement(ref mReferenceCount);
			mParentStack.DecrementRefCount();
		}

		public override bool ExistsOnStack(ComponentIdentity compId)
		{
			return mParentStack.ExistsOnStack(compId);
		}

		public override bool IsCreated(ComponentIdentity compId)
		{
			return mParentStack.IsCreated(compId);
		}

		public override object GetLocal(ComponentIdentity compId)
		{
			return mParentStack.GetLocal(compId);
		}
	}
}
