/// <summary>
/// Languages the app can use, with Russian as the default value.
/// </summary>
public enum Language { Russian, English, French, Japanese, German, Korean, Hirogana, Porto, Armenian, Kazakh, HongKong }
