/*
 * Builds a dot-separated path for a GameObject by prepending each ancestor's name, so Hand under
 * Arm under Root becomes Root.Arm.Hand; a null object yields a fixed placeholder message instead.
 */
namespace Engine {
  using System.Text;
  using UnityEngine;

  using InstanceObject = UnityEngine.GameObject;

  public static class DebugUtils {

    public static string GetGameObjectFullPath(InstanceObject gameObject) {
      StringBuilder path = new StringBuilder(128);

      if (gameObject != null) {
        path.Append(gameObject.name);
      } else {
        path.Append("<Game Object is NULL, failed to retrieve object name/path>");
      }

      while ((gameObject != null) && (gameObject.transform != null) && (gameObject.transform.parent != null)) {
        gameObject = gameObject.transform.parent.gameObject;
        path.Insert(0, gameObject.name + ".");
      }

      return path.ToString();
    }
  }
}
