using System;

namespace ManagedMD
{
	/// <summary>
	/// Wraps a stack state whose call target is known; the arguments are read from it only on first
	/// use.
	/// </summary>
	public class CallSite
	{
		PossibleStack m_PossibleStack;
		StackElement[] m_Args;
		public CallSite( PossibleStack stack)
		{
			if( stack.CallTarget == null)
				throw new ArgumentException("PossibleStack has no known CallTarget" );
			m_PossibleStack = stack;
		}
		public StackElement[] Args
		{
			get
			{
				if( m_Args == null)
				{
					m_Args = m_PossibleStack.GetCallArgs();
				}
				return m_Args;
			}
		}
		public Type ThisType
		{
			get
			{
				// newobj's receiver is the type it constructs. Static targets have no receiver;
				// otherwise the receiver is argument 0, and null is returned when no arguments
				// were recovered.
				if( m_PossibleStack.NewObj )
					return Target.Type;
				if( Target.IsStatic() )
					return null;
				if( Args.Length < 1 )
					return null;
				return Args[0].Type;
			}
		}
		public Method Target
		{
			get
			{
				return m_PossibleStack.CallTarget;
			}
		}
	}
}
