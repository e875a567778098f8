/*
 * Tints a slider handle's Image yellow while selected and white otherwise. The Image is cached in
 * Awake, so Select relies on Awake having run.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderHandle : MonoBehaviour
{
    private Image handleImage = null;

    public void Select(bool isSelected)
    {
        if (isSelected)
        {
            handleImage.color = Color.yellow;
        }
        else
        {
            handleImage.color = Color.white;
        }
    }

    void Awake()
    {
        handleImage = GetComponent<Image>();    
    }
}
