using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Teldetix.Contracts.Questions;
using Teldetix.Host;
using Teldetix.Ntable.MainWizard;

namespace Teldetix.Example
{
    /// <summary>
    /// Plays the host's part: builds the stand-in engine over the files in data/ and hands it to the
    /// questions panel. The codebook sheet is in the QUESTION/VARIABLES/VALUES format and all of it
    /// is selected, so the panel's import takes its four questions.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            string data = Path.Combine(AppContext.BaseDirectory, "data");
            var settings = new HostSettings
            {
                SourceFormat = OriginFormat.NTABLE,
                CodesNotOvercode = new List<int> { 98, 99 }
            };
            settings.ImportTypeParams[OriginFormat.NTABLE] = new Dictionary<string, string>
            {
                ["Multiple_ValueToIgnore"] = "0",
                ["Multiple_ValueToCount"] = "1"
            };

            var engine = HostEngine.FromCsvFiles(Path.Combine(data, "rawdata.csv"), Path.Combine(data, "codebook.csv"), settings);

            var panel = new MainWizardControl(engine.WorkbookName);
            panel.Init(engine);
            Title = panel.Title;
            panel.TitleChanged += title => Title = title;
            Content = panel;
        }
    }
}
