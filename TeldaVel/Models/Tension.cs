/*
 * Tension record stored in the "Tensions" table, placed under a Network by NetworkID and Owner.
 * AssignPosts filters a full list by TensionID and sets each post's Owner. PolesCount sums the
 * posts' counts, and Poles concatenates their poles in post order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms.Internals;

namespace TeldaVel.Models
{
	[Table("Tensions")]
	public class Tension : BaseGuidName, IPolesContainer
	{

		#region Attributes

		List<Post> m_arpPosts;

		#endregion

		#region Properties

		public Guid NetworkID { get; set; }

		[Ignore]
		public Network Owner { get; set; }

		[Ignore]
		public IReadOnlyList<Post> Posts => m_arpPosts;

		[Ignore]
		public int PolesCount => Posts?.Sum(X => X.PolesCount) ?? 0;

		[Ignore]
		public IReadOnlyList<Pole> Poles
		{
			get
			{
				List<Pole> l_arpResult = new List<Pole>();
				var l_sPosts = Posts;
				if (l_sPosts == null) { return l_arpResult; }

				// Post.Poles returns an empty list rather than null, so no null check is needed
				// here.
				l_sPosts.ForEach(X => l_arpResult.AddRange(X.Poles));
				return l_arpResult;
			}
		}




		#endregion

		#region Constructors

		public Tension() { }

		#endregion

		#region Public Methods

		public void AssignPosts(List<Post> p_arpPosts)
		{
			m_arpPosts = new List<Post>();
			m_arpPosts.AddRange(p_arpPosts.FindAll(X => X.TensionID == ID));
			m_arpPosts.ForEach(X => X.Owner = this);
		}

		#endregion

	}

}
