/*
 * Runs the hole-picking game. PlayPickHole clears any previous board, hides the game house, spawns
 * the prefab named by picName and counts its targets. While the game runs, clicks on a CheckHole
 * are forwarded to it. AddNum advances the "found/total" text and finishes the game on reaching
 * the total.
 */
using UnityEngine ;

namespace Museum.DaVinci
{
	public class PickHole : MonoBehaviour
	{
		public GameObject gamePlayObj ;
		public GameObject pickHoleObj ;
		public GameObject[] gamePrefabs ;
		private Transform game ;
		private TextMesh numText ;
		private int totalNum ;
		private int curNum ;
		public bool isGameRun ;

		/// <summary>
		/// The click subscription lives only while this component is enabled; OnDisable removes it
		/// again.
		/// </summary>
		private void OnEnable ()
		{
			InputClick.uiClickSth += OneFingerClick ;
		}
		private void OnDisable ()
		{
			InputClick.uiClickSth -= OneFingerClick ;
		}
		private void Start ()
		{
			isGameRun = false ;
			pickHoleObj.SetActive (isGameRun) ;
			gamePlayObj.SetActive (isGameRun) ;
		}
		private void OneFingerClick (RaycastHit hit)
		{		
			if (isGameRun)
				if (hit.transform.GetComponent<CheckHole> ())
					hit.transform.GetComponent<CheckHole> ().Check (hit.point , this) ;
		}
		public void PlayPickHole (bool isOpen , LittleGamePicAtr lgpa = null)
		{
			if (game != null)
				Destroy (game.gameObject) ;			
			isGameRun = isOpen ;
			FindObjectOfType<GameCenter> ().gameHouse.SetActive (!isGameRun) ;
			gamePlayObj.SetActive (isGameRun) ;
			pickHoleObj.SetActive (isGameRun) ;
			if (isGameRun) {
				// If several prefabs share the name, the last match is the one kept.
				for (int i = 0; i < gamePrefabs.Length; i++) {
					if (gamePrefabs [i].name.Equals (lgpa.picName))
						game = Instantiate (gamePrefabs [i]).transform ;
				}
				game.parent = pickHoleObj.transform ;
				game.localPosition = Vector3.zero ;
				game.localEulerAngles = Vector3.zero ;
				game.localScale = Vector3.one ;			
				numText = game.parent.Find ("PicNum").GetComponent<TextMesh> () ;
				// The total is the child count of Picture1; for example, 5 children show "0/5".
				totalNum = game.Find ("PickHoleCanvas/PickHole/Picture1").childCount ;				
				curNum = 0 ;
				numText.text = curNum.ToString () + "/" + totalNum.ToString () ;
			}
		}
		public void AddNum ()
		{
			curNum ++ ;
			numText.text = curNum.ToString () + "/" + totalNum.ToString () ;
			// The equality test fires FinishGame once, on the exact step where the count reaches
			// the total.
			if (curNum == totalNum)
				FindObjectOfType<GameCenter> ().FinishGame () ;
		}
	}
}
