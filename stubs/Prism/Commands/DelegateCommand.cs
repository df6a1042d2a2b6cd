// Stand-in for Prism.Commands.DelegateCommand and DelegateCommand<T> (Prism.Core, not served).
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Command running delegates; CanExecuteChanged is raised on the thread that created it.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        #region Attributes
        private readonly SynchronizationContext m_scContext = SynchronizationContext.Current;
        #endregion

        #region Events
        public event EventHandler CanExecuteChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (m_scContext != null && m_scContext != SynchronizationContext.Current)
            {
                m_scContext.Post(l_objState => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected abstract bool CanExecuteCore(object p_objParameter);
        protected abstract void ExecuteCore(object p_objParameter);

        bool ICommand.CanExecute(object p_objParameter) => CanExecuteCore(p_objParameter);
        void ICommand.Execute(object p_objParameter) => ExecuteCore(p_objParameter);
        #endregion
    }

    /// <summary>
    /// Command without parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        #region Attributes
        private readonly Action m_aExecute;
        private readonly Func<bool> m_fCanExecute;
        #endregion

        #region Constructors
        public DelegateCommand(Action p_aExecute, Func<bool> p_fCanExecute = null)
        {
            m_aExecute = p_aExecute;
            // A null p_aExecute is kept as is, and a null p_fCanExecute means always executable,
            // while Prism's DelegateCommand throws ArgumentNullException for either.
            m_fCanExecute = p_fCanExecute ?? (() => true);
        }
        #endregion

        #region Methods
        public void Execute() => m_aExecute();
        protected override bool CanExecuteCore(object p_objParameter) => m_fCanExecute();
        protected override void ExecuteCore(object p_objParameter) => Execute();
        #endregion
    }

    /// <summary>
    /// Command with a parameter of type T.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        #region Attributes
        private readonly Action<T> m_aExecute;
        private readonly Func<T, bool> m_fCanExecute;
        #endregion

        #region Constructors
        public DelegateCommand(Action<T> p_aExecute, Func<T, bool> p_fCanExecute = null)
        {
            m_aExecute = p_aExecute;
            // Prism also rejects a T that is a non-nullable value type, throwing
            // InvalidCastException, while this stub accepts it.
            m_fCanExecute = p_fCanExecute ?? (l_tParameter => true);
        }
        #endregion

        #region Methods
        protected override bool CanExecuteCore(object p_objParameter) => m_fCanExecute((T)p_objParameter);
        protected override void ExecuteCore(object p_objParameter) => m_aExecute((T)p_objParameter);
        #endregion
    }
}
