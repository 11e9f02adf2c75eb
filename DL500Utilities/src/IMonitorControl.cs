using DL500.Api;

namespace DL500.Utilities
{
    // интерфейс контролов, которые позволяют отслеживать
    // состояние какого-либо процесса в панели
    // например, контрола сброса, установки и снятия
    public interface IMonitorControl : IPanelControl
    {
        /// <summary>
        /// These return false when the monitored process cannot change state.
        /// </summary>
        bool Start();
        bool Stop();
        bool Pause();
    }

}
