/*
 * Pairs a package description with a checked flag, notifying subscribers of the new flag value
 * through CheckedChanged.
 */
using System;

namespace TeldaVel.ViewModels
{
    public class PackageDescriptionAndCheck
    {
        public event EventHandler<bool> CheckedChanged;
        public Models.PackageDescription Package { get; set; }

        private bool m_bIsChecked;

        public bool IsChecked
        {
            get { return m_bIsChecked; }
            set
            {
                // Setting the same value returns early, so handlers run only on real changes.
                if (m_bIsChecked == value)
                    return;
                m_bIsChecked = value;
                CheckedChanged?.Invoke(this, IsChecked);
            }
        }

    }
}
