/*
 * Counts lifetime down by frame time in every Update and destroys the game-object once it reaches
 * zero. OnDestroy then fires OnDestroyEvent, and subclasses can override both hooks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DestroyAfterSetTime : MonoBehaviour
{
    [field: SerializeField] public UnityEvent OnDestroyEvent { get; private set; } = new UnityEvent();

    [SerializeField]
    [Tooltip("The amount of time this game-object will exist for before it's destroyed.1 = default value.")]
    protected float lifetime = 1.0f;
    [SerializeField]
    [Tooltip("The amount of time that the game-object will exist for before being destroyed, measured in seconds. 1 = default value.")]
    protected float maximumLifetime = 1.0f;

    protected virtual void Update()
    {
        Decay();
    }
    protected virtual void OnDestroy()
    {
        OnDestroyEvent?.Invoke();
    }

    private void Decay()
    {
        lifetime -= Time.deltaTime;
        // With lifetime 1 at a steady 60 frames per second this first passes after about 60
        // frames, and a zero or negative start destroys on the first Update.
        if (lifetime <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
