/*
 * Holds the ordered list of wizard questions and runs the commands on it: add, copy, move, remove,
 * import, re-import, save, restore and insertion into the table. A question is either the single
 * current one or part of a multi-selection; setting CurrentQuestion clears the selection and
 * selecting a question clears the current one, so each command checks the current question first
 * and the selection second. Every question in the list has five handlers attached, and they are
 * detached whenever it leaves the list. _skipNotifyAll suppresses the bulk property notifications
 * during batch edits, and each batch ends with one NotifyAll. CheckNumberUniq re-flags duplicate
 * question numbers after list or number changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using Teldetix.Contracts.Questions;
using Teldetix.Utils;

namespace Teldetix.Ntable.MainWizard {
    internal class QuestionsContainer : BaseModel {
        public QuestionsContainer(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine) {
            Questions = new ObservableCollection<Question>();
            // Any add, move, insert or remove refreshes all command states unless _skipNotifyAll
            // is set.
            Questions.CollectionChanged += (sender, e) => NotifyAll();
            
            this.Imports = new Imports(mainWizardEngine);

			mainWizardEngine.SaveQuestionsRequest += Save;

			TryToRestore();
			
            _isAuthenticated = mainWizardEngine.IsAuthenticated;
            mainWizardEngine.IsAuthenticatedChanged += isAuthenticated => IsAuthenticated = isAuthenticated;

        }

        public ObservableCollection<Question> Questions { get; }

        /// <summary>
        /// Returns null, not an empty array, when nothing is selected; callers test for null. The
        /// array follows list order.
        /// </summary>
        public Question[] SelectedQuestions => Questions.Any(q => q.IsSelected) ? Questions.Where(q => q.IsSelected).ToArray()
            : null;

        /// <summary>
        /// Marks only the given question as current, or none when value is null, and deselects
        /// everything when a question becomes current.
        /// </summary>
        public Question CurrentQuestion {
            get { return Questions.FirstOrDefault(q => q.IsCurrent); }
            private set {
                foreach (var question in Questions) { question.IsCurrent = question == value; }

                if (value != null && SelectedQuestions != null) {
                    foreach (var selectedQuestion in SelectedQuestions.ToArray()) { selectedQuestion.IsSelected = false; }
                }
                NotifyAll();

                RepositionRequest?.Invoke();
            }
        }

        /// <summary>
        /// Is -1 when no question is current.
        /// </summary>
        public int CurrentIndex => Questions.IndexOf(CurrentQuestion);

        /// <summary>
        /// With notify false, the notifications from Questions.Add and from setting the current
        /// question are skipped; the flag is reset in finally even if a step throws.
        /// </summary>
        public void Add(Question question = null, bool setCurrent = true, bool notify = true) {
            _skipNotifyAll = !notify;

            try {
                if (question == null) { question = new Question(_mainWizardEngine); }

                // The same five handlers are attached in Copy and ReImport and detached in Remove
                // and ReImport; keep all four places in step.
                question.IsCurrentChanged += OnItemIsCurrentChanged;
                question.IsSelectedChanged += OnItemIsSelectedChanged;
                question.QuestionNumber.ValueChanged += OnItemQuestionNumberChanged;
                question.RepositionRequest += Question_RepositionRequest;
                question.TypeChanged += Question_TypeChanged;

                Questions.Add(question);
                if (setCurrent) { CurrentQuestion = question; }
            }
            finally { _skipNotifyAll = false; }
        }

        /// <summary>
        /// Only these three properties depend on a question's type.
        /// </summary>
        private void Question_TypeChanged(QuestionTypesEnum newType) {
            this.NotifyPropertyChanged(nameof(CanReImport));
            this.NotifyPropertyChanged(nameof(CanSkipWarnings));
            this.NotifyPropertyChanged(nameof(CanInsertIntoTable));
        }

        private void Question_RepositionRequest() { RepositionRequest?.Invoke(); }

        public event Action RepositionRequest;

        /// <summary>
        /// With a current question, copies it directly after itself and makes the copy current.
        /// Otherwise copies a selection as a block after its last member.
        /// </summary>
        public void Copy() {
            Func<Question, int, Question> doSingleCopy = (question, indexToInsert) => {
                                                             _skipNotifyAll = true;
                                                             try {
                                                                 var newQuestion = new Question(_mainWizardEngine, question.Skeleton, recalculate: true);
                                                                 newQuestion.IsCurrentChanged  += OnItemIsCurrentChanged;
                                                                 newQuestion.IsSelectedChanged += OnItemIsSelectedChanged;
                                                                 newQuestion.QuestionNumber.ValueChanged += OnItemQuestionNumberChanged;
                                                                 newQuestion.RepositionRequest += Question_RepositionRequest;
                                                                 newQuestion.TypeChanged += Question_TypeChanged;

                                                                 newQuestion.ShowQuestionTypeDropDownOnLoad = false;

                                                                 Questions.Insert(indexToInsert, newQuestion);
                                                                 
                                                                 newQuestion.Recalculate();
                                                                 
                                                                 return newQuestion;
                                                             }
                                                             finally { _skipNotifyAll = false; }
                                                         };

            if (CurrentQuestion != null) {
                var newQuestion = doSingleCopy(CurrentQuestion, CurrentIndex + 1);
                CurrentQuestion = newQuestion;
				newQuestion.Recalculate();
            }
            else if (SelectedQuestions != null) {
                // Example: selection at indices 2 and 3 gives an insert index of 4.
                var indexToInsert = Questions.IndexOf(SelectedQuestions.Last()) + 1;

                // Inserting in reverse at a fixed index keeps the block in order: copy of 3 goes
                // to 4, then copy of 2 goes to 4, giving 2, 3, 2', 3'.
                foreach (var question in SelectedQuestions.ToArray().Reverse()) {
                    var newQuestion = doSingleCopy(question, indexToInsert);
					newQuestion.Recalculate();
				}
            }

			// A copy takes the same question number as its source, so both are flagged here.
			CheckNumberUniq();

            NotifyAll();
        }

        public void MoveUp() {
            _skipNotifyAll = true;
            try {
                if (CurrentQuestion != null) {
                    int currentIndex = Questions.IndexOf(CurrentQuestion);
                    if (currentIndex > 0) { Questions.Move(currentIndex, currentIndex - 1); }
                }
                else if (SelectedQuestions != null) {
                    // The selection is in list order, so the top item moves first: indices 2 and 3
                    // become 1 and 2. An item already at 0 stays put.
                    foreach (var question in SelectedQuestions.ToArray()) {
                        var currentIndex = Questions.IndexOf(question);
                        if (currentIndex > 0) { Questions.Move(currentIndex, currentIndex - 1); }
                    }
                }
            }
            finally { _skipNotifyAll = false; }
            NotifyAll();
        }

        public void MoveDown() {
            _skipNotifyAll = true;
            try {
                if (CurrentQuestion != null) {
                    int currentIndex = Questions.IndexOf(CurrentQuestion);
                    if (currentIndex < Questions.Count - 1) { Questions.Move(currentIndex, currentIndex + 1); }
                }
                else if (SelectedQuestions != null) {
                    // Reversed so the bottom item moves first: indices 2 and 3 become 4 and 3, and
                    // no item swaps with a selected neighbour.
                    foreach (var question in SelectedQuestions.ToArray().Reverse()) {
                        var currentIndex = Questions.IndexOf(question);
                        if (currentIndex < Questions.Count - 1) { Questions.Move(currentIndex, currentIndex + 1); }
                    }
                }
            }
            finally { _skipNotifyAll = false; }
            NotifyAll();
        }

        public void Remove() {
            _skipNotifyAll = true;
            try {
                Action<Question> doSingleDelete = question => {
                                                      question.IsCurrentChanged -= OnItemIsCurrentChanged;
                                                      question.IsSelectedChanged -= OnItemIsSelectedChanged;
                                                      question.QuestionNumber.ValueChanged -= OnItemQuestionNumberChanged;
                                                      question.RepositionRequest -= Question_RepositionRequest;
                                                      question.TypeChanged -= Question_TypeChanged;

                                                      Questions.Remove(question);
                                                  };

                // The handlers are removed so a deleted question can no longer drive this
                // container.
                if (CurrentQuestion != null) { doSingleDelete(CurrentQuestion); }
                else if (SelectedQuestions != null) { foreach (var question in SelectedQuestions.ToArray()) { doSingleDelete(question); } }
                
                CheckNumberUniq();
            }
            finally { _skipNotifyAll = false; }
            NotifyAll();
        }

        public bool CanCopy {
            get {
                if (CurrentQuestion != null) { return true; }
                var questions = SelectedQuestions;
                // Only a contiguous selection can be copied, since Copy inserts the block after
                // its last member.
                return questions != null && AreQuestionsConsecutive(questions);
            }
        }

        public bool CanRemove => CurrentQuestion != null || SelectedQuestions != null;

        public bool CanMoveUp {
            get {
                if (CurrentQuestion != null && Questions.IndexOf(CurrentQuestion) > 0) { return true; }
                var questions = SelectedQuestions;
                // Example: selection at 3 and 4 in a list of 6 allows moving up, since the first
                // is above index 0.
                return questions != null && AreQuestionsConsecutive(questions) && Questions.IndexOf(questions.First()) > 0;
            }
        }

        public bool CanMoveDown {
            get {
                if (CurrentQuestion != null && Questions.IndexOf(CurrentQuestion) < Questions.Count - 1) { return true; }
                var questions = SelectedQuestions;
                return questions != null && AreQuestionsConsecutive(questions) && Questions.IndexOf(questions.Last()) < Questions.Count - 1;
            }
        }

        public bool CanReImport => CurrentQuestion != null;
        public bool CanSkipWarnings => CurrentQuestion != null && CurrentQuestion.Type != QuestionTypesEnum.Unknown;

        /// <summary>
        /// Relies on questions being in list order, as SelectedQuestions gives them. Example:
        /// indices 1, 2, 4 fail at 4. An empty or single-item array counts as consecutive.
        /// </summary>
        private bool AreQuestionsConsecutive(Question[] questions) {
            var currentIndex = -1;
            foreach (var question in questions) {
                var newIndex = Questions.IndexOf(question);
                if (currentIndex != -1 && newIndex != currentIndex + 1) { return false; }
                currentIndex = newIndex;
            }

            return true;
        }

        private void OnItemIsCurrentChanged(Question question, bool newValue) {
            // Only a question that became current changes CurrentQuestion; losing current status
            // just refreshes the states.
            if (question != null && question.IsCurrent) { CurrentQuestion = question; }
            NotifyAll();
        }

        private void OnItemIsSelectedChanged(bool newValue) {
            // Selecting a question ends single-question mode, keeping the two modes exclusive.
            if (newValue && CurrentQuestion != null) { CurrentQuestion.IsCurrent = false; }
            NotifyAll();
        }

        private void OnItemQuestionNumberChanged(string newValue) { CheckNumberUniq(); }

        /// <summary>
        /// Clears every flag, then compares each pair. Example: numbers "1", "2", "1" flag the
        /// first and third; two empty numbers are never flagged.
        /// </summary>
        private void CheckNumberUniq() {
            foreach (var question in Questions) { question.QuestionNumber.IsIncorrect = false; }

            foreach (var question1 in Questions) {
                foreach (var question2 in Questions) {
                    if (question1 != question2 && !question1.QuestionNumber.IsEmpty && question1.QuestionNumber.Value == question2.QuestionNumber.Value) {
                        question1.QuestionNumber.IsIncorrect = true;
                        question2.QuestionNumber.IsIncorrect = true;
                    }
                }
            }
        }

        private Imports Imports { get; }
        private bool _skipNotifyAll;

        private void NotifyAll() {
            if (_skipNotifyAll) { return; }

            NotifyPropertyChanged(nameof(CanCopy));
            NotifyPropertyChanged(nameof(CanRemove));
            NotifyPropertyChanged(nameof(CanMoveUp));
            NotifyPropertyChanged(nameof(CanMoveDown));
            NotifyPropertyChanged(nameof(CanInsertIntoTable));
            NotifyPropertyChanged(nameof(CanReImport));
            NotifyPropertyChanged(nameof(CanSkipWarnings));

            NotifyPropertyChanged(nameof(CurrentIndex));
            NotifyPropertyChanged(nameof(CurrentQuestion));

            NotifyPropertyChanged(nameof(CanSelectAll));
            NotifyPropertyChanged(nameof(AllSelected));
        }

        public void ApproveAll() {
            foreach (var question in Questions) { question.Approve(); }
        }

        public void SkipWarnings() { CurrentQuestion?.SkipWarnings(); }

        /// <summary>
        /// Serializes the skeletons in list order with a data contract and passes the string to the
        /// engine, which also restores it on the next start.
        /// </summary>
        public void Save() {
            var container = new QuestionContainerSkeleton();

            foreach (var question in Questions) { container.Questions.Add(question.Skeleton); }
            var serializedSkeleton = UtilSerialization.SerializeDataContract(container);
            _mainWizardEngine.SaveQuestions(serializedSkeleton);
        }

        /// <summary>
        /// An empty saved string leaves the list empty. A skeleton that fails to load is skipped
        /// alone. A failure to deserialize adds nothing. Restored questions are not recalculated
        /// and none becomes current.
        /// </summary>
        private void TryToRestore() {
            var savedSkeleton = _mainWizardEngine.GetSavedQuestions();
            if (savedSkeleton.IsNullOrWhiteSpace()) { return; }

            try {
                var container = UtilSerialization.DeserializeDataContract<QuestionContainerSkeleton>(savedSkeleton);
                foreach (var skeleton in container.Questions) {
                    try {
                        var newItem = new Question(_mainWizardEngine, skeleton, recalculate: false) {ShowQuestionTypeDropDownOnLoad = false};
                        Add(newItem, setCurrent: false, notify: false);
                    }
                    catch {
                        // ignored
                    }
                }

                CheckNumberUniq();
                NotifyAll();
            }
            catch {
                // ignored
            }
        }

        public void Import() {
            // A null skeleton asks for a fresh import rather than a re-import.
            var newSkeletons = Imports.Import(skeleton: null);
            if (newSkeletons == null || newSkeletons.Length == 0) { return; }
            
            Question firstItem = null;

            var importType = _mainWizardEngine.SourceSettings.GetSelectedImportType();

            foreach (var skeleton in newSkeletons) {
                var newQuestion = new Question(_mainWizardEngine, skeleton, recalculate: true);

                // The type drop-down is hidden when several questions arrive, or when a
                // source-and-options import already gave a known type.
                if (newSkeletons.Length > 1 || (importType == OriginFormat.SourceAndOptions && newQuestion.Type != QuestionTypesEnum.Unknown)) { newQuestion.ShowQuestionTypeDropDownOnLoad = false; }

                if (firstItem == null) { firstItem = newQuestion; }

                Add(newQuestion, setCurrent: false, notify: true);
            }
            CheckNumberUniq();
            Save();
            // A single imported question ends up current. With several, the first is made current
            // and then cleared, leaving none current.
            if (firstItem != null) { firstItem.IsCurrent = true; 
                if(newSkeletons.Length >1)
                    firstItem.IsCurrent = false; 
            }
        }

        /// <summary>
        /// Needs a current question, as CanReImport requires; only the first returned skeleton is
        /// used.
        /// </summary>
        public void ReImport() {
            var newSkeletons = Imports.Import(CurrentQuestion.Skeleton);
            if (newSkeletons == null || newSkeletons.Length == 0 || newSkeletons[0] == null) { return; }
            var newSkeleton = newSkeletons[0];

            var newQuestion = new Question(_mainWizardEngine, newSkeleton, recalculate: true);

            // The index is read before removal so the replacement takes the old position. The old
            // question's handlers are detached, as Remove does.
            var index = CurrentIndex;
            var oldQuestion = CurrentQuestion;
            oldQuestion.IsCurrentChanged -= OnItemIsCurrentChanged;
            oldQuestion.IsSelectedChanged -= OnItemIsSelectedChanged;
            oldQuestion.QuestionNumber.ValueChanged -= OnItemQuestionNumberChanged;
            oldQuestion.RepositionRequest -= Question_RepositionRequest;
            oldQuestion.TypeChanged -= Question_TypeChanged;
            Questions.Remove(oldQuestion);

            newQuestion.ShowQuestionTypeDropDownOnLoad = false;
            newQuestion.IsCurrentChanged  += OnItemIsCurrentChanged;
            newQuestion.IsSelectedChanged += OnItemIsSelectedChanged;
            newQuestion.QuestionNumber.ValueChanged += OnItemQuestionNumberChanged;
            newQuestion.RepositionRequest += Question_RepositionRequest;
            newQuestion.TypeChanged += Question_TypeChanged;

            Questions.Insert(index, newQuestion);
            // Setting it clears any selection and requests a reposition.
            CurrentQuestion = newQuestion;
            CheckNumberUniq();
        }

        private bool _isAuthenticated;

        public bool IsAuthenticated {
            get { return _isAuthenticated; }
            private set {
                // Notifies only on an actual change.
                if (_isAuthenticated != value) {
                    _isAuthenticated = value;
                    NotifyPropertyChanged(nameof(IsAuthenticated));
                }
            }
        }

        public bool CanSelectAll => Questions.Any();

        /// <summary>
        /// Tri-state for a select-all check box: true if all are selected, false if none are or the
        /// list is empty, null if mixed.
        /// </summary>
        public bool? AllSelected {
            get {
                if (!Questions.Any()) { return false; }
                if (Questions.All(q => q.IsSelected)) { return true; }
                if (Questions.All(q => !q.IsSelected)) { return false; }
                return null;
            }
            // A null value selects and deselects nothing but still refreshes the states.
            set {
                _skipNotifyAll = true;
                try { if (value == true) { foreach (var q in Questions) { q.IsSelected = true; } } else if (value == false) { foreach (var q in Questions) { q.IsSelected = false; } } }
                finally { _skipNotifyAll = false; }

                NotifyAll();
            }
        }

        public void InsertIntoTable_End() { InsertIntoTable(false); }

        public void InsertIntoTable_CurrentSelection() { InsertIntoTable(true); }

        /// <summary>
        /// A selection takes precedence over the current question. After writing, the current
        /// question is cleared.
        /// </summary>
        private void InsertIntoTable(bool writeIntoCurrentlySelectedPosition) {
            if (!CanInsertIntoTable) { return; }

            QuestionSkeleton[] skeletons = null;
            if (SelectedQuestions?.Any() == true) { skeletons = SelectedQuestions.Select(q => q.Skeleton).ToArray(); }
            else if (CurrentQuestion != null) { skeletons = new[] {CurrentQuestion.Skeleton}; }
            else { DebugOrTrace.Fail("Error, CanInsertIntoTable, but no selected questions and no current question"); }
            
            _mainWizardEngine.WriteToExcel(writeIntoCurrentlySelectedPosition, skeletons);
            if (CurrentQuestion != null) CurrentQuestion.IsCurrent = false;
        }

        /// <summary>
        /// True when the current question has a known type, or when at least one selected question
        /// has one.
        /// </summary>
        public bool CanInsertIntoTable => (CurrentQuestion != null && CurrentQuestion.Type != QuestionTypesEnum.Unknown) || SelectedQuestions?.Any(q => q.Type != QuestionTypesEnum.Unknown) == true;
    }
}
