// TEMP debugging probe (to be removed).
using System.Linq;
using UnityEngine;
public class DebugProbe : MonoBehaviour
{
    float next;
    void Update()
    {
        if (Time.realtimeSinceStartup < next) return;
        next = Time.realtimeSinceStartup + 0.5f;
        var cs = FindObjectsByType<Counter>(FindObjectsSortMode.InstanceID);
        var gm = FindAnyObjectByType<GameManager>(); Debug.Log($"t={Time.time:0.00} sel={gm?.ThisPlayer?.SelectedPowerUp?.Name} held={string.Join(",", gm?.ThisPlayer?.CollectedPowerUps?.Where(m => m).Select(m => m.Name) ?? new string[0])} cursor={GameObject.FindGameObjectWithTag("Cursor Helper Icon")?.GetComponent<UnityEngine.UI.Image>()?.enabled}/{GameObject.FindGameObjectWithTag("Cursor Helper Icon")?.GetComponent<UnityEngine.UI.Image>()?.sprite?.name} anyMoving={Counter.AreAnyCountersMoving} " + string.Join(" | ", cs.Where(c => c.CounterType != Counter.CounterTypes.Obstacle).Select(c =>
            $"{c.name}@{(Vector2)c.transform.position} tile={(c.ParentTile ? c.ParentTile.Index : -1)} mr={(c.MostRecentParentTile ? c.MostRecentParentTile.Index : -1)} mv={c.IsMoving} v={c.Rigidbody2D.velocity} {c.Rigidbody2D.bodyType} own={(c.ParentTile && c.ParentTile.AssignedCounter == c)}")));
    }
}
