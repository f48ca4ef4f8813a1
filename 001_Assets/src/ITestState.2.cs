/// <summary>
/// Test state that reports whether it is ready for interaction.
/// </summary>
public interface ITestState {

	bool ReadyToInteract { get; }
}
