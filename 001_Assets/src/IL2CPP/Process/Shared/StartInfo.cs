using IL2CPP.Process.Shared;

namespace IL2CPP.Process.Shared {
  /// <summary>
  /// The fields are public and the constructor takes no arguments, so an instance can be built
  /// empty and filled field by field.
  /// </summary>
  internal class Event {
      public string path;
  public EventType eventType;
  public string message;
      
      public Event() {}
  }
  
  /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени класса</summary>
  public class StartInfo
  {
    /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary> 
          public bool RedirectStandardInput;
    /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
          public bool RedirectStandardOutput;
    /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
          public bool RedirectStandardError;
      /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
          public bool UseShellExecute;
      /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
          public bool CreateNoWindow;
      /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
          public string WorkingDirectory;
      /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
    public string FileName;
    /// <summary>Не переименовывать, внутри Unity есть код, завязанный на имени поля</summary>
          public string Arguments;

      /// <summary>
      /// The fields share their names with the options on System.Diagnostics.ProcessStartInfo. Per
      /// the notes above, class and field names must stay unchanged.
      /// </summary>
      public StartInfo()
    {
    }
  }
}
