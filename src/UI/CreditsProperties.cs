/*
 * Describes the credits screen as an ordered list of sections, each with a title, a vertical
 * offset, a list of body strings and a flag saying whether those strings need translating. The
 * asset exposes the list through a property that can also replace it wholesale.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [Serializable]
  public class CreditPropertiesElement
  {
    [SerializeField]
    private bool m_bodyNeedsTranslation;
    [SerializeField]
    private string m_sectionTitle = string.Empty;
    /// <summary>
    /// Defaults to 100 only for newly created sections; sections already saved keep their
    /// serialized value.
    /// </summary>
    [SerializeField]
    private float m_sectionOffset = 100f;
    [SerializeField]
    private StringArray m_sectionBodylist = new StringArray(0);

    public string Sectiontitle
    {
      get { return this.m_sectionTitle; }
    }

    public float SectionOffset
    {
      get { return this.m_sectionOffset; }
    }

    public bool BodyNeedsTranslation
    {
      get { return this.m_bodyNeedsTranslation; }
    }

    public StringArray Sectionbodylist
    {
      get { return this.m_sectionBodylist; }
    }
  }

  [Serializable]
  public class CreditPropertiesElementArray : ExtendedArray<CreditPropertiesElement>
  {
    public CreditPropertiesElementArray(int size) : 
      base (size)
    {
    }
  }

  [GameAsset(FriendlyName = "Credits Properties", LoadAtStartup = true)]
  public class CreditsProperties : ScriptableObject
  {
    [SerializeField]
    private CreditPropertiesElementArray m_creditElementArray = new CreditPropertiesElementArray(0);

    public CreditPropertiesElementArray CreditElementArray
    {
      get
      {
        return this.m_creditElementArray;
      }
      // Swaps in a new array reference; callers holding the previous array keep reading the old
      // sections.
      set
      {
        this.m_creditElementArray = value;
      }
    }
  }
}
