/*
 * Declares a callback that receives an integer progress value.
 */
namespace MelviRix.Monitor
{
    public delegate void ReportProgressFunc(int progress);
}
