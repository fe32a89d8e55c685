/*
 * Models one question in the main wizard: its number, text, type drop-down, value and formula
 * grids, filters and a query whose class depends on the type. Each child's status is registered as
 * a sub-status of MainDataStatus, so the question's overall state follows its parts. Setting Type
 * decides which child statuses count, creates or converts QueryForBase, and the QueryForBase
 * setter hands the query to Values and Formulas. Raw-data changes recalculate at once only for the
 * current question; the others are flagged and recalculate when they become current. The Skeleton
 * property saves the question, and the skeleton constructor rebuilds it.
 */
using System;
using System.Linq;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    internal class Question : BaseModel
    {
        #region private_fields

        /// <summary>
        /// Pending-recalculation flag. It is set when raw data changes while the question is not
        /// current, or when the loading constructor is told not to recalculate. It is cleared in
        /// the IsCurrent setter after the deferred Recalculate has run.
        /// </summary>
        private bool _needRecalcultionAfterRawDataChanged;
        /// <summary>
        /// Backing field for IsSelected, read and written only through that property.
        /// </summary>
        private volatile bool _isSelected;
        /// <summary>
        /// Both Single and Quantity display as this string. Picking it in the drop-down sets Single
        /// unless the type is Quantity already.
        /// </summary>
        private const string Regular = "Single/Quantity";
        /// <summary>
        /// Drop-down text for QuestionTypesEnum.Battery; the Type setter writes it and
        /// QuestionType_ValueChanged maps it back.
        /// </summary>
        private const string Battery = "Matrix";
        /// <summary>
        /// Drop-down text for QuestionTypesEnum.OpenEnded.
        /// </summary>
        private const string Open = "Open-ended";
        /// <summary>
        /// Drop-down text for QuestionTypesEnum.Multiple.
        /// </summary>
        private const string Mult = "Multiple Choice";
        /// <summary>
        /// Backing field for Type. The loading constructor does not initialise it, so it holds the
        /// enum's default until Type is assigned there. If skeleton.Type equals that default, the
        /// setter's equality check returns early and no query or sub-statuses are set up.
        /// </summary>
        private QuestionTypesEnum _type;
        private volatile bool _isCurrent;
        /// <summary>
        /// Backing field for QueryForBase; its setter keeps the query's status registered as a
        /// sub-status.
        /// </summary>
        private Query_Base _queryForBase;

        #endregion

        #region constructors

        /// <summary>
        /// Builds a blank question with an Empty type and no query. A query is created only when a
        /// type is picked.
        /// </summary>
        public Question(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            #region main_data_status

            // WarningIfEmpty makes a blank number or text a warning rather than an error.
            QuestionNumber = new SmartTextField {WarningIfEmpty = true};
            QuestionText = new SmartTextField {WarningIfEmpty = true};
            MainDataStatus.AddSubStatus(QuestionNumber.MainDataStatus);
            MainDataStatus.AddSubStatus(QuestionText.MainDataStatus);

            #endregion main_data_status

            #region event_handler

            // The engine keeps this handler, so the engine holds a reference to the question for
            // as long as the subscription lasts.
            _mainWizardEngine.RawDataChanged += OnRawDataChanged;

            #endregion event_handler

            // Set explicitly to Empty so that the first pick of any other type passes the setter's
            // equality check and runs the full setup.
            _type = QuestionTypesEnum.Empty;

            #region ui_properties

            // ErrorIfEmpty makes a missing type an error. WarningIfAutoFill keeps a warning while
            // the value is one the code filled in and the user has not confirmed.
            QuestionType = new SmartComboField
                               {
                                   ErrorIfEmpty = true,
                                   WarningIfAutoFill = true,
                                   PossibleValues =
                                       new[]
                                           {
                                               Regular,
                                               Battery,
                                               Open,
                                               Mult
                                           }
                               };
            // Picking an item in the drop-down goes through QuestionType_ValueChanged into the
            // Type setter.
            QuestionType.ValueChanged += QuestionType_ValueChanged;
            MainDataStatus.AddSubStatus(QuestionType.MainDataStatus);
            ShowQuestionTypeDropDownOnLoad = true;
            Values = new Values(mainWizardEngine);
            Formulas = new Formulas(mainWizardEngine);
            AdditionInfo = new AdditionInfo(mainWizardEngine);
            HideRowsWithSmallValues = true;

            #endregion ui_properties

            QuestionText.ValueChanged += QuestionText_ValueChanged;
            QuestionNumber.ValueChanged += QuestionNumber_ValueChanged;
        }

        /// <summary>
        /// Rebuilds a question from a saved skeleton. With recalculate false, query construction is
        /// told not to recalculate, and the question only flags itself so it recalculates when it
        /// first becomes current.
        /// </summary>
        public Question(IMainWizardEngine mainWizardEngine, QuestionSkeleton skeleton, bool recalculate = true)
            : base(mainWizardEngine)
        {
            #region main_data_status

            QuestionNumber = new SmartTextField {WarningIfEmpty = true};
            QuestionText = new SmartTextField {WarningIfEmpty = true};
            MainDataStatus.AddSubStatus(QuestionNumber.MainDataStatus);
            MainDataStatus.AddSubStatus(QuestionText.MainDataStatus);

            #endregion main_data_status

            #region event_handler

            _mainWizardEngine.RawDataChanged += OnRawDataChanged;

            #endregion event_handler

            #region ui_properties

            QuestionType = new SmartComboField
                               {
                                   ErrorIfEmpty = true,
                                   WarningIfAutoFill = true,
                                   PossibleValues =
                                       new[]
                                           {
                                               Regular,
                                               Battery,
                                               Open,
                                               Mult
                                           }
                               };
            QuestionType.ValueChanged += QuestionType_ValueChanged;
            MainDataStatus.AddSubStatus(QuestionType.MainDataStatus);
            ShowQuestionTypeDropDownOnLoad = true;
            Values = new Values(mainWizardEngine);
            Formulas = new Formulas(mainWizardEngine);
            // These replace the empty Values and Formulas created just above. DontRecalculate
            // holds off calculation until the query and type are attached; it is cleared further
            // down.
            Values = new Values(mainWizardEngine, skeleton.Values) {DontRecalculate = true};
            Formulas = new Formulas(mainWizardEngine, skeleton.Formulas) {DontRecalculate = true};
            AdditionInfo = new AdditionInfo(mainWizardEngine, skeleton.Filters.ToArray());
            QuestionNumber.LoadFromSkeleton(skeleton.QuestionNumber);
            QuestionText.LoadFromSkeleton(skeleton.QuestionText);
            HideRowsWithSmallValues = skeleton.HideRowsIfSmall;

            #region query_for_base

            // The query class follows the saved type. Single and Quantity share Query_Regular. For
            // any other type QueryForBase stays null, and the Type setter below creates a fresh
            // query if the type is not Empty.
            if (skeleton.Query != null)
            {
                switch (skeleton.Type)
                {
                    case QuestionTypesEnum.Single:
                    case QuestionTypesEnum.Quantity:
                        QueryForBase = new Query_Regular(mainWizardEngine, skeleton.Query, recalculate);
                        break;
                    case QuestionTypesEnum.Battery:
                        QueryForBase = new Query_Battery(mainWizardEngine, skeleton.Query, recalculate);
                        break;
                    case QuestionTypesEnum.Multiple:
                        QueryForBase = new Query_Multiple(mainWizardEngine, skeleton.Query, recalculate);
                        break;
                    case QuestionTypesEnum.OpenEnded:
                        QueryForBase = new Query_Open(mainWizardEngine, skeleton.Query, recalculate);
                        break;
                }
            }

            #endregion query_for_base

            // Runs after QueryForBase has been restored, so the setter finds a query of the
            // matching class and keeps it instead of creating a blank one.
            Type = skeleton.Type;
            if (Type != QuestionTypesEnum.Empty)
            {
                // The Type setter fills the drop-down through SetValue, which leaves it marked
                // auto-filled. A type loaded from disk is confirmed here so it carries no
                // auto-fill warning.
                QuestionType.TurnOffAutoFillIfNotEmpty();
            }

            #endregion ui_properties

            // Marks the question for a deferred recalculation, which the IsCurrent setter carries
            // out the first time the question becomes current.
            if (!recalculate)
            {
                _needRecalcultionAfterRawDataChanged = true;
            }

            // Calculation is allowed again only once the query and type are attached.
            Values.DontRecalculate = false;
            Formulas.DontRecalculate = false;

            #region main_data_status

            // The saved status is applied only when the skeleton carries a non-default value, for
            // example a previously approved state. Otherwise the status computed from the children
            // stands.
            if (skeleton.MainDataStatus != default(DataStatus.StatusTypes))
            {
                MainDataStatus.Status = skeleton.MainDataStatus;
            }

            // Runs after DontRecalculate has been cleared; this only reaches the query, and it is
            // a no-op when QueryForBase is null.
            if (recalculate)
            {
                Recalculate();
            }

            #endregion main_data_status

            // Caption handlers are attached last, after the fields were loaded.
            QuestionText.ValueChanged += QuestionText_ValueChanged;
            QuestionNumber.ValueChanged += QuestionNumber_ValueChanged;
        }

        #endregion constructors

        #region public_properties

        /// <summary>
        /// Caption shown for the question. For example, number "Q5" and text "Age" give "Q5: Age",
        /// while a blank or whitespace number gives just "Age".
        /// </summary>
        public string QuestionCaption => AddIn.ExecSafe(() =>
            {
                var number = QuestionNumber.Value;
                var text = QuestionText.Value;
                return (number.IsNullOrWhiteSpace() ? "" : number + ": ") + text;
            });

        /// <summary>
        /// The query selector is shown only for Battery questions; the Type setter raises the
        /// matching change notification.
        /// </summary>
        public bool ShowQuerySelector => Type == QuestionTypesEnum.Battery;

        /// <summary>
        /// Builds a new skeleton on every read from the current state of each child.
        /// </summary>
        public QuestionSkeleton Skeleton
        {
            get
            {
                var skeleton = new QuestionSkeleton
                                   {
                                       Values = Values.Skeleton,
                                       Formulas = Formulas.Skeleton,
                                       QuestionNumber = QuestionNumber.Skeleton,
                                       QuestionText = QuestionText.Skeleton,
                                       HideRowsIfSmall = HideRowsWithSmallValues
                                   };
                if (QueryForBase != null)
                {
                    skeleton.Query = QueryForBase.Skeleton;
                    // The question type is stamped onto the query skeleton. Query_Regular serves
                    // both Single and Quantity, so the query class alone cannot tell them apart.
                    skeleton.Query.Type = Type;
                }
                // Empty filter entries are dropped, so a reloaded question gets only the filled-in
                // ones.
                foreach (var item in AdditionInfo.Items)
                {
                    if (!item.Info.IsEmpty)
                    {
                        skeleton.Filters.Add(item.Info.Value);
                    }
                }
                // Saving the status lets the loading constructor restore it, for example an
                // approved state.
                skeleton.MainDataStatus = MainDataStatus.Status;
                return skeleton;
            }
        }

        #endregion public_properties

        #region private_methods

        /// <summary>
        /// Only the current question pays for an immediate recalculation. Every other question just
        /// sets the flag that the IsCurrent setter checks.
        /// </summary>
        private void OnRawDataChanged()
        {
            if (IsCurrent)
            {
                Recalculate();
                return;
            }
            _needRecalcultionAfterRawDataChanged = true;
        }

        #endregion private_methods

        #region UI

        public SmartTextField QuestionNumber { get; }
        public SmartTextField QuestionText { get; }

        /// <summary>
        /// Number and text both feed QuestionCaption, so either change tells bindings to re-read
        /// the caption.
        /// </summary>
        private void QuestionNumber_ValueChanged(string newValue)
        {
            NotifyPropertyChanged("QuestionCaption");
        }

        private void QuestionText_ValueChanged(string newValue)
        {
            NotifyPropertyChanged("QuestionCaption");
        }

        /// <summary>
        /// Notification and event fire only on an actual change, so assigning the same value twice
        /// is silent.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                    IsSelectedChanged?.Invoke(value);
                }
            }
        }

        public event Action<bool> IsSelectedChanged;

        /// <summary>
        /// Changing the type swaps the child statuses that count toward MainDataStatus and syncs
        /// the drop-down text. It also makes QueryForBase match the new type, passes the type to
        /// Values, and then raises notifications and TypeChanged.
        /// </summary>
        public QuestionTypesEnum Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }

                #region remove_values

                // Detaches the statuses the old type had attached. Multiple and Empty attached
                // none, and OpenEnded attached only Values.
                switch (_type)
                {
                    case QuestionTypesEnum.Single:
                    case QuestionTypesEnum.Battery:
                    case QuestionTypesEnum.Quantity:
                        MainDataStatus.RemoveSubStatus(Values.MainDataStatus);
                        MainDataStatus.RemoveSubStatus(Formulas.MainDataStatus);
                        break;
                    case QuestionTypesEnum.OpenEnded:
                        MainDataStatus.RemoveSubStatus(Values.MainDataStatus);
                        break;
                }

                #endregion remove_values

                #region add_values

                // Single, Quantity and Battery count both grids. OpenEnded counts only Values.
                // Multiple and Empty count neither.
                switch (value)
                {
                    case QuestionTypesEnum.Single:
                    case QuestionTypesEnum.Battery:
                    case QuestionTypesEnum.Quantity:
                        MainDataStatus.AddSubStatus(Values.MainDataStatus);
                        MainDataStatus.AddSubStatus(Formulas.MainDataStatus);
                        break;
                    case QuestionTypesEnum.OpenEnded:
                        MainDataStatus.AddSubStatus(Values.MainDataStatus);
                        break;
                }

                #endregion add_values

                // Assigned before the drop-down is updated. SetValue re-enters through
                // QuestionType_ValueChanged, which maps the text back to this same type and
                // returns early at the equality check.
                _type = value;

                #region ui_question_type

                // SetValue is used instead of Value so the drop-down stays marked auto-filled.
                // "----" is not among PossibleValues, so the combo marks itself incorrect, and it
                // maps back to Empty when re-entered.
                switch (_type)
                {
                    case QuestionTypesEnum.Single:
                    case QuestionTypesEnum.Quantity:
                        QuestionType.SetValue = Regular;
                        break;
                    case QuestionTypesEnum.Battery:
                        QuestionType.SetValue = Battery;
                        break;
                    case QuestionTypesEnum.Multiple:
                        QuestionType.SetValue = Mult;
                        break;
                    case QuestionTypesEnum.OpenEnded:
                        QuestionType.SetValue = Open;
                        break;
                    default:
                        QuestionType.SetValue = "----";
                        break;
                }

                #endregion ui_question_type

                #region query

                // Switching to Empty keeps whatever query already exists.
                if (_type != QuestionTypesEnum.Empty)
                {
                    if (QueryForBase == null)
                    {
                        switch (_type)
                        {
                            case QuestionTypesEnum.Single:
                            case QuestionTypesEnum.Quantity:
                                QueryForBase = new Query_Regular(_mainWizardEngine);
                                break;
                            case QuestionTypesEnum.Battery:
                                QueryForBase = new Query_Battery(_mainWizardEngine);
                                break;
                            case QuestionTypesEnum.Multiple:
                                QueryForBase = new Query_Multiple(_mainWizardEngine);
                                break;
                            case QuestionTypesEnum.OpenEnded:
                                // New open-ended questions always hide small rows; converting an
                                // existing query to Query_Open leaves this setting alone.
                                HideRowsWithSmallValues = true;
                                QueryForBase = new Query_Open(_mainWizardEngine);
                                break;
                        }
                    }
                    else
                    {
                        // An existing query of the wrong class is rebuilt from its own skeleton
                        // with recalculation on. One of the right class is kept, so switching
                        // between Single and Quantity keeps the same Query_Regular.
                        switch (_type)
                        {
                            case QuestionTypesEnum.Single:
                            case QuestionTypesEnum.Quantity:
                                if (!(QueryForBase is Query_Regular))
                                {
                                    QueryForBase = new Query_Regular(_mainWizardEngine, QueryForBase.Skeleton, true);
                                }
                                break;
                            case QuestionTypesEnum.Battery:
                                if (!(QueryForBase is Query_Battery))
                                {
                                    QueryForBase = new Query_Battery(_mainWizardEngine, QueryForBase.Skeleton, true);
                                }
                                break;
                            case QuestionTypesEnum.Multiple:
                                if (!(QueryForBase is Query_Multiple))
                                {
                                    QueryForBase = new Query_Multiple(_mainWizardEngine, QueryForBase.Skeleton, true);
                                }
                                break;
                            case QuestionTypesEnum.OpenEnded:
                                if (!(QueryForBase is Query_Open))
                                {
                                    QueryForBase = new Query_Open(_mainWizardEngine, QueryForBase.Skeleton, true);
                                }
                                break;
                        }
                    }
                }

                #endregion query

                #region sub_models

                // Values receives the final type only after its query has been set by
                // QueryForBase.
                Values.Type = _type;

                #endregion sub_models

                RepositionRequest?.Invoke();
                // The formulas overview is shown only for Battery questions.
                Formulas.ShowOverview = Type == QuestionTypesEnum.Battery;

                NotifyPropertyChanged("Type");
                NotifyPropertyChanged("ShowQuerySelector");
                TypeChanged?.Invoke(Type);
            }
        }

        public event Action<QuestionTypesEnum> TypeChanged;

        /// <summary>
        /// Maps drop-down text to a type. "Single/Quantity" keeps Quantity if the question is
        /// Quantity already, and otherwise gives Single; for example, switching from Battery yields
        /// Single. Any unlisted text, including "----", yields Empty.
        /// </summary>
        private void QuestionType_ValueChanged(string newValue)
        {
            switch (newValue)
            {
                case Regular:
                    Type = Type == QuestionTypesEnum.Quantity ? Type : QuestionTypesEnum.Single;
                    break;
                case Battery:
                    Type = QuestionTypesEnum.Battery;
                    break;
                case Mult:
                    Type = QuestionTypesEnum.Multiple;
                    break;
                case Open:
                    Type = QuestionTypesEnum.OpenEnded;
                    break;
                default:
                    Type = QuestionTypesEnum.Empty;
                    break;
            }
        }

        public event Action RepositionRequest;

        public SmartComboField QuestionType { get; }

        /// <summary>
        /// When the question becomes current, the event fires first, then the property
        /// notification, and then any deferred recalculation runs. The flag is cleared only after
        /// Recalculate returns, so an exception there leaves it set.
        /// </summary>
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set
            {
                if (_isCurrent == value)
                {
                    return;
                }
                _isCurrent = value;
                IsCurrentChanged?.Invoke(this, value);
                NotifyPropertyChanged("IsCurrent");
                if (value && _needRecalcultionAfterRawDataChanged)
                {
                    Recalculate();
                    _needRecalcultionAfterRawDataChanged = false;
                }
            }
        }

        public event Action<Question, bool> IsCurrentChanged;

        /// <summary>
        /// Approves the aggregated status, covering every sub-status that is registered at that
        /// moment.
        /// </summary>
        public void Approve()
        {
            MainDataStatus.Approve();
        }

        #endregion UI

        #region models

        public bool ShowQuestionTypeDropDownOnLoad { get; set; }

        /// <summary>
        /// Replacing the query moves the status registration from the old query to the new one. The
        /// new query is also handed to the grids that use it.
        /// </summary>
        public Query_Base QueryForBase
        {
            get { return _queryForBase; }
            private set
            {
                if (_queryForBase != null)
                {
                    MainDataStatus.RemoveSubStatus(_queryForBase.MainDataStatus);
                }

                _queryForBase = value;

                if (_queryForBase != null)
                {
                    // A Query_Multiple is given to neither grid. A Query_Open goes only to Values,
                    // and Regular or Battery queries go to both Values and Formulas.
                    if (!(value is Query_Multiple))
                    {
                        Values.Query = (IQuery) value;
                        if (!(value is Query_Open))
                        {
                            Formulas.Query = (IQuery) value;
                        }
                    }
                    MainDataStatus.AddSubStatus(_queryForBase.MainDataStatus);
                }

                NotifyPropertyChanged("QueryForBase");
            }
        }

        public AdditionInfo AdditionInfo { get; }

        public Values Values { get; }

        public Formulas Formulas { get; }

        /// <summary>
        /// Saved in the skeleton as HideRowsIfSmall. It defaults to true for new questions and is
        /// forced on when a new open-ended query is created.
        /// </summary>
        public bool HideRowsWithSmallValues { get; set; }

        #endregion models


        #region calculation

        /// <summary>
        /// Only the query is recalculated here, and nothing happens while there is no query.
        /// </summary>
        public void Recalculate()
        {
            QueryForBase?.Recalculate();
        }

        #endregion calculation

        /// <summary>
        /// Clears warning flags on number, text, grids and query. The type drop-down and filters
        /// are not touched, so their warnings stay.
        /// </summary>
        public void SkipWarnings()
        {
            QuestionNumber.SkipWarnings();
            QuestionText.SkipWarnings();
            Values.SkipWarnings();
            Formulas.SkipWarnings();
            QueryForBase?.SkipWarnings();
        }
    }
}
