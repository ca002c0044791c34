/*
 * Declares four enums that are used elsewhere as option sets: statistic mark kinds, value scaling,
 * wiring layouts and base times.
 */
namespace MelviRix.Monitor
{
    public enum LVRTStatisticMarkTypes
    {
        InstantValue,
        AverageValue,
        RateValue,
        MinValue,
        MaxValue,
        RMSValue,
    }

    public enum EnumValueType
    {
        Actual,
        Percent,
        PerUnit
    }

    public enum EnumWiringType
    {
        W_3P4W,
        W_3V3A,
        W_1P2W
    }

    public enum LVRTBaseTimes
    {
        T1,
        T2
    }
}
