using System;
using SQLite;
using System.ComponentModel;

namespace TeldaVel.Models
{
    /// <summary>
    /// Mesure de résistance à la terre d'un pylône
    /// </summary>
    [Table("GroundMeasurements")]
    public class GroundMeasurement : BaseInspection
    {
        #region Constructors

        /// <summary>
        /// Constructeur standard
        /// </summary>
        public GroundMeasurement()
        {

        }

        /// <summary>
        /// Constructeur spécifique
        /// </summary>
        /// <param name="p_pOwner"></param>
        public GroundMeasurement(Pole p_pOwner)
        {
            // Order matters: Owner must be set before AssignGroundMeasurement, which receives this
            // measurement.
            CreationTime = DateTime.Now;
            IsMeasurementPossible = true;
            PoleID = p_pOwner.ID;
            Owner = p_pOwner;
            Owner.AssignGroundMeasurement(this);
        }


        #endregion

        #region Events

        #endregion

        #region Constants

        #endregion

        #region Properties

        /// <summary>
        /// Dit si l'on a pu effectuer la mesure
        /// </summary>
        public bool IsMeasurementPossible { get; set; }

        /// <summary>
        /// Valeur max de la norme ZT
        /// </summary>
        public float? ZeMeasurementValue { get; set; }

        /// <summary>
        /// Dit si la Ze est cohérente avec ZT
        /// </summary>
        public bool? IsZtConsistent { get; set; }

        /// <summary>
        /// Type de mesure
        /// </summary>
        public int? TypeID { get; set; }

        /// <summary>
        /// Type de mesure
        /// </summary>
        [Ignore]
        public IDName Type => IDName.GetItem(IDName.Lists.GroundMeasurementTypes, TypeID);

        /// <summary>
        /// Dit si la conture du pylône ressemble au symbole de la ligne
        /// </summary>
        public bool? VisualContinuity { get; set; }

        /// <summary>
        /// Description des anomalies
        /// </summary>
        [MaxLength(100)]
        public string AnomalyDescription { get; set; }

        /// <summary>
        /// Résisitivité du sol
        /// </summary>
        public float? SoilResistivity { get; set; }

        /// <summary>
        /// Résistance de prise globale
        /// </summary>
        public float? GlobalPostResistance { get; set; }

        /// <summary>
        /// Mise à la terre de la carcasse
        /// </summary>
        public float? ChassisGrounding { get; set; }

        /// <summary>
        /// Mise à la terre globale BT
        /// </summary>
        public float? GlobalGroundingLV { get; set; }

        /// <summary>
        /// Coefficient de couplage
        /// </summary>
        public float? CouplingCoefficient { get; set; }

        /// <summary>
        /// Coefficient de couplage
        /// </summary>
        [Ignore]
        public int? CouplingCoefficientValue
        {
            get
            {
                if (!ChassisGrounding.HasValue)
                    return null;

                if (!GlobalGroundingLV.HasValue)
                    return null;

                if (!CouplingCoefficient.HasValue)
                    return null;

                // Guards against dividing by zero when the chassis grounding is 0.
                if (ChassisGrounding == 0)
                    return null;

                // Percentage with Ze = ChassisGrounding. For example, chassis 10, LV 6 and
                // coupling 4 give (10+6−4)/2/10×100 = 60.
                return Convert.ToInt32(Math.Round((ChassisGrounding.Value + GlobalGroundingLV.Value - CouplingCoefficient.Value) / 2f / ChassisGrounding.Value * 100f));
            }
        }

        /// <summary>
        /// Dit si la mise à terre est améliorable
        /// </summary>
        public bool? NonImprovableGrounding { get; set; }

        /// <summary>
        /// Résultat final de la mesure
        /// </summary>
        [Ignore]
        public GroundMeasurementResults? Result
        {
            get
            {
                if (ZeMeasurementValue != null)
                {
                    // A Ze of 1 or less is Good, even if Zt is inconsistent.
                    if (ZeMeasurementValue <= 1)
                        return GroundMeasurementResults.Good;

                    // A Ze above 1 with no Zt assessment is Bad. When there is an assessment, its
                    // value decides the result below.
                    if (IsZtConsistent == null)
                        return GroundMeasurementResults.Bad;
                }

                if (IsZtConsistent != null)
                {
                    if (IsZtConsistent.Value)
                        return GroundMeasurementResults.Passable;

                    return GroundMeasurementResults.Bad;
                }

                // With neither Ze nor a Zt assessment, there is no result.
                return null;
            }
        }

        /// <summary>
        /// ID état de la mise à terre
        /// </summary>
        public int? GroundingStateID { get; set; }

        /// <summary>
        /// Etat de la mise à terre
        /// </summary>
        [Ignore]
        public IDName GroundingState => IDName.GetItem(IDName.Lists.GroundingStates, GroundingStateID);

        /// <summary>
        /// Dit si parafoudre est déconnecté
        /// </summary>
        public bool? IsLightningArresterDisconnected { get; set; }
        #endregion

        #region Object management
        #endregion

        #region Public methods

        #endregion

        #region Private and protected methods

        #endregion
    }
}
