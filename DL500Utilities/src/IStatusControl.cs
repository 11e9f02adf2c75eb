using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DL500.Utilities
{
    public interface IStatusControl
    {
        /// <summary>
        /// Инициализация контрола
        /// </summary>
        /// <param name="verticalNames">контрол будет создан для отображения зон</param>
        void InitControl(bool verticalNames);
        /// <summary>
        /// Добавляет текстовую колонку
        /// </summary>
        /// <param name="header">заголовок колонки</param>
        /// <param name="id">идентификатор колонки</param>
        void AddTextColumn(string header, string id);
        /// <summary>
        /// Добавляет колонку статусов
        /// </summary>
        /// <param name="header">заголовок колонки</param>
        /// <param name="id">идентификатор колонки</param>
        void AddStatusColumn(string header, string id);
        /// <summary>
        /// Обновить статусы в строке
        /// </summary>
        /// <param name="rowIndex">индекс строки</param>
        /// <param name="statuses">статусы: имя - true - значение</param>
        void UpdateStatuses(int rowIndex, IDictionary<string, bool> statuses);
        /// <summary>
        /// Устанавливает изображения для статусов
        /// </summary>
        /// <param name="positive">положительное изображение статуса</param>
        /// <param name="negative">отрицательное изображение статуса</param>
        /// <param name="neutral">нейтральная картинка</param>
        void SetStatusImages(Image positive, Image negative, Image neutral );
        /// <summary>
        /// Добавляет изображение в строку
        /// </summary>
        /// <param name="name">имя строки</param>
        /// <param name="id">идентификатор строки</param>
        void AddImageRow(string name, int id);
        /// <summary>
        /// Устанавливает ограничение на выделение строк
        /// </summary>
        /// <param name="ids">строки для которых не разрешается выделение</param>
        void SetRowsToDisable(int[] ids);
        /// <summary>
        /// Устанавливает внешнее контекстное меню
        /// </summary>
        /// <param name="menu">контекстное меню</param>
        void SetContextMenu(ContextMenuStrip menu);
        /// <summary>
        /// texts holds one value per column, in column order.
        /// </summary>
        void AddTextRow(int rowId, object[] texts);
        /// <summary>
        /// This binds a list as the rows, as an alternative to adding rows one by one.
        /// </summary>
        void AssignDataSource(IList dataSrc);
        /// <summary>
        /// Returns the ids of the selected rows.
        /// </summary>
        int[] GetSelectedRows();
        /// <summary>
        /// Pairs with GetColumnsOrder, so a saved order can be restored.
        /// </summary>
        void SetColumnsOrderList(List<ColumnOrder> order);
        List<ColumnOrder> GetColumnsOrder();

        /// <summary>
        /// Очистка при выключении
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Turns user interaction with the whole grid on or off.
        /// </summary>
        void SetEnabled(bool enable);
    }
}
