using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeldaVel.Views.Controls
{
    /// <summary>
    /// Saisie d'une valeur numérique : un libellé, le champ de saisie et les unités. Seul un texte
    /// numérique compris entre Minimum et Maximum met à jour Value ; un champ vide la rend nulle.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatEdit : ContentView
    {
        #region Bindable properties

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(FloatEdit), null, BindingMode.TwoWay, propertyChanged: OnValueChanged);

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(FloatEdit), null, propertyChanged: (p_boBindable, p_objOld, p_objNew) => ((FloatEdit)p_boBindable).m_lblLabel.Text = (string)p_objNew);

        public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create(nameof(LabelStyle), typeof(Style), typeof(FloatEdit), null, propertyChanged: (p_boBindable, p_objOld, p_objNew) => ((FloatEdit)p_boBindable).m_lblLabel.Style = (Style)p_objNew);

        public static readonly BindableProperty UnitsProperty = BindableProperty.Create(nameof(Units), typeof(string), typeof(FloatEdit), null, propertyChanged: (p_boBindable, p_objOld, p_objNew) => ((FloatEdit)p_boBindable).m_lblUnits.Text = (string)p_objNew);

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(FloatEdit), double.MinValue);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(FloatEdit), double.MaxValue);

        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit la valeur saisie (nulle : champ vide)
        /// </summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit le libellé
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit le style du libellé
        /// </summary>
        public Style LabelStyle
        {
            get { return (Style)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit les unités affichées après la saisie
        /// </summary>
        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit la valeur minimale acceptée
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit la valeur maximale acceptée
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        #endregion

        /// <summary>
        /// Constructeur principal
        /// </summary>
        public FloatEdit()
        {
            InitializeComponent();
            m_txtValue.Text = FormatValue(Value);
        }

        #region Private methods

        /// <summary>
        /// Converti le texte saisi en valeur
        /// </summary>
        /// <param name="p_strText">Texte saisi</param>
        /// <param name="p_dValue">Valeur lue</param>
        /// <returns>True si le texte est vide (valeur nulle) ou un nombre compris entre Minimum et Maximum</returns>
        private bool TryParseValue(string p_strText, out double? p_dValue)
        {
            // Le point comme la virgule sont acceptés comme séparateur décimal
            string l_strText = (p_strText ?? string.Empty).Trim().Replace(',', '.');
            p_dValue = null;
            if (l_strText.Length == 0)
            {
                return true;
            }
            if (double.TryParse(l_strText, NumberStyles.Float, CultureInfo.InvariantCulture, out double l_dValue) == false)
            {
                return false;
            }

            // Valeur hors limites ?
            p_dValue = l_dValue;
            return l_dValue >= Minimum && l_dValue <= Maximum;
        }

        /// <summary>
        /// Formate une valeur pour l'affichage
        /// </summary>
        /// <param name="p_dValue">Valeur à formater</param>
        /// <returns>Texte de la valeur</returns>
        private static string FormatValue(double? p_dValue)
        {
            return p_dValue?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        #endregion

        #region Event managers

        private static void OnValueChanged(BindableObject p_boBindable, object p_objOldValue, object p_objNewValue)
        {
            FloatEdit l_feEdit = (FloatEdit)p_boBindable;

            // Le texte déjà saisi pour cette valeur est laissé tel quel (ex. "12," pendant la saisie)
            if (l_feEdit.TryParseValue(l_feEdit.m_txtValue.Text, out double? l_dShown) && l_dShown == (double?)p_objNewValue)
            {
                return;
            }
            l_feEdit.m_txtValue.Text = FormatValue((double?)p_objNewValue);
        }

        private void m_txtValue_TextChanged(object p_objSender, TextChangedEventArgs p_tceArgs)
        {
            // Seul un nombre valide (ou le champ vide) atteint la valeur ; sinon le texte est affiché en rouge
            bool l_bValid = TryParseValue(p_tceArgs.NewTextValue, out double? l_dValue);
            m_txtValue.TextColor = l_bValid ? Color.Default : Color.Red;
            if (l_bValid)
            {
                Value = l_dValue;
            }
        }

        #endregion
    }
}
