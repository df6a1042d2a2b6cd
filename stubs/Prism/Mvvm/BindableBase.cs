// Stand-in for Prism.Mvvm.BindableBase (Prism.Core, not served).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base of the objects that notify their property changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Stores the value and notifies the change; returns false when the value was already there.
        /// </summary>
        protected bool SetProperty<T>(ref T p_tStorage, T p_tValue, [CallerMemberName] string p_strPropertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(p_tStorage, p_tValue))
            {
                return false;
            }
            p_tStorage = p_tValue;
            RaisePropertyChanged(p_strPropertyName);
            return true;
        }

        /// <summary>
        /// Notifies that the named property changed.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string p_strPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p_strPropertyName));
        }
        #endregion
    }
}
