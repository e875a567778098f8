/*
 * Holds inspector-set data for one selection wheel icon: its name, the index SelectionWheel treats
 * as a power-up slot when this icon is hit, and the image and button it tints or disables.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionWheelOption : MonoBehaviour
{
    [SerializeField]
    private string optionName = null;
    public string OptionName { get { return optionName; } private set { } }

    [SerializeField]
    private int optionIndex = 0;
    public int OptionIndex { get { return optionIndex; } private set { } }

    [SerializeField]
    private Image icon = null;
    public Image Icon { get { return icon; } private set { icon = value; } }

    [SerializeField]
    private Button button = null;
    public Button Button { get { return button; } private set { button = value; } }
}
