/*
 * Returns the native TTIAmBatman result on every platform except the macOS editor, which always
 * gets true.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class TTBatmanChecker
{
  [DllImport("__Internal", EntryPoint = "TTIAmBatman")]
  static extern bool TTIAmBatman();

  public static bool IAmBatman() {

    if(Application.platform != RuntimePlatform.OSXEditor) return TTIAmBatman();
  
    else return true;

  }

}
