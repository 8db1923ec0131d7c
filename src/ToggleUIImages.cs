/*
 * Swaps an Image between two sprites on each ToggleImage call. A flag that starts on the first
 * sprite tracks which one is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleUIImages : MonoBehaviour
{
    public Sprite spriteOne;   
    public Sprite spriteTwo;

    public Image imageUI;  

    bool bImageOne = true;

    public void ToggleImage()
    {
        if (bImageOne)
        {
            imageUI.sprite = spriteTwo;
        }
        else
        {
            imageUI.sprite = spriteOne;
        }

        bImageOne = !bImageOne;

    }
}
