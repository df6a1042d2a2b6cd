/*
 * Start record stored in the "Starts" table, sitting between a Post and its poles. Poles are
 * loaded by AssignPoles or appended by AssignPole, which the Pole constructor that takes a Start
 * calls. PolesCount is zero while the list is unassigned.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms.Internals;

namespace TeldaVel.Models
{
	[Table("Starts")]
	public class Start : BaseGuidName, IPolesContainer
	{

		#region Attributes

		List<Pole> m_arpPoles;

		#endregion

		#region Properties

		public Guid PostID { get; set; }

		[Ignore]
		public Post Owner { get; set; }

		[Ignore]
		public IReadOnlyList<Pole> Poles => m_arpPoles;

		[Ignore]
		public int PolesCount => m_arpPoles?.Count ?? 0;


		[Ignore]
		public string Description
		{
			get
			{
				// A missing owner leaves only " / " followed by the start's name.
				return (Owner?.Name) + " / " + (Name);
			}
		}
		#endregion

		#region Constructors

		public Start() { }

		#endregion

		#region Public Methods

		/// <summary>
		/// Replaces any earlier list, keeps poles whose StartID matches, and sets their Owner.
		/// </summary>
		public void AssignPoles(List<Pole> p_arpPoles)
		{
			m_arpPoles = new List<Pole>();
			m_arpPoles.AddRange(p_arpPoles.FindAll(X => X.StartID == ID));
			m_arpPoles.ForEach(X => X.Owner = this);
		}

		/// <summary>
		/// Creates the list on first use and adds without checking for duplicates.
		/// </summary>
		public void AssignPole(Pole p_pToAdd)
		{
			if (m_arpPoles == null)
			{
				m_arpPoles = new List<Pole>();
			}

			m_arpPoles.Add(p_pToAdd);
		}

		/// <summary>
		/// Requires the list to exist, so AssignPoles or AssignPole must have run first.
		/// </summary>
		public void RemovePole(Pole p_pToRemove)
		{
			m_arpPoles.Remove(p_pToRemove);
		}

		#endregion

	}

}
