using Unity.Netcode;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// An abstract class that contains functionality for every canvas-based menu, handles opening and closing the menu,
/// as well as an option to automatically reposition the menu when its submenu is opened or closed. 
/// </summary>
public abstract class Menu : NetworkBehaviour
{
    [SerializeField] protected Menu parentMenu = null;
    [SerializeField] protected Menu subMenu = null;

    [SerializeField, Tooltip("True if this menu should be repositioned when its submenu is opened or closed.")] private bool moveOnToggleSubmenu = false;
    [SerializeField, Tooltip("The direction this menu moves when it's opened.")] private Vector2 moveDirection = Vector2.left;

    private GridLayoutGroup gridLayoutGroup = null; // To help align the rendering of sub-menus offscreen in the event one needs to enter the screen


    /// <summary>
    /// A function that serves as a default destroy state.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
    } // OnDestroy()

    /// <summary>
    /// A function that opens a canvas-based menu if it isn't already open.
    /// </summary>
    public virtual void Open()
    {
        // activeSelf only checks this object, so a menu whose parent is inactive still counts as
        // open.
        if (gameObject.activeSelf)
        {
            return;
        }

        ToggleState(true);
    } // Open()

    /// <summary>
    /// A function that closes out of the current menu, closing its submenu first if it's open.
    /// </summary>
    public virtual void Close()
    {
        // Submenus close first, recursively, so that each level moves back before its parent does.
        if (subMenu && subMenu.gameObject.activeInHierarchy)
        {
            subMenu.Close();
        }

        // A menu that is already closed is not moved back a second time.
        if (!gameObject.activeSelf)
        {
            return;
        }

        ToggleState(false);
    } // Close()

    /// <summary>
    /// The function called to open and close a menu.
    /// </summary>
    /// <param name="enabled"> Whether or not the menu is opening or closing. </param>
    private void ToggleState(bool enabled)
    {
        // This check is required because sometimes we open a submenu from another menu that exists in a different hierarchy. Since a player can select an option
        // from a menu that hasn't been opened before, the parent menu needs to be opened manually. pauseMenu is opened, pauseMenu calls ReturnMenu() in the options
        // menu, for example, and the optionsMenu isn't active, so this line activates the pauseMenu and lets the optionsMenu to its thing to ensure that the
        // user never gets softlocked.
        if (enabled && parentMenu && !parentMenu.gameObject.activeSelf)
        {
            parentMenu.Open();
        }

        // Deactivating happens before the move, so a closing menu shifts while hidden.
        gameObject.SetActive(enabled);

        // Menus without a grid layout only toggle visibility and never move.
        if (!gridLayoutGroup)
        {
            return;
        }

        Vector2 moveValues = Vector2.zero;
        float distanceMoved = 0.0f;

        if (parentMenu && parentMenu.moveOnToggleSubmenu)
        {
            // Opening moves the parent along its direction and closing moves it back, so paired
            // calls cancel out.
            moveValues = enabled ? parentMenu.moveDirection : -parentMenu.moveDirection;

            // uses the cell size of a grid layout to determine how far a menu should move in any direction
            distanceMoved = gridLayoutGroup.cellSize.x;

            MoveMenu(parentMenu, moveValues, distanceMoved, 0);
        }

        // The sign flips between opening and closing, which returns a menu to its start position
        // only if opens and closes stay paired.
        moveValues = enabled ? moveDirection : -moveDirection;

        // uses the cell size of a grid layout to determine how far a menu should move in any direction
        distanceMoved = gridLayoutGroup.cellSize.x;

        MoveMenu(this, moveValues, distanceMoved, 0);
    } // ToggleState()

    /// <summary>
    /// Moves the menu's UI a certain distance in a certain direction and applies padding to the menu being moved. The padding prevents a menu from
    /// being affected by the canvas wall and guarantees that they will always be able to return to where they were.
    /// </summary>
    /// <param name="direction"> The direction the menu will be moved. </param>
    /// <param name="distance"> How far the menu will be moved. </param>
    /// <param name="padding"> The value of the padding that will be placed on the opposite side of the direction moved. </param>
    private void MoveMenu(Menu menu, Vector3 direction, float distance, int padding)
    {
        menu.gridLayoutGroup.padding.right = padding;

        // The offset scales with nesting depth. For example, a menu two levels deep with a 300
        // cell width moves 600 units. The depth used is this menu's own, even when moving the
        // parent.
        menu.gridLayoutGroup.transform.position += direction.normalized * ParentMenuCount(0) * distance;
    } // MoveMenu()

    /// <summary>
    /// This function counts the number of menus that are above a menu. This count can be used as a way of determining
    /// which level a menu is in within a hierarchy of menus and submenus and determine how far to move them in a certain direction.
    /// </summary>
    /// <param name="count"> The current count of a menu's parent menus. </param>
    /// <returns> The number of parent menus a menu has. </returns>
    private int ParentMenuCount(int count)
    {
        if (parentMenu)
        {
            // Recurses up the parentMenu chain. A cycle in the chain would overflow the stack.
            return parentMenu.ParentMenuCount(count += 1);
        }

        return count;
    } // ParentMenuCount()

    /// <summary>
    /// The function called on awake, which finds the grid layout group among this menu's children.
    /// </summary>
    protected virtual void Awake()
    {
        if (!gridLayoutGroup)
        {
            gridLayoutGroup = GetComponentInChildren<GridLayoutGroup>(true);
        }
    } // Awake()

    /// <summary>
    /// A function to serve as a default start state.
    /// </summary>
    protected virtual void Start()
    {
    } // Start()

    /// <summary>
    /// A function to serve as a default update state.
    /// </summary>
    protected virtual void Update()
    {
    } // Update()
} // Menu
