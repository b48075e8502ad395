/*
 * Renames each child to "Booth_Painting_" plus its zero-based index.
 */
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    [ContextMenu("SetNum")]
    void SetNum()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).name = "Booth_Painting_" + i;
        }
    }
}
