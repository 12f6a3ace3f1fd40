/*
 * Sits on a TextMenu's object and holds the highlight objects drawn behind its options. When the
 * menu is popped, TextMenu.OnPop calls DisableAll so no option stays highlighted.
 */
using UnityEngine;

public class TextMenuHighlighter : MonoBehaviour
{
    public GameObject[] highlights = new GameObject[0];

    public void DisableAll()
    {
        foreach (GameObject highlight in highlights)
        {
            if (highlight != null)
            {
                highlight.SetActive(false);
            }
        }
    }
}
