/*
 * Chooses an importer from the selected source format, runs it with the optional skeleton and
 * returns its result. With background marking enabled, the imported raw data is marked in the
 * tabulation.
 */
using System.Linq;
using Teldetix.Ntable.Errors;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    class Imports : BaseModel
    {
        public Imports(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
        }

        public QuestionSkeleton[] Import(QuestionSkeleton skeleton = null)
        {
            IImport import;
            switch (_mainWizardEngine.SourceSettings.GetSelectedImportType())
            {
                case OriginFormat.CONFIRM:
                    import = new Import_CONFIRM(_mainWizardEngine);
                    break;
                case OriginFormat.EFS:
                    import = new Import_EFS(_mainWizardEngine);
                    break;
                case OriginFormat.NTABLE:
                    import = new Import_Ntable(_mainWizardEngine);
                    break;
                // Any format other than CONFIRM, EFS or NTABLE throws
                // SourceTypeIsNotSelectedException before an import is attempted.
                default:
                    throw new SourceTypeIsNotSelectedException();

            }
            var result = import.Import(skeleton);
            // Collects the column text of every query entry in every result skeleton, where a
            // skeleton with a null Query adds nothing, and passes them with the configured
            // background colour to the tabulation.
            if (result != null && _mainWizardEngine.SourceSettings.ImportMarkingIsBackgroundColorEnabled)
                _mainWizardEngine.Tabulation.MarkImportedRawdata(result.SelectMany(s => s.Query?.Entries.Select(e => e.Column.Text) ?? new string[0]).ToArray(),
                    _mainWizardEngine.SourceSettings.ImportMarkingBackgroundColor);
            return result;
        }
    }
}
