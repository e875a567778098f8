/*
 * Shows a confirmation pop-up and lets async callers await the player's answer: Confirm and Cancel
 * set shared static flags, and WaitForPlayerConfirmation polls them every 200 ms before hiding the
 * pop-up and returning the choice.
 */
using UnityEngine;
using System.Threading.Tasks;

public class ConfirmChoiceMenu : MonoBehaviour
{
    private static bool actionTaken = false;
    private static bool choiceConfirmed = false;

    public void Confirm()
    {
        choiceConfirmed = true;
        actionTaken = true;
    }

    public void Cancel()
    {
        choiceConfirmed = false;
        actionTaken = true;
    }

    public static async Task<bool> WaitForPlayerConfirmation()
    {
        // With the prompt disabled in settings, the choice counts as confirmed and no pop-up is
        // shown.
        if (!GameSettingsMenu.ShowPlayerConfirmationPrompt)
        {
            choiceConfirmed = true;
            return choiceConfirmed;
        }

        // Activating this pop-up
        ConfirmChoiceMenu _menu = FindAnyObjectByType<ConfirmChoiceMenu>(FindObjectsInactive.Include);
        _menu.gameObject.SetActive(true);

        // Waiting for the player to interact with this pop-up
        while (!actionTaken)
        {
            await Task.Delay(200);
        }

        // Deactivating this pop-up
        _menu = FindAnyObjectByType<ConfirmChoiceMenu>(FindObjectsInactive.Include);
        _menu.gameObject.SetActive(false);
        // Clearing the flag lets the next call wait again; choiceConfirmed keeps the last answer
        // until another button press.
        actionTaken = false;

        return choiceConfirmed;
    }
}
