// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): the editor category an action is listed under.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public string Category { get; private set; }

		public ActionCategoryAttribute(string category)
		{
			Category = category;
		}
	}
}
