/*
 * State of one GUI message: its text, an optional texture, yes, no and hide callbacks, and a
 * progress bar. IncreaseProgress raises the target count, LerpProgress eases the shown value
 * toward that target each frame, and the getters turn the counts into fractions of the maximum or
 * a "(step/max)" label.
 */
using System;
using UnityEngine;

public class TTGuiMessage
{
  public string itsMessage = string.Empty;
  public bool itsShowBigTexture;
  public Texture2D itsTexture;
  public Action itsEventYes;
  public Action itsEventNo;
  public Action<TTGuiMessage> itsEventHideMessage;
  public bool itsPinMessage;

  public float itsProgressBarProgressMax;
  public float itsProgressBarProgressTarget;
  public float itsProgressBarProgressCurrent;

  public void IncreaseProgress()
  {
    itsProgressBarProgressTarget++;
  }

  public void LerpProgress()
  {
    if (itsProgressBarProgressMax != 0)
    {
      // The factor 4 * deltaTime closes about 6.7% of the remaining gap per frame at 60 fps, so
      // the bar eases in rather than jumping.
      itsProgressBarProgressCurrent = Mathf.Lerp(itsProgressBarProgressCurrent, itsProgressBarProgressTarget, 4 * Time.deltaTime);
    }
  }

  public float GetLerpedNormalizedProgress()
  {
    // Float division: a maximum of 0 gives NaN or infinity instead of throwing.
    return itsProgressBarProgressCurrent / itsProgressBarProgressMax;
  }

  public float GetNormalizedProgress()
  {
    return itsProgressBarProgressTarget/ itsProgressBarProgressMax;
  }

  public string GetProgressString()
  {
    string aString = string.Empty;
    aString += "(";
    // Shows the next step, one-based: a target of 2 with a maximum of 5 gives "(3/5)".
    aString += (itsProgressBarProgressTarget + 1).ToString();
    aString += "/";
    aString += (itsProgressBarProgressMax).ToString();
    aString += ")";
    return aString;
  }
}
