/*
 * Maps division IDs to a sprite and a localisation tag, and holds rank-page images keyed by their
 * slot: previous, current, next, elite and empty. Lookups scan the divisions array linearly by ID
 * and hand back the match through an out parameter, with a bool telling whether one was found. A
 * separate elite element can stand in for the final division when its rank is shown.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [Serializable]
  public class DivisionElement
  {
    [SerializeField]
    private int m_id;
    [SerializeField]
    private Sprite m_image;
    [SerializeField]
    private string m_lngTag = string.Empty;

    public int ID
    {
      get { return this.m_id; }
    }

    public string LngTag
    {
      get { return this.m_lngTag; }
    }

    public Sprite DivisionImage
    {
      get { return this.m_image; }
    }
  }

  [Serializable]
  public class DivisionElementArray : ExtendedArray<DivisionElement>
  {
    public DivisionElementArray(int size) : 
      base (size)
    {
    }
  }

  [GameAsset(FriendlyName = "Division Properties", LoadAtStartup = true)]
  public class DivisionProperties : ScriptableObject
  {
    [Serializable]
    public class YourRankImages : EnumeratedProperties<ERankPageImageOrder, Sprite>
    {
    }

    public enum ERankPageImageOrder
    {
      PreviousDivision,
      CurrentDivision,
      NextDivision,
      EliteDivision,
      EmptyDivision
    }

    [SerializeField]
    private DivisionElement m_eliteDivisionWithRank;
    [SerializeField]
    private DivisionProperties.YourRankImages m_yourRankHeaders = new DivisionProperties.YourRankImages();
    [SerializeField]
    private DivisionProperties.YourRankImages m_yourRankBodies = new DivisionProperties.YourRankImages();
    [SerializeField]
    private DivisionElementArray m_divisions = new DivisionElementArray(0);

    public DivisionProperties.YourRankImages YourRankHeaders
    {
      get { return this.m_yourRankHeaders; }
    }

    public DivisionProperties.YourRankImages YourRankBodies
    {
      get
      {
        return this.m_yourRankBodies;
      }
    }

    public DivisionElementArray Divisions
    {
      get
      {
        return this.m_divisions;
      }
    }

    public DivisionElement EliteDivisionWithRank
    {
      get { return this.m_eliteDivisionWithRank; }
    }

    /// <summary>
    /// Returns the first element whose ID equals divisionID; with no match, or an empty array, it
    /// sets selectedElement to null and returns false.
    /// </summary>
    public bool GetDivisionElement(int divisionID, out DivisionElement selectedElement)
    {
      for (int index = 0; index < this.m_divisions.Length; ++index)
      {
        if (divisionID == this.m_divisions[index].ID)
        {
          selectedElement = this.m_divisions[index];
          return true;
        }
      }
      selectedElement = null;
      return false;
    }

    /// <summary>
    /// Finds the element by ID like GetDivisionElement, but when the matched ID equals the array
    /// length minus one it returns m_eliteDivisionWithRank instead. For example, with five
    /// divisions whose IDs run 0 to 4, ID 4 yields the elite element and ID 2 yields the stored
    /// division.
    /// </summary>
    public bool GetDivisionElementWithEliteRank(int divisionID, out DivisionElement selectedElement)
    {
      for (int index = 0; index < this.m_divisions.Length; ++index)
      {
        if (divisionID == this.m_divisions[index].ID)
        {
          if (divisionID == this.m_divisions.Length - 1)
            selectedElement = this.m_eliteDivisionWithRank;
          else
            selectedElement = this.m_divisions[index];
          return true;
        }
      }
      selectedElement = null;
      return false;
    }
  }
}
