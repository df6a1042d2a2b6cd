using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Xamarin.Forms.Internals;
using Prism.Mvvm;

namespace TeldaVel.Models
{
    /// <summary>
    /// Décrit l'ensemble du dossier de mesures
    /// </summary>
    public class Package : IPolesContainer
    {
        #region Constructors

        /// <summary>
        /// Networks remain null until AssignNetworks is called, and the counts and lists are empty
        /// until then.
        /// </summary>
        public Package(PackageDescription p_pdDescription)
        {
            Description = p_pdDescription;
        }

        #endregion

        #region Events

        #endregion

        #region Constants

        #endregion

        #region Properties

        /// <summary>
        /// Descriptio du dossier de mesure
        /// </summary>
        public PackageDescription Description { get; private set; }

        /// <summary>
        /// Liste des réseaux du dossier de mesures
        /// </summary>
        public List<Network> m_arnNetworks;

        /// <summary>
        /// Liste des réseaux du dossier de mesures
        /// </summary>
        public IReadOnlyList<Network> Networks => m_arnNetworks;

        /// <summary>
        /// Nombre de pylônes contenus dans la mesure
        /// </summary>
        public int? m_nPolesCount;

        /// <summary>
        /// Nombre de pylônes contenus dans la mesure
        /// </summary>
        public int PolesCount => Networks?.Sum(X => X.PolesCount) ?? 0;

        public IReadOnlyList<Pole> Poles
        {
            get
            {
                List<Pole> arpResult = new List<Pole>();
                // Rebuilds the full list on every read. Bounds and FindPole each trigger a
                // rebuild.
                Networks?.ForEach(X => { arpResult.AddRange(X.Poles); });

                return arpResult;
            }
        }

        /// <summary>
        /// Fournit les coordonnées rectangulaires contenant tous les pylônes du dossier
        /// </summary>
        public RectangleF? Bounds => Base2DCoordinatesItem.GetBounds(Poles);

        #endregion

        #region Object management

        #endregion

        #region Public methods

        /// <summary>
        /// Associe la liste des réseaux du dossier (doit être appelé après déserialisation)
        /// </summary>
        /// <param name="p_arnNetworks"></param>
        public void AssignNetworks(List<Network> p_arnNetworks)
        {
            // Keeps the caller's list rather than a copy, so later changes to it are seen here. A
            // null list throws on the next line.
            m_arnNetworks = p_arnNetworks;

            m_arnNetworks.ForEach(X => { X.Owner = this; });
        }

        public Pole FindPole(string p_strBarcode)
        {
            // A blank barcode matches nothing, which avoids scanning every pole.
            if (string.IsNullOrWhiteSpace(p_strBarcode))
                return null;

            return Poles?.FirstOrDefault(X => X.MatchBarcode(p_strBarcode));
        }

        #endregion

        #region Private and protected methods

        #endregion
    }
}
