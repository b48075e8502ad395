/*
 * Declares an empty MonoBehaviour in the Museum namespace with no members.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Museum
{
    public class QuickLogin : MonoBehaviour
    {
    }
}
