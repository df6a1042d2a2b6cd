using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms.Internals;
using Prism.Mvvm;

namespace TeldaVel.Models
{
    /// <summary>
    /// Modèle décrivant un réseau
    /// </summary>
    [Table("Networks")]
    public class Network : BaseGuidName, IPolesContainer
    {
        #region Constructors

        #endregion

        #region Events

        #endregion

        #region Constants

        #endregion

        #region Properties

        /// <summary>
        /// Not saved; set again by Package.AssignNetworks.
        /// </summary>
        [Ignore]
        public Package Owner { get; set; }

        /// <summary>
        /// Liste des tensions du réseau
        /// </summary>
        List<Tension> m_artTensions;

        /// <summary>
        /// Liste des tensions du réseau
        /// </summary>
        [Ignore]
        public IReadOnlyList<Tension> Tensions => m_artTensions;

        /// <summary>
        /// Détermine le nombre total de pylônes dans le réseau
        /// </summary>
        [Ignore]
        public int PolesCount => Tensions?.Sum(X => X.PolesCount) ?? 0;

        /// <summary>
        /// Fournit la liste des pyônes du réseau
        /// </summary>
        [Ignore]
        public IReadOnlyList<Pole> Poles
        {
            get
            {
                List<Pole> arpResult = new List<Pole>();
                // A new list is built on every call, so cache the result inside loops.
                Tensions?.ForEach(X => { arpResult.AddRange(X.Poles); });

                return arpResult;
            }
        }
        #endregion

        #region Object management

        #endregion

        #region Public methods

        /// <summary>
        /// Associe la liste des tensions sélectionnées pour le réseau
        /// </summary>
        /// <param name="p_artTensions"></param>
        public void AssignTensions(List<Tension> p_artTensions)
        {
            // Keeps only the tensions whose NetworkID matches this network, so the same full list
            // can be passed to every network.
            m_artTensions = new List<Tension>();
            m_artTensions.AddRange(p_artTensions.FindAll(X => X.NetworkID == ID));
            m_artTensions.ForEach(X => X.Owner = this);
        }

        #endregion

        #region Private and protected methods
        #endregion
    }
}
