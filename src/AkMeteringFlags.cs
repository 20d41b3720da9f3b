/// <summary>
/// Metering options are bits that can be OR-ed together; for example, Peak | RMS gives 5.
/// </summary>
public enum AkMeteringFlags : int
{
    AK_NoMetering = 0,
    AK_EnableBusMeter_Peak = 1,
    AK_EnableBusMeter_TruePeak = 2,
    AK_EnableBusMeter_RMS = 4,
    AK_EnableBusMeter_KPower = 16,
}
