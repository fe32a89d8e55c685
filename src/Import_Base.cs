/*
 * Abstract base for importers that stores the wizard engine, reads the source as part of
 * construction, and provides a helper that trims blank rows from a row list.
 */
using System.Collections.Generic;
using System.Linq;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    public abstract class Import_Base : IImport
    {
        protected readonly IMainWizardEngine _mainWizardEngine;

        public abstract QuestionSkeleton[] Import(QuestionSkeleton skeleton = null);

        protected Import_Base(IMainWizardEngine mainWizardEngine)
        {
            _mainWizardEngine = mainWizardEngine;
            // Read runs from the base constructor, before any derived constructor body, so fields
            // assigned in that body are not yet set while it runs.
            Read();
        }
        protected ILangResource LangResource
        {
            get { return _mainWizardEngine.LangResource; }
        }

        protected abstract void Read();

        internal static List<System.Tuple<int, string[]>> TrimEmptyRowsFromStartAndEnd(List<System.Tuple<int, string[]>> rows)
        {
            System.Func<string[], bool> isEmptyRow = row => row.All(c => c.IsNullOrWhiteSpace());
            while (rows.Count > 0 && isEmptyRow(rows[0].Item2))
            {
                rows.RemoveAt(0);
            }
            // Works on the list in place and returns that list. Since leading blank rows are
            // already gone, [blank, A, blank, blank] ends as [A].
            for (int i = rows.Count - 1; i > 0 && isEmptyRow(rows[i].Item2); i--)
            {
                rows.RemoveAt(i);
            }
            return rows;
        }
    }
}
