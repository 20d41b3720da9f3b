/*
 * Serialized popup trigger holding a title, body and button string; each starts empty, can be set
 * in the inspector, and can be read or replaced at run time through its matching property.
 */
using Engine.UI;
using UnityEngine;
using UI;

public class PT_BasicMessage :  PopupTrigger
{
    #region Public Properties
    public string TitleText
    {
        get { return m_titleText; }
        set { m_titleText = value; }
    }

    public string BodyText
    {
        get { return m_bodyText; }
        set { m_bodyText = value; }
    }

    public string ButtonText
    {
        get { return m_buttonText; }
        set { m_buttonText = value; }
    }
    #endregion //Public Properties

    #region Serialised Member Variables
    [SerializeField] private string m_titleText = string.Empty;
    [SerializeField] private string m_bodyText = string.Empty;
    [SerializeField] private string m_buttonText = string.Empty;
    #endregion //Serialised Member Variables
}
