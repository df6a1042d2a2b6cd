/*
 * Post record stored in the "Posts" table, placed under a Tension by TensionID and Owner.
 * AssignStarts picks its starts out of a full list and points each start's Owner back to this
 * post. PolesCount and Poles aggregate over the starts on every read. They give 0 and an empty
 * list until AssignStarts runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms.Internals;

namespace TeldaVel.Models
{
	[Table("Posts")]
	public class Post : BaseGuidName, IPolesContainer
	{

		#region Attributes

		List<Start> m_arsStarts;

		#endregion

		#region Properties

		public Guid TensionID { get; set; }

		[Ignore]
		public Tension Owner { get; set; }

		[Ignore]
		public IReadOnlyList<Start> Starts => m_arsStarts;

		[Ignore]
		public int PolesCount => Starts?.Sum(X => X.PolesCount) ?? 0;

		[Ignore]
		public IReadOnlyList<Pole> Poles
		{
			get
			{
				List<Pole> l_arpResult = new List<Pole>();
				var l_sStarts = Starts;
				if (l_sStarts == null) { return l_arpResult; }

				// A start whose poles were never assigned or added has none to give.
				l_sStarts.ForEach(X => l_arpResult.AddRange(X.Poles ?? new List<Pole>()));
				return l_arpResult;
			}
		}

		#endregion

		#region Constructors

		public Post() { }

		#endregion

		#region Public Methods

		/// <summary>
		/// Replaces any earlier list and keeps only the starts whose PostID equals this post's ID;
		/// the argument must be non-null.
		/// </summary>
		public void AssignStarts(List<Start> p_arsStarts)
		{
			m_arsStarts = new List<Start>();
			m_arsStarts.AddRange(p_arsStarts.FindAll(X => X.PostID == ID));
			m_arsStarts.ForEach(X => X.Owner = this);
		}

		#endregion

	}

}
