/*
 * Runs a VR sliding jigsaw. GameInitialize scales Target and Simpan to the picture's aspect. It
 * then builds a LumpNum grid of hidden slot pieces under Target, makes visible copies under Simpan
 * beside it, and shuffles the copies by swapping positions. GameInitialize must run before Update
 * sees isGameRun, because the piece lists are created there. In Update, a trigger press grabs a
 * visible piece, holding the trigger makes it follow the controller, and a release calls
 * CheckPiece. CheckPiece snaps the piece into place only when the slot behind it has the same
 * name. When the last piece is placed, GameCenter finishes the game.
 */
using System.Collections.Generic ;
using UnityEngine ;
using MyTools ;
namespace Museum.DaVinci
{
	public class Game_Jigsaw : MonoBehaviour
	{
		private NewJigsawMag newJigsawMag ;
		public Vector2 LumpNum = new Vector2 (4 , 4) ;
		private float TarAndSim_Dir = 0.6f ;     //游戏制作准心距离
		private int LayerJigsaw = 25 ;
		private float MoveZ = -0.0001f ;     //拼图块的z轴移动
		public GameObject Target , Simpan, PreObjPiece ;
		private Vector3 length , TarScale, PieceSize, pieceScale, LxTyPos ;  //长*宽 ; 游戏图片整片大小 ; 每一块的大小 ; 拼图每一块大小 ; Lx_Ty位置		
		private List<GameObject> startKuai, endPiece ;                 //创建的碎片存放
		private Vector2 MaterialSize ;  //小图材质w*h
		private Transform dragGameObject ;
		private LayerMask layerCanDrag ;
		private bool isClickCube ;       //检测是否点击了物体
		private Vector3 offset ;    //保持物体与手柄的距离量
		private Vector3 targetScreenPoint ;
		private Vector3 DownPoint ;
		[HideInInspector] public ControllerMove _controllerMove ;
		private MaterialPropertyBlock mpb ;
		private LittleGamePicAtr curLGPA ;
		void Start ()
		{
			newJigsawMag = FindObjectOfType<NewJigsawMag> () ;
		}
		void Update ()
		{
			if (newJigsawMag.isGameRun && MyHWVRHandCtr.IsAvailable) {
				if (MyHWVRHandCtr.IsTriggerPressUp) {	//如果手柄弹起 			
					// CheckPiece returns true only for a correct placement, which is the only time
					// the remaining count can reach zero.
					if (dragGameObject && CheckPiece ()) {//检测游戏物体的是否在指定位置 
						if (endPiece.Count == 0) {
							FindObjectOfType<GameCenter> ().FinishGame () ;
						}
					}
					isClickCube = false ;				
				}
				if (MyHWVRHandCtr.IsTriggerPressDown) { //如果手柄扳机按下 
					if (CheckGameObject ()) {//检测点击的是否为碎片物体 
						offset = dragGameObject.position - targetScreenPoint ;//计算偏移 
					}
				}			
				if (isClickCube) {//当点击碎片物体时  
					// The piece keeps the grab offset from the controller point, and its local z
					// is pinned to -0.01 so it stays in front of the board.
					dragGameObject.position = _controllerMove.pointTran.position + offset ;//让碎片物体的位置跟随手柄的位置移动 
					Vector3 temp = dragGameObject.localPosition ;
					temp.z = -0.01f ;
					dragGameObject.localPosition = temp ;
				}
			}				
		}
		private void SetPicScale ()
		{
			float picWidth = curLGPA.picScale.x ;
			float picHeight = curLGPA.picScale.y ;
			float picRadio = picWidth / picHeight ;
			// Fits the picture inside a 10 by 15 box with its aspect kept. For example, picScale
			// (4,3) gives a ratio of 1.33, and 10/1.33 = 7.5 < 15, so the size is 10 by 7.5.
			// Picture (1,2) gives a ratio of 0.5, and 10/0.5 = 20, so the size is 7.5 by 15.
			if (10 / picRadio < 15) {
				picWidth = 10 ;
				picHeight = 10 / picRadio ;
			} else {
				picHeight = 15 ;
				picWidth = 15 * picRadio ;
			}
			Vector3 picSize = new Vector3 (picWidth , picHeight , 1) ;
			Target.transform.localScale = picSize ;
			Simpan.transform.localScale = picSize ;
		}
		private void SetMeshRender (Renderer r)
		{
			mpb = new MaterialPropertyBlock () ;
			r.GetPropertyBlock (mpb) ;
			mpb.SetTexture ("_MainTex" , curLGPA.picTex) ;
			r.SetPropertyBlock (mpb) ;
			mpb = null ;
		}
		public void GameInitialize (LittleGamePicAtr lgpa)
		{			
			// These values override the field defaults on every call, and both piece lists are
			// recreated.
			TarAndSim_Dir = 0.042f ;
			MoveZ = -0.00005f ;
			startKuai = new List<GameObject> () ;
			endPiece = new List<GameObject> () ;
			layerCanDrag = 1 << LayerJigsaw ;
			curLGPA = lgpa ;

			length = Target.GetComponent<MeshFilter> ().mesh.bounds.size * 0.3f * 0.21f ;
			SetPicScale () ;
			TarScale = Target.transform.localScale * 0.3f * 0.2f ;
			SetMeshRender (Target.GetComponent<Renderer> ()) ;
			// Turns the mesh size into world-scale board size; adding it to the gap places Simpan
			// one board width plus 0.042 to the side.
			length = Vector3.Scale (length , Target.transform.localScale) ;
			TarAndSim_Dir += length.x ;
			Simpan.transform.position = new Vector3 (Target.transform.position.x + TarAndSim_Dir , Target.transform.position.y , Target.transform.position.z + MoveZ * 2 * 0.21f) ;
			PieceSize.x = length.x / LumpNum.x ;
			PieceSize.y = length.y / LumpNum.y ;
			PieceSize.z = length.z ;
			pieceScale.x = TarScale.x / LumpNum.x ;
			pieceScale.y = TarScale.y / LumpNum.y ;
			pieceScale.z = 0.001f ;
			// Each piece shows 1/LumpNum of the texture on each axis, which is a quarter per axis
			// for the default 4 by 4 grid.
			MaterialSize.x = 1 / LumpNum.x ;
			MaterialSize.y = 1 / LumpNum.y ;

			// LxTyPos is the centre of the top-left piece: half a board left and up from Target,
			// then half a piece back in.
			LxTyPos = new Vector3 (Target.transform.position.x - length.x / 2 + PieceSize.x / 2 , Target.transform.position.y + length.y / 2 - PieceSize.y / 2 , -0.0001f) ;
			//※创建新碎片 并指定碎片位置	 
			CreateNewPiece () ; 					
		}
		void CreateNewPiece ()
		{
			GameObject objpiece = null ;
			int num = 0 ;			
			for (int y = 0; y < LumpNum.y; y++) {
				for (int x = 0; x < LumpNum.x; x++) {
					if (objpiece) {//如果已有碎片预制物件则清空						
						objpiece = null ; 
					}
					objpiece = Instantiate (PreObjPiece) ;//创建碎片团物件
					SetMeshRender (objpiece.GetComponent<Renderer> ()) ;
					// The grid index becomes the name. Copies keep it, and matching names are how
					// CheckPiece recognises the right slot.
					objpiece.name = num.ToString () ;
					// Slot pieces stay invisible but keep their colliders. CheckGameObject ignores
					// them, while CheckPiece's ray can still hit them as drop targets.
					objpiece.GetComponent<MeshRenderer> ().enabled = false ;	
					Vector3 tarPos = Target.transform.position ;						
					//碎片生成位置
					Vector3 piePos = new Vector3 (LxTyPos.x + x * PieceSize.x , LxTyPos.y - y * PieceSize.y , -0.1f) ; 
					objpiece.transform.position = piePos ; //碎片移动
					objpiece.transform.localScale = pieceScale ; //碎片缩放
					objpiece.transform.parent = Target.transform ; //碎片的父类是碎片团
					objpiece.transform.localPosition = new Vector3 (objpiece.transform.localPosition.x , objpiece.transform.localPosition.y , -0.001f) ; //碎片深度调整
					objpiece.GetComponent<Renderer> ().material.mainTextureScale = new Vector2 (MaterialSize.x , MaterialSize.y) ;
					// Row 0 samples the top of the texture. For a 4 by 4 grid, y=0 gives a v
					// offset of 1 - 0.25 = 0.75, and y=3 gives 0.
					objpiece.GetComponent<Renderer> ().material.mainTextureOffset = new Vector2 (x * MaterialSize.x , 1 - (y + 1) * MaterialSize.y) ;
					objpiece.layer = LayerJigsaw ;
					startKuai.Add (objpiece) ;
					num++ ;
				}
			} 
			int keyX = 0 ;
			int keyY = 0 ;
			for (int i = 0; i < startKuai.Count; i++) {
				if (objpiece) //如果已有碎片预制物件则清空 
					objpiece = null ;									
				if (keyX == LumpNum.x) {
					keyX = 0 ;
					keyY ++ ;
				} 				
				objpiece = Instantiate (startKuai [i]) ;//复制碎片
				// The copy's first child, if it has any, is destroyed.
				if (objpiece.transform.childCount > 0) {//碎片经过拷贝会出现子类 故移除
					Destroy (objpiece.transform.GetChild (0).gameObject) ;
				}
				SetMeshRender (objpiece.GetComponent<Renderer> ()) ;
				objpiece.name = startKuai [i].name ;
				// Copies sit one board width plus gap to the side of their slots, with each row
				// pushed up a further 0.008 per row index.
				objpiece.transform.position = new Vector3 (startKuai [i].transform.position.x + TarAndSim_Dir , startKuai [i].transform.position.y + keyY * 0.008f , 0) ; //碎片移动
				objpiece.transform.localScale = pieceScale ; //碎片缩放				
				objpiece.GetComponent<MeshRenderer> ().enabled = true ;
				objpiece.transform.parent = Simpan.transform ; //碎片的父类是碎片团				
				objpiece.transform.localPosition = new Vector3 (objpiece.transform.localPosition.x , objpiece.transform.localPosition.y , -0.1f) ; //碎片深度调整
				endPiece.Add (objpiece) ;
				keyX ++ ;
			}
			// Performs LumpNum.x*LumpNum.y/2 random position swaps, which is 8 for 4 by 4. An
			// index can be paired with itself, so some pieces may keep their place.
			for (int i = 0; i < LumpNum.x * LumpNum.y / 2; i++) {
				int randomA = Random.Range (0 , endPiece.Count) ;
				int randomB = Random.Range (0 , endPiece.Count) ;
				Vector3 temp = endPiece [randomA].transform.position ;
				endPiece [randomA].transform.position = endPiece [randomB].transform.position ;
				endPiece [randomB].transform.position = temp ;
				temp = Vector3.zero ;
			}			
		}
		//检测点击物体是否为碎片 如果是碎片则设定碎片移动以及设置偏移
		bool CheckGameObject ()
		{
			// Only layer 25 pieces are hit. Invisible slot pieces are rejected, so only the
			// visible copies can be grabbed.
			if (Physics.Raycast (_controllerMove.gameRayOri.position , _controllerMove.gameRayOri.forward , out RaycastHit hit , 50 , layerCanDrag)) {
				if (!hit.collider.gameObject.GetComponent<MeshRenderer> ().enabled) {
					return false ;
				}
				isClickCube = true ;
				dragGameObject = hit.collider.gameObject.transform ;
				if (dragGameObject.parent.name == Target.name) {
					return false ;
				}
				targetScreenPoint =_controllerMove.pointTran.position ;
				// DownPoint is where a piece returns to if it is dropped anywhere but its own
				// slot.
				DownPoint = dragGameObject.transform.position ;
				return true ;
			} else {
				return false ;
			}
		}
		bool CheckPiece ()
		{
			if (isClickCube == false) {
				return false ;
			} else {
				// The dragged piece's collider is switched off so the ray passes through it and
				// hits whatever lies behind.
				dragGameObject.GetComponent<BoxCollider> ().enabled = false ;
				if (Physics.Raycast (_controllerMove.gameRayOri.position , _controllerMove.gameRayOri.forward , out RaycastHit hit , 50 , layerCanDrag)) {
					Transform front_SelectedCube = hit.collider.gameObject.transform ;
					dragGameObject.GetComponent<BoxCollider> ().enabled = true ;
					if (front_SelectedCube.name == dragGameObject.name) {
						// Snaps the piece onto its slot and disables both colliders, so neither
						// can be grabbed or matched again.
						dragGameObject.transform.position = front_SelectedCube.transform.position ;
						endPiece.Remove (dragGameObject.gameObject) ;
						isClickCube = false ;
						dragGameObject.GetComponent<BoxCollider> ().enabled = false ;
						front_SelectedCube.GetComponent<BoxCollider> ().enabled = false ;
						return true ;
					} else {
						isClickCube = false ;
						dragGameObject.transform.position = DownPoint ;
						return false ;
					}
				} else {
					isClickCube = false ;
					dragGameObject.GetComponent<BoxCollider> ().enabled = true ;	
					dragGameObject.transform.position = DownPoint ;
					return false ;
				}
			}
		}
	}
}
