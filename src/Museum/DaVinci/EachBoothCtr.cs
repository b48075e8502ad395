using UnityEngine ;

namespace Museum.DaVinci
{
	/// <summary>
	/// A booth and its audio guide.
	/// </summary>
	public class EachBoothCtr : MonoBehaviour
	{
		public string articleId ;
		public AudioClip introducClip ;

		public bool isHaveClip {
			get { return introducClip != null ; }
		}
	}
}
