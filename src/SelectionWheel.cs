/*
 * Runs the power-up selection wheel. At Start it finds the scene objects it needs by tag, maps
 * each power-up's wheel icon to that power-up's index, subscribes to end-of-turn and power-up
 * collection events, then hides itself. Collection events light or blacken icons through
 * UpdateOption. SelectOption raycasts the pointer against the canvas and turns the hit icon's
 * index into the power-up type held in that slot of the local player's collection. It passes that
 * type to the player, and also to the server when joining online, then shows its icon by the
 * cursor; the choice lives in selectedOption and falls back to Unset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Unity.Netcode;
using UnityEngine.Events;

public class SelectionWheel : NetworkBehaviour
{
    // Holds all the currently selectable options
    private bool[] options = new bool[(int)PowerUpMutator.PowerUpTypes.Count];

    // Stores the positions of the cursor and the nearest option
    private EventSystem eventSystem = null;
    private GraphicRaycaster graphicRaycaster = null;
    private PointerEventData pointerEventData = null;
    private PowerUpMutator.PowerUpTypes selectedOption;
    /// <summary>
    /// Indexed by each power-up's PowerUpIndex and filled in Start. Slots with no tagged icon stay
    /// null, and UpdateOption skips them.
    /// </summary>
    private SelectionWheelOption[] selectionWheelOptions = new SelectionWheelOption[(int)PowerUpMutator.PowerUpTypes.Count];

    // Secondary icons
    [SerializeField]
    private Image backImage = null;

    private GameManager gameManager = null;
    private MutatorManager mutatorManager = null;
    private CursorScript cursorScript = null;

    // Change selectable options
    public void AddOption(PowerUpMutator.PowerUpTypes powerUpToAdd)
    {
        // Unset is not a real slot, so it never marks an option.
        if (powerUpToAdd == PowerUpMutator.PowerUpTypes.Unset) { return; }

        options[(int)powerUpToAdd] = true;
    }

    // Detects which option the pointer is over by performing a ray cast
    public void SelectOption()
    {
        pointerEventData = new PointerEventData(eventSystem);
        pointerEventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        graphicRaycaster.Raycast(pointerEventData, results);

        SelectionWheelOption option = null;

        // Only the first hit that carries a SelectionWheelOption counts. If no such icon is hit,
        // selectedOption keeps its previous value rather than resetting.
        foreach (RaycastResult result in results)
        {
            option = result.gameObject.GetComponent<SelectionWheelOption>();
            
            if (option == null) { continue; }

            ChangeSelectedOption(option.OptionIndex);

            break;
        }

        gameManager.ThisPlayer.SelectPowerUp(selectedOption);

        if (MatchmakingSystem.IsJoiningClient)
        {
            gameManager.ChosenPlayer.SelectPowerUpServerRpc(gameManager.ChosenPlayer.Name, selectedOption);
        }

        // No helper icon is shown when nothing is chosen or the type's value lies outside the
        // collection array. Otherwise it is the icon of the power-up in the slot numbered by the
        // type's value, or null if that slot is empty.
        Sprite cursorHelperSprite = (selectedOption == PowerUpMutator.PowerUpTypes.Unset || (int)selectedOption >= gameManager.ThisPlayer.CollectedPowerUps.Length) ? null : gameManager.ThisPlayer.CollectedPowerUps[(int)selectedOption]?.Icon;
        cursorScript.ChangeHelperIcon(cursorHelperSprite);
    }

    public void RefreshPowerUpIcons()
    {
        for (int i = 0; i < options.Length; i++)
        {
            // Stops at the shorter of the option count and the player's collection, so slots
            // beyond either are left untouched.
            if (i >= gameManager.ThisPlayer.CollectedPowerUps.Length) { break; }

            bool optionSelectable = (gameManager.ThisPlayer.CollectedPowerUps[i] != null);

            UpdateOption(i, optionSelectable);
        }
    }

    public void RefreshBackButton()
    {
        if (!gameManager)
        {
            gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();
        }

        if (!gameManager || !backImage) { return; }

        backImage.sprite = gameManager.ThisPlayer.Sprite;
    }

    // Start is called before the first frame update
    void Start()
    {
        FindComponents();

        AddOption(mutatorManager.BridgeGapPowerUp.PowerUpType);
        AddOption(mutatorManager.BombPowerUp.PowerUpType);
        AddOption(mutatorManager.FlingPowerUp.PowerUpType);

        // Icons are found by tag and stored at each power-up's PowerUpIndex, which must lie within
        // the power-up type count.
        selectionWheelOptions[mutatorManager.BridgeGapPowerUp.PowerUpIndex] = GameObject.FindGameObjectWithTag("Bridge Gap Selection Wheel Icon").GetComponent<SelectionWheelOption>();
        selectionWheelOptions[mutatorManager.BombPowerUp.PowerUpIndex] = GameObject.FindGameObjectWithTag("Bomb Selection Wheel Icon").GetComponent<SelectionWheelOption>();
        selectionWheelOptions[mutatorManager.FlingPowerUp.PowerUpIndex] = GameObject.FindGameObjectWithTag("Fling Selection Wheel Icon").GetComponent<SelectionWheelOption>();

        gameManager.EndTurnEvent.AddListener(SelectNothing);

        gameManager.Cross.PowerUpStateChanged.AddListener(PowerUpStateChanged);
        gameManager.Circle.PowerUpStateChanged.AddListener(PowerUpStateChanged);

        RefreshPowerUpIcons();

        RefreshBackButton();

        // Starts with nothing chosen, then hides the wheel. Start has already run, so reopening
        // the wheel does not repeat this setup.
        ChangeSelectedOption(-1);

        gameObject.SetActive(false);
    }

    private void FindComponents()
    {
        eventSystem = GameObject.FindGameObjectWithTag("Canvas").GetComponent<EventSystem>();
        graphicRaycaster = GameObject.FindGameObjectWithTag("Canvas").GetComponent<GraphicRaycaster>();
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        mutatorManager = GameObject.FindGameObjectWithTag("Mutator Manager").GetComponent<MutatorManager>();
        cursorScript = GameObject.FindGameObjectWithTag("Cursor Helper Icon").GetComponent<CursorScript>();
    }

    private void PowerUpStateChanged(int playerIndex, int powerUpIndex, bool collected)
    {
        // Just incase this object handles the events of the cross player gameobject after that gameobject gets deleted
        // Search for this players gamemanager
        if (!gameManager)
        {
            gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();

            if (!gameManager) { return; }
        }

        // Only carry out this function if the collector is this machine's player
        if (MatchmakingSystem.IsOnline && playerIndex != gameManager.ChosenPlayer.Index) { return; }

        // Unset's value used as the index signals a change to the whole collection, so every icon
        // is re-read. Any other index updates just that one icon.
        if (powerUpIndex == (int)PowerUpMutator.PowerUpTypes.Unset)
        {
            RefreshPowerUpIcons();
        }
        else
        {
            UpdateOption(powerUpIndex, collected);
        }
    }

    private void UpdateOption(int optionInex, bool selectable)
    {
        if (selectionWheelOptions[optionInex] == null ||  selectionWheelOptions[optionInex].Button == null || selectionWheelOptions[optionInex].Icon == null) { return; }

        selectionWheelOptions[optionInex].Button.interactable = selectable;
        // Uncollected power-ups show as black silhouettes with a non-interactable button.
        selectionWheelOptions[optionInex].Icon.color = selectable ? Color.white : Color.black;
    }

    private void ChangeSelectedOption(int optionIndex)
    {
        // -1, out-of-range indexes and empty slots all mean no choice. Otherwise the type is taken
        // from the collected object, not from the index itself.
        if (optionIndex < 0 || optionIndex >= options.Length || optionIndex >= gameManager.ThisPlayer.CollectedPowerUps.Length || gameManager.ThisPlayer.CollectedPowerUps[optionIndex] == null) { selectedOption = PowerUpMutator.PowerUpTypes.Unset; return; }
        selectedOption = gameManager.ThisPlayer.CollectedPowerUps[optionIndex].PowerUpType;
    }

    private void SelectNothing()
    {
        ChangeSelectedOption(-1);
    }
}
