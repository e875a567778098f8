using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the cursor texture to the current player's and keeps a stack of helper icons so a cleared
/// icon can fall back to the one before it.
/// </summary>
public class CursorScript : NetworkBehaviour
{
    [SerializeField]
    private Texture2D defaultCursor = null;

    [SerializeField]
    private Image cursorHelperIcon = null;
    private Stack<Sprite> helperIconStack = new Stack<Sprite>();
    private GameManager gameManager = null;

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameManager>();
        // Both events refresh the cursor, so it follows turn changes and resets without polling.
        gameManager.EndTurnEvent.AddListener(UpdateCursor);
        gameManager.GameResetEvent.AddListener(UpdateCursor);

        UpdateCursor();
        // Passing null clears the stack and hides the icon, so the game starts with no helper
        // shown.
        ChangeHelperIcon(null);
    }
    private void Update()
    {
        UpdateHelperIconsPosition();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (gameManager)
        {
            gameManager.EndTurnEvent.RemoveListener(UpdateCursor);
            gameManager.GameResetEvent.RemoveListener(UpdateCursor);
        }
        // Puts the default cursor back so the player's texture doesn't outlive this object.
        Cursor.SetCursor(defaultCursor, Vector2.zero, CursorMode.ForceSoftware);
    }

    private void UpdateCursor()
    {
        // Update can run before Start has found the game manager.
        if (!gameManager)
        {
            return;
        }

        Cursor.SetCursor(gameManager.ThisPlayer.CursorTexture, Vector2.zero, CursorMode.ForceSoftware);
    }
    private void UpdateHelperIconsPosition()
    {
        // Following the mouse only matters while an icon is visible.
        if (!cursorHelperIcon.enabled)
        {
            return;
        }
        // Places the icon 25 pixels right of and 5 pixels above the pointer, in screen space.
        Vector3 cursorIconOffset = new Vector3(25f, 5f, 0f);
        transform.position = Input.mousePosition + cursorIconOffset;
    }

    public void ToggleHelperIcon(bool enabled)
    {
        cursorHelperIcon.enabled = enabled;

        //If the helper icon was disabled, then make you can go back to the previous helper icon.
        if (!enabled && helperIconStack.Count > 0)
        {
            helperIconStack.Pop();
        }
        //Change the helper icon to whatever is at the top of the stack if the stack isn't empty.
        if (helperIconStack.Count > 0)
        {
            cursorHelperIcon.sprite = helperIconStack.Peek();
            // Re-enables the icon when an earlier sprite remains after a pop.
            cursorHelperIcon.enabled = true;
        }
    }
    public void ChangeHelperIcon(Sprite helperIcon)
    {
        if (helperIcon)
        {
            //If the stack currently contains the helper icon, then clear the stack.
            if (helperIconStack.Contains(helperIcon))
            {
                helperIconStack.Clear();
            }

            //Put the helper icon at the top of the stack.
            helperIconStack.Push(helperIcon);
            ToggleHelperIcon(true);
        }
        else
        {
            helperIconStack.Clear();
            ToggleHelperIcon(false);
        }
    }
}
