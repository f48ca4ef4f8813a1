/// <summary>
/// Класс отвечает за возможность менять идентификатор текста для перевода литералов в процессе жизни игрового объекта.
/// </summary>
public class MutableCaptionTranslate : CaptionTranslate
{
    /// <summary>
    /// Устанавливает новый индекс, для отображаемого текстового объекта и обновляет его.
    /// </summary>
    /// <param name="id">Новый индекс для вывода</param>
    public void SetNewTextIdAndUpdate(string id)
    {
        this.dictionaryIndex = id;
        UpdateText();
    }
}
