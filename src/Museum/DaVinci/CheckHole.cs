/*
 * A pick on a hole with a no marker shows that marker at the hit point for one second; otherwise
 * this hole and its pair show yes, stop taking hits, and add one to the count.
 */
using UnityEngine ;

namespace Museum.DaVinci
{
	public class CheckHole : MonoBehaviour
	{
		public GameObject yes ;
		public GameObject no ;
		public CheckHole otherhole ;

		public void Check (Vector3 pos , PickHole pickhole)
		{
			if (no) {
				no.SetActive (true) ;
				no.transform.position = pos ;
				Invoke ("HideNo" , 1f) ;
			} else {
				GetComponent<BoxCollider> ().enabled = false ;
				yes.SetActive (true) ;
				pickhole.AddNum () ;
				if (otherhole) {
					otherhole.GetComponent<BoxCollider> ().enabled = false ;
					otherhole.yes.SetActive (true) ;
				}
			}
		}

		void HideNo ()
		{
			no.SetActive (false) ;
		}
	}
}
