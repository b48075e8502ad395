/*
 * Editor context-menu tools for numbering, reordering and levelling booth children.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    public Transform setNumParent;
    
    [ContextMenu("SetNumByOrder")]
    void SetNumByOrder()
    {
        for(int i = 0; i < setNumParent.childCount; i++)
        {
            setNumParent.GetChild(i).name = i.ToString();
        }
    }
    
    [ContextMenu("SetNum")]
    void SetNum()
    {
        // Numbers the children in reverse. With four children, the names are 3, 2, 1 and 0.
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            transform.GetChild(i).name = (count - i - 1).ToString();
        }
    }

    /// <summary>
    /// Moves each child to the sibling index written in its name, so every name must parse as an
    /// integer. Each move shifts other siblings, so the pass is repeated once per child until the
    /// order settles.
    /// </summary>
    [ContextMenu("Sort")]
    void Sort()
    {
        int count = transform.childCount;
        for (int j = 0; j < count; j++)
        {
            for(int i = 0; i < count; i++)
            {
                Transform child = transform.GetChild(i);
                int index = int.Parse(child.name);
                child.SetSiblingIndex(index);
            }
        }
    }

    [ContextMenu("ClearY")]
    void ClearY()
    {
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            // Sets each booth's "painting" to local height 0 while keeping its x and z.
            Transform painting = transform.GetChild(i).Find("painting");
            painting.localPosition = new Vector3(painting.localPosition.x, 0, painting.localPosition.z);
        }
    }
}
