// Programme hôte de TeldaVel : tient la place de la tête Android et de sa plateforme (voir README).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace TeldaVel.Host
{
    /// <summary>
    /// Thread principal de l'hôte : une file d'actions exécutées l'une après l'autre sur un seul
    /// thread, qui est aussi le SynchronizationContext de ce thread (les await y reviennent, comme
    /// sur le téléphone).
    /// </summary>
    public class MainThreadContext : SynchronizationContext
    {
        #region Membres

        /// <summary>
        /// Actions en attente
        /// </summary>
        private readonly BlockingCollection<Action> m_bcActions = new BlockingCollection<Action>();

        /// <summary>
        /// Thread principal
        /// </summary>
        private readonly Thread m_thMain;

        /// <summary>
        /// Nombre d'actions en attente ou en cours
        /// </summary>
        private int m_nPending;

        /// <summary>
        /// Heure de la dernière action terminée
        /// </summary>
        private DateTime m_dtLastActivity = DateTime.UtcNow;

        #endregion

        #region Propriétés

        /// <summary>
        /// Obtient le thread principal
        /// </summary>
        public Thread Thread => m_thMain;

        /// <summary>
        /// Indique si le thread principal n'a rien fait depuis le délai donné
        /// </summary>
        public bool IsIdleFor(TimeSpan p_tsDelay) => Volatile.Read(ref m_nPending) == 0 && DateTime.UtcNow - m_dtLastActivity >= p_tsDelay;

        /// <summary>
        /// Appelé pour chaque exception non gérée d'une action
        /// </summary>
        public event EventHandler<Exception> UnhandledException;

        #endregion

        /// <summary>
        /// Crée et démarre le thread principal
        /// </summary>
        public MainThreadContext()
        {
            m_thMain = new Thread(Run) { IsBackground = true, Name = "Main" };
            m_thMain.Start();
        }

        #region SynchronizationContext

        /// <inheritdoc/>
        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref m_nPending);
            m_bcActions.Add(() => d(state));
        }

        /// <inheritdoc/>
        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        /// <inheritdoc/>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Exécute une action sur le thread principal et attend sa fin
        /// </summary>
        /// <param name="p_aAction">Action à exécuter</param>
        public void Invoke(Action p_aAction)
        {
            // Déjà sur le thread principal ?
            if (Thread.CurrentThread == m_thMain)
            {
                p_aAction();
                return;
            }

            Exception l_exError = null;
            using (var l_mresDone = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        p_aAction();
                    }
                    catch (Exception p_exError)
                    {
                        l_exError = p_exError;
                    }
                    finally
                    {
                        l_mresDone.Set();
                    }
                }, null);
                l_mresDone.Wait();
            }

            // Erreur transmise à l'appelant
            if (l_exError != null)
            {
                throw new InvalidOperationException(l_exError.Message, l_exError);
            }
        }

        /// <summary>
        /// Exécute une fonction sur le thread principal et retourne son résultat
        /// </summary>
        public T Invoke<T>(Func<T> p_fFunction)
        {
            T l_tResult = default;
            Invoke(() => { l_tResult = p_fFunction(); });
            return l_tResult;
        }

        /// <summary>
        /// Boucle du thread principal
        /// </summary>
        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var l_aAction in m_bcActions.GetConsumingEnumerable())
            {
                try
                {
                    l_aAction();
                }
                catch (Exception p_exError)
                {
                    // Une exception d'un async void arrive ici : elle est signalée, la boucle continue
                    UnhandledException?.Invoke(this, p_exError);
                }
                finally
                {
                    m_dtLastActivity = DateTime.UtcNow;
                    Interlocked.Decrement(ref m_nPending);
                }
            }
        }

        #endregion
    }
}
