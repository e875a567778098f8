using TMPro;
using UnityEngine;

/// <summary>
/// Component used to save the referenced search result text component values, for later uses in the lobby menu, such as the searching for a lobby function within the LobbyMenu.cs class.
/// </summary>
public class LobbySearchResult : MonoBehaviour
{
    [SerializeField, Tooltip("The text element that contains the lobby search result's ID")]
    private TextMeshProUGUI lobbyID = null;

    /// <summary>
    /// The ID is read from the displayed text, so whatever is shown in this label is what gets
    /// joined.
    /// </summary>
    public string LobbyID {
        get { return lobbyID.text; }
        private set { lobbyID.text = value; }
    }

    [SerializeField, Tooltip("The text element that contains the lobby search result's name")]
    private TextMeshProUGUI lobbyName = null;

    /// <summary>
    /// Returns the displayed name text, and LobbyMenu trims spaces from it before use.
    /// </summary>
    public string LobbyName
    {
        get { return lobbyName.text; }
        private set { lobbyName.text = value; }
    }
}
