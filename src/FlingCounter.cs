/*
 * Derives from Counter without adding or overriding any member.
 */
using Unity.Netcode;
using UnityEngine;

public class FlingCounter : Counter
{
}
