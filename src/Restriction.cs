/*
 * Holds a restriction expression and checks it through the engine's tabulation. When the check
 * throws, the field is marked incorrect and shows the exception message as its status.
 */
using System;

namespace Teldetix.Ntable.MainWizard
{
    internal class Restriction : BaseModel
    {
        #region constructors

        public Restriction(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            Query = new SmartTextField();
            MainDataStatus.AddSubStatus(Query.MainDataStatus);
        }

        #endregion constructors

        #region public_properties

        public SmartTextField Query { get; }

        #endregion public_properties

        #region public_methods

        /// <summary>
        /// The flag is reset first so a corrected or cleared expression stops showing the earlier
        /// error. Empty expressions are never sent for checking.
        /// </summary>
        public void CheckRestriction()
        {
            Query.IsIncorrect = false;
            if (Query.IsEmpty)
                return;
            try
            {
                _mainWizardEngine.Tabulation.CheckRestriction(Query.Value);
            }
            catch (Exception e)
            {
                Query.IsIncorrect = true;
                Query.DataStatus.Message = e.Message;
            }
        }

        #endregion public_methods
    }
}
