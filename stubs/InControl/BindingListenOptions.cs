// Stand-in for InControl (input devices): the rules for taking a new binding while an action listens.
using System;

namespace InControl
{
	public class BindingListenOptions
	{
		public bool IncludeControllers = true;
		public bool IncludeKeys = true;
		public uint MaxAllowedBindings = 0;
		public uint MaxAllowedBindingsPerType = 0;
		public bool AllowDuplicateBindingsPerSet = false;
		public bool UnsetDuplicateBindingsOnSet = false;

		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
	}
}
