using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// Common part of the four question queries: the shared restriction and the members Question
    /// calls on any query. _inited stays false; each subclass sets it last.
    /// </summary>
    internal abstract class Query_Base : BaseModel
    {
        #region constructors

        protected Query_Base(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            Restriction = new Restriction(mainWizardEngine);
            MainDataStatus.AddSubStatus(Restriction.MainDataStatus);
            Restriction.Query.ValueChanged += Restriction_QueryChanged;
        }

        #endregion constructors

        #region public_properties

        /// <summary>
        /// Shared with the query's items, so one restriction applies to every item.
        /// </summary>
        public Restriction Restriction { get; }

        public abstract QuerySkeleton Skeleton { get; }

        #endregion public_properties

        #region public_methods

        public abstract void Recalculate();

        public abstract void SkipWarnings();

        #endregion public_methods

        #region event_handlers

        protected abstract void Restriction_QueryChanged(string newValue);

        #endregion event_handlers
    }
}
