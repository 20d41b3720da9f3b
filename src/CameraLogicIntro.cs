/*
 * Abstract camera logic whose intro start and slowdown hooks do nothing unless a subclass
 * overrides them.
 */
using Engine;
using UnityEngine;

public abstract class CameraLogicIntro : CameraLogic
{
  protected CameraLogicIntro()
  {
  }

  public virtual void StartIntroSequence()
  {
  }

  public virtual void SlowdownIntroSequence()
  {
  }
}
