using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A counter on the main menu's background that falls down the screen every frame.
/// </summary>
public class BackgroundCounter : MonoBehaviour
{
    [SerializeField, Tooltip("How far the counter falls each second, in pixels.")] private float fallSpeed = 200.0f;
    private Image image = null;

    /// <summary>
    /// Stays true until the counter has fallen below the bottom of the screen by its own height.
    /// </summary>
    public bool IsOnScreen { get { return transform.position.y >= -image.sprite.textureRect.height; } }

    /// <summary>
    /// Puts the counter back at the given position, on screen.
    /// </summary>
    /// <param name="position"> The position to move the counter to. </param>
    public void MoveOnScreen(Vector2 position)
    {
        transform.position = position;
    }

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    private void Update()
    {
        transform.position += Vector3.down * fallSpeed * Time.deltaTime;
    }
} // BackgroundCounter
