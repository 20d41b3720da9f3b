/*
 * Maps prestige IDs to sprites, looked up through GetPrestigeElement, which clamps high IDs to the
 * final entry.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [Serializable]
  public class PrestigeElement
  {
    [SerializeField]
    private int m_id;
    [SerializeField]
    private Sprite m_image;

    public int ID
    {
      get { return this.m_id; }
    }

    public Sprite PrestigeImage
    {
      get { return this.m_image; }
    }
  }

  [Serializable]
  public class PrestigeElementArray : ExtendedArray<PrestigeElement>
  {
    public PrestigeElementArray(int size) : 
      base (size)
    {
    }
  }

  [GameAsset(FriendlyName = "Prestige Properties", LoadAtStartup = true)]
  public class PrestigeProperties : ScriptableObject
  {
    [SerializeField]
    private PrestigeElementArray m_prestiges = new PrestigeElementArray(0);

    public PrestigeElementArray Prestiges
    {
      get
      {
        return this.m_prestiges;
      }
    }

    /// <summary>
    /// Any ID at or above the array length minus one returns the last element without checking its
    /// ID, so the final entry covers all higher prestige levels, while smaller IDs are matched by
    /// scanning. For example, with four entries, ID 3 or 9 returns index 3, and ID 1 returns the
    /// entry whose ID is 1, or null and false if none has it.
    /// </summary>
    public bool GetPrestigeElement(int prestigeID, out PrestigeElement selectedElement)
    {
      int length = this.m_prestiges.Length;
      if (prestigeID >= length - 1)
      {
        selectedElement = this.m_prestiges[length - 1];
        return true;
      }
      for (int index = 0; index < length; ++index)
      {
        if (prestigeID == this.m_prestiges[index].ID)
        {
          selectedElement = this.m_prestiges[index];
          return true;
        }
      }
      selectedElement = null;
      return false;
    }
  }
}
