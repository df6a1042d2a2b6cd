/*
 * Pole record stored in the SQLite "Poles" table, with its descriptive fields, lookup IDs and
 * ground measurements. A pole is tied to its parent Start by StartID and the Owner reference. The
 * constructor that takes a Start fills default IDs, marks the pole as new and registers it with
 * that start. Ground measurements come either in bulk through AssignGroundMeasurements or one at a
 * time through AssignGroundMeasurement. Both keep the list in reverse of GroundMeasurement's sort
 * order, so LastGroundMeasurement reads index 0. Display strings and lookups are marked Ignore, so
 * they are recomputed on each read and never stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLite;

namespace TeldaVel.Models
{

	[Table("Poles")]
	public class Pole : BaseCoordinatesItem
	{

		#region Attributes

		/// <summary>
		/// Null until AssignGroundMeasurements, AssignGroundMeasurement or the Start constructor
		/// runs; the parameterless constructor leaves it null.
		/// </summary>
		List<GroundMeasurement> m_argmGroundMeasurements;
		string m_strName;
		int? m_nInstallationYear;

		#endregion

		#region Properties


		[MaxLength(20)]
		public string Name
		{
			get { return m_strName; }
			set { SetProperty(ref m_strName, value); }
		}

		/// <summary>
		/// Datamatrix "0123" with Name "P1" gives "[0123] - P1". If only one is present, it appears
		/// alone; if neither is present, the result is empty.
		/// </summary>
		[Ignore]
		public string BarcodeAndName
		{
			get
			{
				StringBuilder l_builder = new StringBuilder();

				if (!string.IsNullOrWhiteSpace(Datamatrix))
				{
					l_builder.Append(string.Format("[{0}]", Datamatrix));
				}

				if (!string.IsNullOrWhiteSpace(Name))
				{
					if (l_builder.Length > 0)
					{
						l_builder.Append(" - ");
					}

					l_builder.Append(Name);
				}

				return l_builder.ToString();
			}
		}

		public int AccessTypeID { get; set; }

		/// <summary>
		/// Uses calendar years only: the current year minus InstallationYear. It is null when no
		/// year is set.
		/// </summary>
		[Ignore]
		public int? Age
		{
			get
			{
				if (InstallationYear == null)
				{
					return null;
				}
				else
				{
					return DateTime.Today.Year - (int)InstallationYear;
				}
			}
		}

		public int? BraceTypeID { get; set; }

		[MaxLength(50)]
		public string CableDropName { get; set; }

		public int? CableDropNumber { get; set; }

		[MaxLength(20)]
		public string Datamatrix { get; set; }

		[MaxLength(50)]
		public string ExternalID { get; set; }

		public int? FigureTypeID { get; set; }

		public int? FixationTypeID { get; set; }

		public bool HardAccess { get; set; }

		public bool HasCap { get; set; }

		public bool HasCutoutFuse { get; set; }

		public bool HasFoundation { get; set; }

		public bool HasGrounding { get; set; }

		public bool HasLabel { get; set; }

		public bool HasWarningLabel { get; set; }

		/// <summary>
		/// Unlike Name, this setter stores the value directly and does not go through SetProperty.
		/// </summary>
		public int? InstallationYear
		{
			get { return m_nInstallationYear; }
			set
			{
				if (m_nInstallationYear == value)
				{
					return;
				}

				m_nInstallationYear = value;
			}
		}

		public int? InsulatorTypeID { get; set; }

		public bool IntroductionTissue { get; set; }

		public bool IsStrut { get; set; }

		public int? Length { get; set; }

		public int? LightningArresterTypeID { get; set; }

		public bool NearRoadOrConstruction { get; set; }

		public bool OverheadPowerLine { get; set; }

		public int? PoleClassID { get; set; }

		public int? PoleFunctionID { get; set; }

		public int? PoleTypeID { get; set; }

		public Guid? PreviousPoleID { get; set; }

		public bool PreviousPoleUnderground { get; set; }

		public bool PrivateProperty { get; set; }

		public int? ProviderID { get; set; }

		public bool SharedMidLowTension { get; set; }

		public bool SharedPublicLight { get; set; }

		public bool SharedTelecom { get; set; }

		public int? SoilTypeID { get; set; }

		public int SpanTypeID { get; set; }


		bool m_bIsNewPole;
		/// <summary>
		/// Within this class only the constructor that takes a Start sets this to true; the
		/// parameterless constructor leaves it false.
		/// </summary>
		public bool IsNewPole { get => m_bIsNewPole; set => m_bIsNewPole = value; }

		public bool OptiLuxReplace { get; set; }
		public Guid StartID { get; set; }

		[MaxLength(50)]
		public string StationName { get; set; }

		public int SupportTypeID { get; set; }

		public int? PrecautionTypeID { get; set; }

		[MaxLength(50)]
		public string SwitchName { get; set; }

		public int? SwitchTypeID { get; set; }

		[MaxLength(50)]
		public string TSTMTBridgeName { get; set; }



		/// <summary>
		/// Not stored; it is set by the Start constructor or by Start.AssignPoles. FullDescription
		/// dereferences it, so it must be set before that property is read.
		/// </summary>
		[Ignore]
		public Start Owner { get; set; }

		/// <summary>
		/// Each lookup property like this one resolves its stored ID against the named IDName list
		/// on every read.
		/// </summary>
		[Ignore]
		public IDName PoleType => IDName.GetItem(IDName.Lists.PoleTypes, PoleTypeID);

		[Ignore]
		public IDName Provider => IDName.GetItem(IDName.Lists.Providers, ProviderID);

		[Ignore]
		public IDName SupportType => IDName.GetItem(IDName.Lists.SupportTypes, SupportTypeID);

		[Ignore]
		public IDName PrecautionType => IDName.GetItem(IDName.Lists.PrecautionTypes, PrecautionTypeID);

		/// <summary>
		/// A blank Name is shown as "--", so an owner description "N / S1" gives "N / S1 : --".
		/// </summary>
		[Ignore]
		public string FullDescription => string.Format("{0} : {1}", Owner.Description, string.IsNullOrWhiteSpace(Name) == true ? "--" : Name);

		/// <summary>
		/// Length, Name and InstallationYear are joined with " - ", and ExternalID follows in
		/// parentheses after a space. For example, Length 12, Name "P4", no year and ExternalID
		/// "X7" give "12 - P4 (X7)".
		/// </summary>
		[Ignore]
		public string Label
		{
			get
			{
				StringBuilder builder = new StringBuilder();

				if (Length != null)
				{
					builder.Append(Length);
				}

				if (!string.IsNullOrWhiteSpace(Name))
				{
					if (builder.Length > 0)
					{
						builder.Append(" - ");
			}

					builder.Append(Name);
				}

				if (InstallationYear != null)
				{
					if (builder.Length > 0)
					{
						builder.Append(" - ");
					}

					builder.Append(InstallationYear);
				}

				if (!string.IsNullOrWhiteSpace(ExternalID))
				{
					if (builder.Length > 0)
					{
						builder.Append(" ");
					}

					builder.AppendFormat("({0})", ExternalID);
				}

				return builder.ToString();
			}
		}

		/// <summary>
		/// If the pole type has no name, only the support type name is returned, which may be null.
		/// Otherwise the result is "pole type / support type".
		/// </summary>
		[Ignore]
		public string TypeDescription
		{
			get
			{
				if (string.IsNullOrWhiteSpace(PoleType?.Name) == true)
				{
					return SupportType?.Name;
				}
				else
				{
					return PoleType?.Name + " / " + SupportType?.Name;
				}
			}
		}

		/// <summary>
		/// Dates follow the list's order and use the current culture's short date format. The
		/// result is null when the measurement list is null.
		/// </summary>
		[Ignore]
		public string InspectionDates
		{
			get
			{
				return GetInspectionDates(GroundMeasurements);
			}
		}

		[Ignore]
		public IReadOnlyList<GroundMeasurement> GroundMeasurements { get => m_argmGroundMeasurements; }

		/// <summary>
		/// After the sort-then-reverse ordering, index 0 holds the greatest measurement by
		/// GroundMeasurement's comparison.
		/// </summary>
		[Ignore]
		public GroundMeasurement LastGroundMeasurement
		{
			get
			{
				if (GroundMeasurements == null) { return null; }
				if (GroundMeasurements.Count < 1) { return null; }
				return GroundMeasurements[0];
			}
		}

		[Ignore]
		public bool HasGroundMeasurement
		{
			get { return LastGroundMeasurement != null; }
		}

		[Ignore]
		public bool HasGroundMeasurementType
		{
			get
			{
				if (LastGroundMeasurement == null) { return false; }
				return LastGroundMeasurement.TypeID != null;
			}
		}

		/// <summary>
		/// True when the support type matches either "Bois" or "Poteau bois"; how matching works is
		/// up to IDName.Matches.
		/// </summary>
		[Ignore]
		public bool IsWooden
		{
			get
			{
				if (SupportType == null) { return false; }
				if (SupportType.Matches("Bois")) { return true; }
				if (SupportType.Matches("Poteau bois")) { return true; }
				return false;
			}
		}

		#endregion

		#region Constructors

		public Pole()
		{

		}

		/// <summary>
		/// p_sOwner must be non-null. Owner.AssignPole appends this pole to the start's list, so
		/// the link runs both ways. The measurement list starts empty rather than null.
		/// </summary>
		public Pole(Start p_sOwner)
		{
			AccessTypeID = IDName.GetDefaultID(IDName.Lists.AccessTypes);
			PoleFunctionID = IDName.GetDefaultID(IDName.Lists.PoleFunctions);
			SpanTypeID = IDName.GetDefaultID(IDName.Lists.SpanTypes);
			SupportTypeID = IDName.GetDefaultID(IDName.Lists.SupportTypes);

			IsNewPole = true;
			StartID = p_sOwner.ID;
			Owner = p_sOwner;
			Owner.AssignPole(this);
			m_argmGroundMeasurements = new List<GroundMeasurement>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Trims whitespace, then leading zeros, so " 00123 " and "123" both become "123".
		/// </summary>
		public static string CleanBarcode(string p_strValue)
		{
			if (p_strValue == null) { return null; }

			return p_strValue.Trim().TrimStart('0');
		}
		
		/// <summary>
		/// Replaces any earlier list and keeps only the measurements whose PoleID equals this
		/// pole's ID. It initializes each one with this pole, then sorts and reverses. The argument
		/// must be non-null.
		/// </summary>
		public void AssignGroundMeasurements(List<GroundMeasurement> p_argmGroundMeasurements)
		{
			m_argmGroundMeasurements = new List<GroundMeasurement>();
			m_argmGroundMeasurements.AddRange(p_argmGroundMeasurements.FindAll(X => X.PoleID == ID));
			m_argmGroundMeasurements.ForEach(X => X.Initialize(this));
			m_argmGroundMeasurements.Sort();
			m_argmGroundMeasurements.Reverse();
		}

		/// <summary>
		/// A measurement whose ID is already in the list is ignored.
		/// </summary>
		public void AssignGroundMeasurement(GroundMeasurement p_gmToAdd)
		{
			AssignInspection(ref m_argmGroundMeasurements, p_gmToAdd);
		}

		/// <summary>
		/// Both sides are cleaned first, so "00123" matches "123". A blank value on either side
		/// never matches.
		/// </summary>
		public bool MatchBarcode(string p_strValue)
		{
			if (string.IsNullOrWhiteSpace(p_strValue) == true) { return false; }
			if (string.IsNullOrWhiteSpace(Datamatrix) == true) { return false; }

			return CleanBarcode(Datamatrix) == CleanBarcode(p_strValue);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The list is passed by ref so that a null list can be replaced by a new one written back
		/// to the caller's field. After each add, the full sort and reverse restore the same
		/// ordering that AssignGroundMeasurements produces.
		/// </summary>
		void AssignInspection<T>(ref List<T> p_arbiInspections, T p_iToAdd) where T : BaseInspection
		{
			if (p_arbiInspections == null)
			{
				p_arbiInspections = new List<T>();
			}

			var l_biFound = p_arbiInspections.FirstOrDefault(X => X.ID == p_iToAdd.ID);

			if (l_biFound != null)
			{
				return;
			}
			else
			{
				p_arbiInspections.Add(p_iToAdd);
				p_arbiInspections.Sort();
				p_arbiInspections.Reverse();
			}
		}

		/// <summary>
		/// GroundMeasurements can be passed here because GroundMeasurement derives from
		/// BaseInspection, as AssignInspection's constraint requires.
		/// </summary>
		string GetInspectionDates(IEnumerable<BaseInspection> p_arbiInspections)
		{
			if (p_arbiInspections == null) { return null; }

			StringBuilder builder = new StringBuilder();
			bool l_bIsFirst = true;

			foreach (var l_biInspection in p_arbiInspections)
			{
				if (l_bIsFirst == true)
				{
					l_bIsFirst = false;
				}
				else
				{
					builder.Append(", ");
				}

				builder.Append(l_biInspection.CreationTime.ToShortDateString());
			}

			return builder.ToString();
		}

		/// <summary>
		/// Returns an empty string rather than null when the pole has no Name.
		/// </summary>
		protected override string GetDescription()
		{
			return Name ?? string.Empty;
		}

		#endregion

	}

}
