/*
 * Supplies loading-screen hint text in two forms: a flat list of hints with a title, and a list of
 * HintArray groups. Each group holds its own hint strings plus boolean flags for the contexts it
 * applies to, such as game modes and play types. A group also keeps a public History array that
 * callers can read and replace.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [Serializable]
  public class HintExtendedArray : ExtendedArray<HintArray>
  {
    public HintExtendedArray(int size) : 
      base (size)
    {
    }
  }
  
  [Serializable]
  public class HintArray
  {
    /// <summary>
    /// Public, so Unity serializes it like the marked fields, and the History property lets callers
    /// swap in a different array.
    /// </summary>
    public bool[] m_history;
    /// <summary>
    /// Each flag is read through a getter of matching name, and nothing in this class sets one.
    /// </summary>
    [SerializeField]
    private bool m_fe;
    [SerializeField]
    private bool m_general;
    [SerializeField]
    private bool m_ctf;
    [SerializeField] 
    private bool m_bomb;
    [SerializeField] 
    private bool m_territory;
    [SerializeField]
    private bool m_race; 
    [SerializeField] 
    private bool m_elimination; 
    [SerializeField] 
    private bool m_deathmatch; 
    [SerializeField] 
    private bool m_quickPlay; 
    [SerializeField] 
    private bool m_rankedPlay; 
    [SerializeField] 
    private bool m_specialEvent;
    [SerializeField]
    private bool m_skirmish;

    /// <summary>
    /// The hint strings for this group; starts empty.
    /// </summary>
    [SerializeField]
    private StringArray m_hints = new StringArray(0);

    public bool[] History
    {
      get { return m_history; }
      set { m_history = value; }
    }

    public bool Fe
    {
      get { return m_fe; }
    }

    public bool General
    {
      get { return m_general; }
    }
    public bool Ctf
    {
      get { return m_ctf; }
    }

    public bool Bomb
    {
      get { return m_bomb; }
    }

    public bool Territory
    {
      get { return m_territory; }
    }

    public  bool Race
    {
      get { return m_race; }
    }

    public  bool Elimination
    {
      get { return m_elimination; }
    }

    public  bool Deathmatch
    {
      get { return m_deathmatch; }
    }

    public  bool QuickPlay
    {
      get { return m_quickPlay; }
    }

    public  bool RankedPlay
    {
      get { return m_rankedPlay; }
    }

    public  bool SpecialEvent
    {
      get { return m_specialEvent; }
    }

    public bool Skirmish
    {
      get { return m_skirmish; }
    }

    public StringArray Hints
    {
      get { return this.m_hints; }
    }
  }

  [GameAsset(FriendlyName = "Loading Properties", LoadAtStartup = true)]
  public class LoadingProperties : ScriptableObject
  {
    /// <summary>
    /// Kept apart from HintEArray; these hints carry no context flags.
    /// </summary>
    [SerializeField]
    private StringArray m_hints = new StringArray(0);

    [SerializeField]
    private string m_hintTitle = string.Empty;

    [SerializeField]
    private HintExtendedArray m_hintEArray = new HintExtendedArray(0);

    public StringArray Hints
    {
      get { return this.m_hints; }
    }

    public string HintTitle
    {
      get { return this.m_hintTitle; }
    }

    public HintExtendedArray HintEArray
    {
      get { return m_hintEArray; }
    }
  }
}
