/// <summary>
/// Curve shapes numbered 0 to 9; LastFadeCurve shares 8 with Exp3, so converting 8 to text may give
/// either name, and Constant (9) lies past it.
/// </summary>
public enum AkCurveInterpolation : int
{
    AkCurveInterpolation_Log3 = 0,
    AkCurveInterpolation_Sine = 1,
    AkCurveInterpolation_Log1 = 2,
    AkCurveInterpolation_InvSCurve = 3,
    AkCurveInterpolation_Linear = 4,
    AkCurveInterpolation_SCurve = 5,
    AkCurveInterpolation_Exp1 = 6,
    AkCurveInterpolation_SineRecip = 7,
    AkCurveInterpolation_Exp3 = 8,
    AkCurveInterpolation_LastFadeCurve = 8,
    AkCurveInterpolation_Constant = 9,
}
