/*
 * Three-level rating of a ground measurement outcome: good, passable or bad.
 */
namespace TeldaVel.Models
{
	public enum GroundMeasurementResults
	{
		Good,
		Passable,
		Bad
	}

}
