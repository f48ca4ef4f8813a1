/*
 * Lists the five modes a canvas can be in, with Disabled among them.
 */
namespace Assets.Scripts.CL
{
	public enum CanvasModes 
	{ 
		Edit, 
		Play,
		Report,
		Demo,
		Disabled
    }
}
