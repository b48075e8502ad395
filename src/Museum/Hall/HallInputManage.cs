/*
 * An empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using Soldevo.Tools;

namespace Museum.Hall
{
    public class HallInputManage : MonoBehaviour
    {
    }
}
