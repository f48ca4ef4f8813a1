/// <summary>
/// Turns something on or off.
/// </summary>
public interface ISwitch
{
	void Switch(bool on);
}
