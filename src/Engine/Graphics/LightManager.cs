/*
 * Each frame after updates, decides which registered lights are on and what shadow type each
 * casts, within the budgets of the quality profile that matches Unity's current quality level.
 * Lights join through RegisterLight, which keeps the list sorted so higher priorities claim light,
 * shadow and soft-shadow slots first. The static instance is only set in Initialise, and a
 * LightQuality that initialises before then is never registered. Each verdict is pushed back
 * through LightQuality.OnLightManagerUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine.Graphics
{
  public class LightManager : GameModule
  {
    public LightManager() {}

    /// <summary>
    /// Only the initial capacity of the registered list; more lights still fit.
    /// </summary>
    private const int c_expectedSimulatneousLightCount = 32;

    private static LightManager s_instance = null;
    /// <summary>
    /// Returns null until Initialise has run.
    /// </summary>
    public static LightManager Instance() { return s_instance; }

    private QualityProfile m_currentQualityProfile = null;
    /// <summary>
    /// -1 matches no real quality level, so the first LateUpdate always looks up a profile.
    /// </summary>
    private int m_lastQualitySettingIndex = -1;
    private List<LightQuality> m_registeredLights = new List<LightQuality>(c_expectedSimulatneousLightCount);
    /// <summary>
    /// Cached in a static field so every Sort reuses one delegate.
    /// </summary>
    private static System.Comparison<LightQuality> m_registeredLightsSorter = LightQualitySortFunc;

    #region -- GameManager Methods --

    public override void Initialise()
    {
      base.Initialise();

      s_instance = this;
    }
  
    public override void LateUpdate()
    {
      base.LateUpdate();

      int currentQualitySettingIndex = QualitySettings.GetQualityLevel();
      // Re-fetches on a level change or while no profile is cached; if QualityManager is missing,
      // the index is not recorded, so the lookup is retried next frame.
      if ((currentQualitySettingIndex != m_lastQualitySettingIndex) || (m_currentQualityProfile == null))
      {
        if (QualityManager.Instance() != null)
        {
          string currentQualitySettingName = QualitySettings.names[currentQualitySettingIndex];
          m_currentQualityProfile = QualityManager.Instance().GetQualityProfileByName(currentQualitySettingName);
          m_lastQualitySettingIndex = currentQualitySettingIndex;
        }
      }

      // Without a profile no light is touched this frame, and each Light keeps its current state.
      if (m_currentQualityProfile == null)
        return;

      // AlwaysShow lights never add to the light count, but they do add to both shadow counts.
      int currentlyEnabledLights = 0;
      int currentlyEnabledShadows = 0;
      int currentlyEnabledSoftShadows = 0;

      int lightsCount = m_registeredLights.Count;
      for (int lightsIter = 0; lightsIter < lightsCount; ++lightsIter)
      {
        LightQuality lightQuality = m_registeredLights[lightsIter];
        bool allowLight = false;
        if (lightQuality.Priority == LightQuality.EPriority.AlwaysOff)
        {
          allowLight = false;
        }
        else if (lightQuality.Priority == LightQuality.EPriority.AlwaysShow)
        {
          allowLight = true;
        }
        else if ((currentlyEnabledLights < m_currentQualityProfile.ExtraPermittedLightCount) && lightQuality.LightEnabled)
        {
          // Enum order is AlwaysShow, High, Medium, Low, so eLow admits only High, eMedium admits
          // High and Medium, and eHigh admits High, Medium and Low; any other level admits none.
          ELightQualityLevel lightQualityLevel = QualityManager.Instance().CurrentQualityProfile.LightQualityLevel;
          switch (lightQualityLevel)
          {
            case ELightQualityLevel.eLow:
              if (lightQuality.Priority <= LightQuality.EPriority.High)
              {
                allowLight = true;
              }
              break;
            case ELightQualityLevel.eMedium:
              if (lightQuality.Priority <= LightQuality.EPriority.Medium)
              {
                allowLight = true;
              }
              break;
            case ELightQualityLevel.eHigh:
              if (lightQuality.Priority <= LightQuality.EPriority.Low)
              {
                allowLight = true;
              }
              break;
          }

          if (allowLight)
          {
            currentlyEnabledLights++;
          }
        }

        LightShadows shadowMode = LightShadows.None;
        if (allowLight)
        {
          // A non-AlwaysShow light also needs SoftShadowsAllowedOnNoneAlwaysLights to get soft
          // shadows; an AlwaysShow light only needs a free soft slot.
          bool alwaysPriority = (lightQuality.Priority == LightQuality.EPriority.AlwaysShow);
          switch (lightQuality.ShadowMode)
          {
            // AlwaysSoft and AlwaysHard always cast a shadow and add to the shadow count without
            // checking ShadowsPermittedCount, so they use up slots the IfPossible modes check;
            // soft falls back to hard when the soft budget is spent.
            case LightQuality.EShadowMode.AlwaysSoft:
            {
              currentlyEnabledShadows++;
              if (((!alwaysPriority && m_currentQualityProfile.SoftShadowsAllowedOnNoneAlwaysLights) || alwaysPriority) && (currentlyEnabledSoftShadows < m_currentQualityProfile.SoftShadowsPermittedCount))
              {
                ++currentlyEnabledSoftShadows;
                shadowMode = LightShadows.Soft;
              }
              else
              {
                shadowMode = LightShadows.Hard;
              }
              break;
            }
            case LightQuality.EShadowMode.AlwaysHard:
            {
              currentlyEnabledShadows++;
              shadowMode = LightShadows.Hard;
              break;
            }
            // The IfPossible modes get a shadow only while under ShadowsPermittedCount. With a
            // limit of 2 and sorted lights AlwaysHard, SoftIfPossible, HardIfPossible, the third
            // gets None. Never leaves None.
            case LightQuality.EShadowMode.SoftIfPossible:
            {
              if (currentlyEnabledShadows < m_currentQualityProfile.ShadowsPermittedCount)
              {
                currentlyEnabledShadows++;
                if (((!alwaysPriority && m_currentQualityProfile.SoftShadowsAllowedOnNoneAlwaysLights) || alwaysPriority) && (currentlyEnabledSoftShadows < m_currentQualityProfile.SoftShadowsPermittedCount))
                {
                  ++currentlyEnabledSoftShadows;
                  shadowMode = LightShadows.Soft;
                }
                else
                {
                  shadowMode = LightShadows.Hard;
                }
              }
              break;
            }
            case LightQuality.EShadowMode.HardIfPossible:
            {
              if (currentlyEnabledShadows < m_currentQualityProfile.ShadowsPermittedCount)
              {
                currentlyEnabledShadows++;
                shadowMode = LightShadows.Hard;
              }
              break;
            }
          }
        }


        // Called for every registered light, including refused ones, so those get switched off.
        lightQuality.OnLightManagerUpdate(allowLight, shadowMode);
      }

    }

    #endregion

    #region -- Public Interface --

    public void RegisterLight(LightQuality light)
    {
      m_registeredLights.Add(light);
      // Remove keeps the order, so only adding needs a re-sort; changing a registered light's
      // Priority has no effect on order until another light registers.
      m_registeredLights.Sort(m_registeredLightsSorter);
    }

    public void UnregisterLight(LightQuality light)
    {
      m_registeredLights.Remove(light);
    }

    #endregion

    #region -- Utility & Sub-Class Definitions --

    /// <summary>
    /// Ascending enum value, ties broken by larger adjustment first: with adjustments 5 and 2, 2 -
    /// 5 = -3 puts the 5 first.
    /// </summary>
    private static int LightQualitySortFunc (LightQuality lhs, LightQuality rhs)
    {
      if (lhs.Priority == rhs.Priority)
        return rhs.PriorityAdjusment - lhs.PriorityAdjusment;

      return lhs.Priority - rhs.Priority;
    }

    #endregion
  }
}
