/*
 * Moves a game-object upward each physics step and fades its Graphic's alpha in step with the
 * inherited lifetime countdown, starting fully opaque.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingGraphic : DestroyAfterSetTime
{
    [SerializeField]
    [Tooltip("Sets the multiplier for controlling how quickly the game-object will move across the screen. 1 = default value.")]
    private float moveSpeedMultiplier = 1f;

    private Graphic graphic = null;

    protected override void Update()
    {
        base.Update();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void Awake()
    {
        graphic = GetComponent<Graphic>();

        // Starting lifetime at maximumLifetime makes alpha run down from 1, so with
        // maximumLifetime 2 the alpha is 0.5 after one second.
        lifetime = maximumLifetime;
    }
    private void FixedUpdate()
    {
        transform.position += Vector3.up * moveSpeedMultiplier * Time.deltaTime;
        if (graphic)
        {
            graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, lifetime / maximumLifetime);
        }
    }
}
