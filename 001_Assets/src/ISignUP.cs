/// <summary>
/// Contract for a sign-up view shown or hidden through Show, with an optional username.
/// </summary>
public interface ISignUP
{
        public static ISignUP Instance { get; protected set; }
        
        void Show(bool state, string username = "");
}
