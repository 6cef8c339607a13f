/*
 * Declares an empty internal MonoBehaviour with no fields or callbacks.
 */
using UnityEngine;

internal class DrunkEffect : MonoBehaviour
{

}
