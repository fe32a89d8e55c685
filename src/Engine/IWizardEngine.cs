using System;
using Teldetix;

namespace Common.Wpf.WizardMVVM
{
    /// <summary>
    /// The part of the host's engine that every wizard panel shares: the tabulation over the
    /// raw data and the raw-data notifications.
    /// </summary>
    public interface IWizardEngine
    {
        ITabulation Tabulation
        {
            get;
        }

        event Action RawDataChanged;

        bool HasValidColumn
        {
            get;
        }

        void CreateValidColumn();

        bool DoNotSendRawDataColumnsChanged
        {
            set;
        }

        bool IsAuthenticated
        {
            get;
        }

        event Action<bool> IsAuthenticatedChanged;
    }
}
