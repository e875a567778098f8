using Unity.Netcode;

/// <summary>
/// A network component that marks a group of timeline events, so they can be despawned together at the end of a match.
/// </summary>
public class TimelineEventGroup : NetworkBehaviour
{
}
