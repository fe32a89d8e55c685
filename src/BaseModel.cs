/*
 * Holds one cell's text with bold and italic flags, and provides an abstract base for wizard
 * models that keeps the engine it was built with, creates a fresh DataStatus per instance, and
 * reads language resources through that engine.
 */
using Teldetix.Ntable.Errors;

namespace Teldetix.Ntable.MainWizard
{
    public class ExcelCellStruct
    {        
        public string Text = "";
        public bool Bold;
        public bool Italic;
    }

    public abstract class BaseModel : NotifyPropertyChangedClass
    {
        protected readonly IMainWizardEngine _mainWizardEngine;
        protected volatile bool _inited;

        /// <summary>
        /// Leaves the engine null, so MainWizardEngine returns null and LangResource cannot be read
        /// on such an instance.
        /// </summary>
        protected BaseModel()
        {
            MainDataStatus = new DataStatus();
        }

        protected BaseModel(IMainWizardEngine mainWizardEngine)
        {
            MainDataStatus = new DataStatus();
            _mainWizardEngine = mainWizardEngine;
        }

        public IMainWizardEngine MainWizardEngine
        {
            get
            {
                return _mainWizardEngine;
            }
        }

        public DataStatus MainDataStatus {get; private set;}

        protected ILangResource LangResource
        {
            get { return _mainWizardEngine.LangResource; }
        }
    }
}
