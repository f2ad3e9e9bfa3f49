/*
 * Declares an empty manager type deriving from DORRATECObject, with no members.
 */
using UnityEngine;

public class TTSceneGraphLineManager : DORRATECObject
{
}
