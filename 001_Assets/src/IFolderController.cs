using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Access to the library folder tree: building folder views, lookup, search and deleting folders or
/// their data.
/// </summary>
public interface IFolderController
{
    /// <summary>
    /// Создание ОДНОГО (не рекурсивно) отображения в контроллере начиная с папки на выбор до фрагмента
    /// </summary>
    FolderUI CreateFolderUI(FolderEntity data, UnityEngine.Transform content,  UnityAction<FolderEntity> onClickAction, UnityAction<FolderUI> onClickDelete);

    /// <summary>
    /// Удаляет папку из данных
    /// </summary>
    void DeleteFolder(string id);
    
    /// <summary>
    /// Удаляет дату.
    /// </summary>
    /// <param name="dataID">Id даты</param>
    /// <param name="folderID">Место удаления</param>
    void DeleteData(string dataID, string folderID);
    
    /// <summary>
    /// Удаляет даты в папках
    /// </summary>
    void DeleteData(string id);

    /// <summary>
    /// Отдает копии всех папок
    /// </summary>
    List<FolderEntity> GetAllRootFolders();

    /// <summary>
    /// Вернет все NODE-корни папок
    /// </summary>
    List<ClosureTree.Node<FolderEntity>> GetAllRootNodesFolders();

    /// <summary>
    /// Устанавливает спрайт
    /// </summary>
    void SetSpriteForFolder(FolderEntity data, FolderUI folderUI);

    /// <summary>
    /// Найти папку по ID
    /// </summary>
    /// <param name="id">ID папки</param>
    /// <param name="root">Корень папки</param>
    FolderEntity FindFolderByID(string id, FolderEntity root = null);

    /// <summary>
    /// Найти все папки по маске
    /// </summary>
    /// <param name="partOfWord">Часть имени папки</param>
    IEnumerable<FolderEntity> FindFoldersByPartsOfWord(string partOfWord);

    /// <summary>
    /// Отдает копию родительской папки
    /// </summary>
    FolderEntity GetFolderParent(FolderEntity folder);

    /// <summary>
    /// Ищет данные в этой папке и в её подпапках
    /// </summary>
    bool FindSomeDataInFolder(FolderEntity folder);



    /// <summary>
    /// Создание снимка данных папки для отображения в библиотеке
    /// </summary>
    IReadOnlyList<string> GetDataFolder(FolderEntity folder, System.Predicate<string> predicate);

    /// <summary>
    /// Возвращет все папки без данных
    /// </summary>
    IReadOnlyList<FolderEntity> GetSubfolders(FolderEntity folder);

    /// <summary>
    /// Создает "корень" этой папки, который является точкой отсчета для сериализации дерева
    /// Требуется для корректного вывода данных на экран
    /// </summary>
    FolderEntity CreateCustomFolder(FolderSnapshot snapshot, FolderEntity root);
    
}
