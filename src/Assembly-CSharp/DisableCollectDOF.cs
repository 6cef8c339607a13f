/*
 * Declares a component with no members, so it has no state or behaviour of its own.
 */
using UnityEngine;

public class DisableCollectDOF : MonoBehaviour
{
}
