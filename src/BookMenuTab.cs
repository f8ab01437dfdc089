using UnityEngine;

namespace Pankapu
{
	/// <summary>
	/// Links a tab object, through its Animator, to the book page tab it stands for.
	/// </summary>
	public class BookMenuTab : MonoBehaviour
	{
        #region Public Attributes

		public BookMenuPage.ETabIdentifier TabIdentifier;
		public Animator Animator;
	
		#endregion
    }
}
