/*
 * Keeps one error overlay that survives scene loads. The first instance claims Singleton and later
 * ones destroy themselves, while SetMessage writes the text and shows the overlay and IsOpen
 * follows the last toggle.
 */
using TMPro;
using UnityEngine;

public class ErrorMessage : MonoBehaviour
{
    public static ErrorMessage Singleton { get; private set; } = null;

    [SerializeField]
    [Tooltip("The game-object that's enabled when an error message appears.")]
    private GameObject errorMessageOverlay = null;

    [SerializeField]
    [Tooltip("The text component that displays the error message.")]
    private TextMeshProUGUI errorMessageText = null;

    public static bool IsOpen { get; private set; } = false;

    public void OpenMessage()
    {
        ToggleMessageState(true);
    }
    public void CloseMessage()
    {
        ToggleMessageState(false);
    }

    public void SetMessage(string newErrorMessage)
    {
        // Null or empty text keeps the previous text and leaves the overlay as it was.
        if (string.IsNullOrEmpty(newErrorMessage))
        {
            return;
        }
        errorMessageText.text = newErrorMessage;
        OpenMessage();
    }

    private void Awake()
    {
        if (Singleton && Singleton != this)
        {
            Destroy(gameObject);
            // Destroy only takes effect at the end of the frame, so this return stops the
            // duplicate from claiming Singleton or DontDestroyOnLoad.
            return;
        }

        Singleton = this;

        DontDestroyOnLoad(gameObject);
    }
    private void Start()
    {
        errorMessageOverlay.SetActive(false);
    }
    private void ToggleMessageState(bool enabled)
    {
        errorMessageOverlay.SetActive(enabled);
        IsOpen = enabled;
    }
}
