/*
 * Holds an InsectMapType value on a GameObject through one public field.
 */
using UnityEngine;

public class InsectType : MonoBehaviour
{
    public InsectMapType type;
}
