/// <summary>
/// Sequence transition kind; sample-accurate is 0 and so the default.
/// </summary>
public enum DynamicSequenceType : int
{
    DynamicSequenceType_SampleAccurate = 0,
    DynamicSequenceType_NormalTransition = 1,
}
