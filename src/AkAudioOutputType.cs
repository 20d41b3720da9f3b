/// <summary>
/// Output types numbered 0 to 6; AkOutput_NumBuiltInOutputs (5) separates the built-in entries from
/// AkOutput_Plugin (6).
/// </summary>
public enum AkAudioOutputType : int
{
    AkOutput_None = 0,
    AkOutput_Dummy = 1,
    AkOutput_MergeToMain = 2,
    AkOutput_Main = 3,
    AkOutput_Secondary = 4,
    AkOutput_NumBuiltInOutputs = 5,
    AkOutput_Plugin = 6,
}
