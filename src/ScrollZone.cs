using UnityEngine; 
using UnityEngine.UI;

public class ScrollZone : MonoBehaviour {
    private Scrollbar scrollbar = null;
    [SerializeField, Range(0.01f, 1f), Tooltip("Affects how quickly the scroll zone is moved. 0.5 = default value. 1 = max speed.")] 
    private float scrollSensitivity = 0.5f;
    //The graphic that will be moved within the scroll zone
    [SerializeField, Tooltip("The graphic that will be moved by the scrollbar.")] 
    private GameObject targetScollable = null;
    //The highest value that can be displayed
    private float minimumScrollYPosition = 0f;
    //The lowest value that can be displayed
    private float maximumScrollYPosition = 0f;
    //The height of an element plus any spacing
    [SerializeField, Tooltip("The height for each element within the scroll zone, plus any spacing.")]
    private float rowHeight = 0f;
    [SerializeField, Tooltip("The highest number of elements that can appear in the scroll zone at the same time.")]
    private int maximumElementsVisibleAtOnce = 5;

    private bool cursorOverScrollZone = false;

    public void ToggleScrollState(bool enabled) { cursorOverScrollZone = enabled; }
    /// <summary>
    /// Position moves linearly between the start Y and the end Y as the scrollbar goes from 0 to 1.
    /// </summary>
    public void OnScroll() {
        //Find the graphic's lerped position
        targetScollable.transform.localPosition = new Vector3(targetScollable.transform.localPosition.x, 
            Mathf.Lerp(minimumScrollYPosition, maximumScrollYPosition, scrollbar.value), targetScollable.transform.localPosition.z);
    }

    private void Awake() { scrollbar = GetComponent<Scrollbar>(); }

    private void Start() {
        SetScrollPoints();
    }

    private void Update() {
        HandleScrolling();
    }

    private void HandleScrolling() {
        //If the cursor isn't over the scroll zone, or the mouse isn't being scrolled this frame, don't continue
        if (!cursorOverScrollZone || Input.mouseScrollDelta == Vector2.zero) { return; }

        // Scrolling up gives a positive delta, which lowers the value; clamping keeps it within
        // 0..1.
        scrollbar.value = Mathf.Clamp01(scrollbar.value - (Input.mouseScrollDelta.y * scrollSensitivity));
    }
    //Sets the min & max points that the scroll zone will move its target object
    private void SetScrollPoints() {
        //Minimum is target object's Y position
        minimumScrollYPosition = targetScollable.transform.localPosition.y;
        // Each child counts as one row; for 8 children, 5 visible and a row height of 40, the end
        // lies 120 above the start and the handle size is 0.625.
        float totalElements = targetScollable.transform.childCount;
        //Maximum is minimum + number of elements beyond visible, none when all of them fit
        maximumScrollYPosition = minimumScrollYPosition + rowHeight * Mathf.Max(0f, totalElements - maximumElementsVisibleAtOnce);
        // Float division, since totalElements is a float; with fewer children than visible rows
        // the size goes above 1 and the end stays at the start.
        scrollbar.size = maximumElementsVisibleAtOnce / totalElements;
    }
}
