using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Объект из "OriginalPair" для Common/speech-translatefrom-болванка
/// !!!ВНИМАНИЕ!!! эти объекты ( OriginalPair ) используется почти везде, где присылается( и не только ) список строк ну типа ключ значение - использовать джсоны.
/// </summary>
[Serializable]
public class JobsPairResponse : BaseResponse {
    public JobsPair data;

    /// <summary>
    /// Builds a ready reply: no details, delay -1 and value "ok".
    /// </summary>
    public JobsPairResponse(JobsPair data) {
        this.data = data;
        this.details = null;
        this.delay = -1;
        this.value = "ok";
    }
    
    /// <summary>
    /// The empty constructor leaves data and the base fields unset, for deserializers.
    /// </summary>
    public JobsPairResponse() {
    }
}
