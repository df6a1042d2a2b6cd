using System.Collections.Generic;

namespace TeldaVel.Models
{
	/// <summary>
	/// All object in organization managing poles (Network, tension, post, start...).
	/// </summary>
	public interface IPolesContainer
	{

		#region Properties

		/// <summary>
		/// Number of poles (sum of childs).
		/// </summary>
		int PolesCount { get; }

		/// <summary>
		/// Get all poles inside.
		/// </summary>
		IReadOnlyList<Pole> Poles { get; }

		#endregion

	}

}
