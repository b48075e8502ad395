/*
 * Picture settings: name matched to a prefab, size ratio, and texture.
 */
using UnityEngine ;

namespace Museum.DaVinci
{
	[System.Serializable]
	public class LittleGamePicAtr
	{
		public string picName ;
		public Vector3 picScale ;
		public Texture picTex ;
	}
}
