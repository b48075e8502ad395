/*
 * Declares an empty MonoBehaviour in the hall namespace that has no members.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Museum.Hall
{
	public class MakeHallConfigXml : MonoBehaviour
	{


	}
}
