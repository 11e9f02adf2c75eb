using DL500.Api;

namespace DL500.Utilities
{
    /// <summary>
    /// Call these in order: show GetResetCode to the engineer, pass their code to DoReset, then
    /// poll GetResetResult. It stays false until the service door has been opened.
    /// </summary>
    public interface IControlEngineerReset:IControlGeneric, IPanelControl
    {
        /// <summary>
        /// Получить код сброса (отображаемый на клавиатуре)
        /// </summary>
        /// <returns></returns>
        int GetResetCode();
        /// <summary>
        /// Выполнить сброс авторизированный инженером
        /// </summary>
        /// <param name="engineerResetCode">Код полученный от инженера по телефонному звонку "сброс инженерный"</param>
        void DoReset(int engineerResetCode);
        /// <summary>
        /// Припнятие сброса панелью. 
        /// Значение true появится после выполнения процедуры открывания сервисной двери
        /// </summary>
        /// <returns></returns>
        bool GetResetResult();
    }
}
