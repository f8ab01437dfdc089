// Stand-in for the CinemaDirector plug-in (cutscene player): the attribute listing an item in the editor's menus.
using System;

namespace CinemaDirector
{
	public enum CutsceneItemGenre
	{
		GlobalItem,
		ActorItem
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CutsceneItemAttribute : Attribute
	{
		public string Category { get; private set; }
		public string Label { get; private set; }
		public CutsceneItemGenre[] Genres { get; private set; }

		public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
		{
			Category = category;
			Label = label;
			Genres = genres;
		}
	}
}
