/// <summary>
/// Write-only receiver of integer left and right values.
/// </summary>
public interface IValueConsumer
{
	int RightValue{ set; }

	int LeftValue{ set; }
}
