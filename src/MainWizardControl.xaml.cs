/*
 * Shows and edits a list of questions through a QuestionsContainer, which Init builds from an
 * IMainWizardEngine and sets as the DataContext. Button, menu and public entry points send their
 * work to that container or to the engine, and most of it runs through
 * AddIn.ExecIfPossibleSafeNoMessages. Import actions go through ImportHelper. It may first ask the
 * user to select source data, and it catches SourceTypeIsNotSelectedException so it can offer to
 * open the source settings. Engine events keep the window title and the missing valid column
 * notice up to date. Init must run before any handler that reads QuestionsContainer.
 */
using System;
using System.Linq;
using System.Windows;
using Teldetix.Controls;
using Teldetix.Ntable.Errors;
using Teldetix.Utils;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// Логика взаимодействия для MainWizardControl.xaml
    /// </summary>
    public partial class MainWizardControl
    {
        /// <summary>
        /// Set by Init, and replaced on each later call; its event handlers are moved from the old
        /// engine to the new one.
        /// </summary>
        private IMainWizardEngine _mainWizardEngine;

        public MainWizardControl()
        {
            InitializeComponent();

            // The insert menu opens above AnchorGrid instead of relative to the button;
            // MenuButton_Click sets the same placement again before it opens the menu.
            ButtonInsertIntoTable.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            ButtonInsertIntoTable.ContextMenu.PlacementTarget = AnchorGrid;
        }

        public MainWizardControl(string workbookName)
        {
            InitializeComponent();

            ButtonInsertIntoTable.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            ButtonInsertIntoTable.ContextMenu.PlacementTarget = AnchorGrid;

            // The workbook name goes into the title only when IsOffice1316 is false;
            // MainWizardEngine_WorkbookNameChanged checks the same flag.
            if (!AddIn.App.IsOffice1316)
            {
                Title = $"Questions | {workbookName}";
            }
        }

        public void Init(IMainWizardEngine mainWizardEngine)
        {
            // Detaching from the previous engine stops a repeated Init from leaving handlers on an
            // old engine that would still update this control.
            if (_mainWizardEngine != null)
            {
                _mainWizardEngine.RawDataChanged -= CheckValidColumn;
                _mainWizardEngine.WorkbookNameChanged -= MainWizardEngine_WorkbookNameChanged;
            }

            _mainWizardEngine = mainWizardEngine;
            _mainWizardEngine.WorkbookNameChanged += MainWizardEngine_WorkbookNameChanged;
            // The current foreground window is saved and the desktop window is made foreground
            // while the container is built; the saved window is then restored.
            var foreground = WinApi.GetForegroundWindow();
            WinApi.SetForegroundWindow(WinApi.GetDesktopWindow());
            DataContext = new QuestionsContainer(mainWizardEngine);
            WinApi.SetForegroundWindow(foreground);

            _mainWizardEngine.RawDataChanged += CheckValidColumn;
            // The subscription only reacts to later raises, so one direct call sets the notice to
            // match the current state of the engine.
            CheckValidColumn();

            // The loading dialog is hidden only after every step above succeeds; if one throws, it
            // stays visible.
            LoadingDialog.Visibility = Visibility.Hidden;
        }

        private void MainWizardEngine_WorkbookNameChanged()
        {
            if (AddIn.App.IsOffice1316)
            {
                return;
            }

            var title = $"Questions | {_mainWizardEngine.WorkbookName}";
            SetTitle(title);
        }

        /// <summary>
        /// A direct cast of DataContext, so the handlers below depend on Init having assigned a
        /// QuestionsContainer.
        /// </summary>
        private QuestionsContainer QuestionsContainer => (QuestionsContainer)DataContext;

        protected override OverlayMessageBox OverlayMessageBox => OverlayMessageBoxImpl;

        /// <summary>
        /// Hidden (visible false) sets DoNotSendRawDataColumnsChanged to true. The null check makes
        /// visibility changes before Init do nothing.
        /// </summary>
        private void OnVisibilityChanged(bool visible)
        {
            if (_mainWizardEngine != null)
                AddIn.ExecIfPossibleSafeNoMessages(() => { _mainWizardEngine.DoNotSendRawDataColumnsChanged = !visible; });
        }

        private void ButtonCreateManually_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                               {
                                                   QuestionsContainer.Add(null, true, true);
                                                   QuestionsContainer.Save();
                                               });
        }

        private void ButtonCopyQuestion_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(QuestionsContainer.Copy);
        }

        private void ButtonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(QuestionsContainer.MoveUp);
        }

        private void ButtonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(QuestionsContainer.MoveDown);
        }

        /// <summary>
        /// The single CurrentQuestion takes priority over SelectedQuestions. Blank captions are
        /// dropped, so if two selected questions have the captions "Q1" and " ", the message ends
        /// with an empty line and then only "Q1". If both are null, caption and message stay null.
        /// Remove is handed to the box and not called here.
        /// </summary>
        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(
                () =>
                {
                    string message = null;
                    string caption = null;

                    if (QuestionsContainer.CurrentQuestion != null)
                    {
                        message = "Are you sure you want to delete the selected question?";
                        caption = "Delete question?";

                        var questionCaption = QuestionsContainer.CurrentQuestion.QuestionCaption;

                        if (!string.IsNullOrWhiteSpace(questionCaption))
                        {
                            message += Environment.NewLine + Environment.NewLine + questionCaption;
                        }
                    }
                    else if (QuestionsContainer.SelectedQuestions != null)
                    {
                        message = "Are you sure you want to delete the selected questions?";
                        caption = "Delete questions?";
                        var captions = QuestionsContainer.SelectedQuestions.Select(q => q.QuestionCaption)
                                                         .Where(q => !string.IsNullOrWhiteSpace(q)).ToArray();

                        if (captions.Any())
                        {
                            message += Environment.NewLine + Environment.NewLine;
                            message += string.Join(Environment.NewLine, captions);
                        }
                    }
                    OverlayMessageBox.ShowMessageOKCancel(this, caption, message, QuestionsContainer.Remove);
                });
        }

        private void ButtonCreateFromSource_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() => { ImportHelper(QuestionsContainer.Import); });
        }

        private void ButtonReImport_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() => { ImportHelper(QuestionsContainer.ReImport); });
        }

        /// <summary>
        /// Wraps the import so that a missing source type becomes a prompt that offers
        /// OpenSourceSettings instead of an exception.
        /// </summary>
        private void ImportHelper(Action action)
        {
            var actionInternal = new Action(
                () =>
                {
                    try
                    {
                        action();
                    }
                    catch (SourceTypeIsNotSelectedException)
                    {
                        var openSourceSettings = new Action(_mainWizardEngine.OpenSourceSettings);

                        var message = "To be able to create the questions using a Source worksheet, you need to first define the format of the codebook/data map. Without specifying a source format, only manual creation of questions will be possible." +
                                      Environment.NewLine + Environment.NewLine + "Would you like to define the source format now?";

                        OverlayMessageBox.ShowMessageOKCancel(
                                                              this,
                                                              "No Source format selected",
                                                              message,
                                                              openSourceSettings);
                    }
                });

            // For an active project workbook whose current table is not the source, this jumps to
            // the source and defers the import to the message box; in all other cases it runs at
            // once.
            if (_mainWizardEngine.IsActiveWorkbookProject && !_mainWizardEngine.CurrentTableIsSource)
            {
                _mainWizardEngine.JumpToSourceIfCurrentProjectIsActive();
                OverlayMessageBox.ShowMessageOKCancel(this, "Select source data", "Please select the data range you’d like to transform into a new question and either click ОК or press F3 again.", actionInternal);
                return;
            }

            actionInternal();
        }

        private void ButtonSkipWarnings_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(QuestionsContainer.SkipWarnings);
        }

        /// <summary>
        /// Public entry that does nothing while an overlay is visible. It does not go through
        /// ExecIfPossibleSafeNoMessages, so exceptions other than SourceTypeIsNotSelectedException
        /// reach the caller.
        /// </summary>
        public void AddQuestionFromSource()
        {
            if (!ContainsVisibleOverlay)
            {
                ImportHelper(QuestionsContainer.Import);
            }
        }

        /// <summary>
        /// Same steps as ButtonCreateManually_Click, but skipped while an overlay is visible and
        /// not wrapped in ExecIfPossibleSafeNoMessages.
        /// </summary>
        public void AddQuestionManually()
        {
            if (!ContainsVisibleOverlay)
            {
                QuestionsContainer.Add(null, true, true);
                QuestionsContainer.Save();
            }
        }

        private void NoValidColumnMessageBox_OkPressed()
        {
            AddIn.ExecIfPossibleSafeNoMessages(_mainWizardEngine.CreateValidColumn);
        }

        private void CheckValidColumn()
        {
            // Runs on every RawDataChanged and once in Init; HasValidColumn false shows the
            // notice, whose OK calls CreateValidColumn.
            NoValidColumnMessageBox.Visibility = _mainWizardEngine.HasValidColumn ? Visibility.Hidden : Visibility.Visible;
        }

        private void QuestionsContainerControl_RightIndentChanged(double indent)
        {
            // Aligns the select-all checkbox with the list's right edge. With indent 30 and
            // OperationsGrid at x = 10 in this control, the right margin becomes 30 - 10 + 2 = 22.
            var leftIndentAmount = OperationsGrid.TranslatePoint(new Point(0, 0), this).X;
            CheckBoxSelectAll.Margin = new Thickness(6, 0, indent - leftIndentAmount + 2, 0);
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // A click on the arrow part only opens the insert menu. A click elsewhere runs the
            // default action, approve all and insert at the end, the same as
            // MenuItemInsertIntoTable_End_Click.
            if (ArrowStackPanel.IsMouseOver)
            {
                ButtonInsertIntoTable.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                ButtonInsertIntoTable.ContextMenu.PlacementTarget = AnchorGrid;
                ButtonInsertIntoTable.ContextMenu.IsOpen = true;
                return;
            }
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                               {
                                                   QuestionsContainer.ApproveAll();
                                                   QuestionsContainer.InsertIntoTable_End();
                                               });
        }

        private void MenuItemInsertIntoTable_End_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                               {
                                                   // All questions are approved before the insert at
                                                   // the end of the table.
                                                   QuestionsContainer.ApproveAll();
                                                   QuestionsContainer.InsertIntoTable_End();
                                               });
        }

        private void MenuItemInsertIntoTable_CurrentSelection_Click(object sender, RoutedEventArgs e)
        {
            AddIn.ExecIfPossibleSafeNoMessages(() =>
                                               {
                                                   // Same approval step, but the insert goes to the
                                                   // current selection.
                                                   QuestionsContainer.ApproveAll();
                                                   QuestionsContainer.InsertIntoTable_CurrentSelection();
                                               });
        }
    }
}
