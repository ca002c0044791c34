// Small working replacement for the maker's MelviRix.Data.Utility assembly: the statistic and
// base-time codes that statistic marks store as ints, and the status of one sample.
namespace MelviRix.Data.Utility
{
    /// <summary>
    /// How a statistic mark computes its value; the order matches EnumStatisticMarkDispType for the
    /// first three.
    /// </summary>
    public enum STATISTICS_TYPE
    {
        Instantaneous,
        Average,
        ChangeRateAndResponse,
        Max,
        Min,
        RMS
    }

    /// <summary>
    /// The cursor mark a statistic mark is measured from.
    /// </summary>
    public enum BASE_TIME
    {
        REF_T1,
        REF_T2
    }

    public enum DataStatus
    {
        Normal
    }
}
