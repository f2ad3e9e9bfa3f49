/*
 * Declares an empty MonoBehaviour component with no fields, methods or Unity callbacks.
 */
using UnityEngine;

public class TTCubeRotate : MonoBehaviour
{

}
