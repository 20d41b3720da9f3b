/*
 * Static table of the post-process effects in each stage, in execution order, each entry pairing
 * an effect type with its setting type and a format mapping. The manager uses the stage count as
 * its loop bound and creates one effect per entry at the same index. It looks up setting types and
 * format mappings by that index, so an entry's position is both its run order and its key.
 */
using System;

namespace Engine.Graphics
{
	public class PostProcessOrderInfo
	{
		private string								m_friendlyName							= null;
		private Type								m_effectType							= null;
		private Type								m_settingType							= null;
		private EFormatMapping						m_formatMapping							= EFormatMapping.eUndefined;
		
		public PostProcessOrderInfo(string friendlyName,
									Type effectType, 
									Type settingType,
									EFormatMapping formatMapping)
		{
			m_friendlyName								= friendlyName;
			m_effectType								= effectType;
			m_settingType								= settingType;
			m_formatMapping								= formatMapping;
		}

		public string FriendlyName										{ get { return m_friendlyName; } }
		public Type EffectType											{ get { return m_effectType; } }
		public Type SettingType											{ get { return m_settingType; } }
		public EFormatMapping FormatMapping								{ get { return m_formatMapping; } }
	}

	public static class PostProcessOrdering
	{
	    /// <summary>
	    /// The outer index is (int)EStage. The first array (commented ePre) holds four entries and
	    /// the second (ePost) seven. In ePost every entry maps HDR to HDR until tonemapping
	    /// converts HDR to LDR, and the lens entry stays LDR.
	    /// </summary>
	    static readonly PostProcessOrderInfo[][]		s_orderedPostProcesses	= new PostProcessOrderInfo[][]	
		{
			// ePre 
			new PostProcessOrderInfo[]	
			{ 	
				new PostProcessOrderInfo("Global Fog", typeof(PostProcessEffect_GlobalFog), typeof(PostProcessSetting_GlobalFog), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Screen Space Ambient Occlusion", typeof(PostProcessEffect_ScreenSpaceAmbientOcclusion), typeof(PostProcessSetting_ScreenSpaceAmbientOcclusion), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Ambient Obscurance", typeof(PostProcessEffect_AmbientObscurance), typeof(PostProcessSetting_AmbientObscurance), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Screen Space Reflection", typeof(PostProcessEffect_ScreenSpaceReflection), typeof(PostProcessSetting_ScreenSpaceReflection), EFormatMapping.eHDRtoHDR),
			},
			
			// ePost 
			new PostProcessOrderInfo[]	
			{ 	
				new PostProcessOrderInfo("Temporal AA", typeof(PostProcessEffect_TemporalAntiAliasing), typeof(PostProcessSetting_TemporalAntiAliasing), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("CTAA", typeof(PostProcessEffect_CTAA), typeof(PostProcessSetting_CTAA), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Bloom", typeof(PostProcessEffect_Bloom), typeof(PostProcessSetting_Bloom), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Depth of Field", typeof(PostProcessEffect_DepthOfField), typeof(PostProcessSetting_DepthOfField), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Flash Bang", typeof(PostProcessEffect_WhiteOut), typeof(PostProcessSetting_WhiteOut), EFormatMapping.eHDRtoHDR),
				new PostProcessOrderInfo("Tonemapping Colour Grading", typeof(PostProcessEffect_TonemappingColourGrading), typeof(PostProcessSetting_TonemappingColourGrading), EFormatMapping.eHDRtoLDR),
				new PostProcessOrderInfo("Lens Aberrations", typeof(PostProcessEffect_LensAberrations), typeof(PostProcessSetting_LensAberrations), EFormatMapping.eLDRtoLDR),
			}
		};
	    
	    
	    /// <summary>
	    /// A stage value outside the outer array throws IndexOutOfRangeException; the by-index
	    /// getters check only the inner index.
	    /// </summary>
	    public static int GetStageEffectCount(EStage stage)
	    {
	        return s_orderedPostProcesses[(int)stage].Length;
	    }
		
		/// <summary>
		/// Returns eUndefined for an index outside the stage, the same value RenderEffects starts
		/// previousFormatMapping with.
		/// </summary>
		public static EFormatMapping GetStageEffectFormatMappingByIndex(EStage stage, int index)
		{
			PostProcessOrderInfo[] stagePostProcess					= s_orderedPostProcesses[(int)stage];
			
			if (index >= 0 && index < stagePostProcess.Length)
			{
				return stagePostProcess[index].FormatMapping;
			}
			
			return EFormatMapping.eUndefined;
		}

	    
	    /// <summary>
	    /// Returns null when out of range, and CreatePostProcessEffect turns a null or non-effect
	    /// type into a null placeholder.
	    /// </summary>
	    public static Type GetStageEffectTypeByIndex(EStage stage, int index)
	    {
			PostProcessOrderInfo[] stagePostProcess					= s_orderedPostProcesses[(int)stage];
	        
	        if (index >= 0 && index < stagePostProcess.Length)
	        {
				return stagePostProcess[index].EffectType;
	        }
	        
	        return null;
	    }
	    
	    
	    public static Type GetStageSettingTypeByIndex(EStage stage, int index)
	    {
			PostProcessOrderInfo[] stagePostProcess					= s_orderedPostProcesses[(int)stage];
	        
	        if (index >= 0 && index < stagePostProcess.Length)
	        {
				return stagePostProcess[index].SettingType;
	        }
	        
	        return null;
	    }
	}
}
