// Stands in for the spreadsheet host's settings: the codebook (source) format and its parameters,
// the import marking, the table settings (overcode symbol, codes never overcoded) and the
// language texts, all plain settable properties.
using System;
using System.Collections.Generic;
using System.Drawing;
using Teldetix.Contracts.Questions;
using Teldetix.Ntable.MainWizard;

namespace Teldetix.Host
{
    public class HostSettings : ISourceSettings, ITableSettings, ILangResource
    {
        private string _filter = "Filter";
        private string _note = "Note";

        public event Action Changed;

        public OriginFormat SourceFormat
        {
            get; set;
        }

        /// <summary>
        /// Parameters per source format, for example column letters by key. A format with no entry
        /// gets an empty dictionary.
        /// </summary>
        public Dictionary<OriginFormat, Dictionary<string, string>> ImportTypeParams
        {
            get;
        } = new Dictionary<OriginFormat, Dictionary<string, string>>();

        public Color ImportMarkingFontColor
        {
            get; set;
        } = Color.DarkGreen;

        public Color ImportMarkingBackgroundColor
        {
            get; set;
        } = Color.LightGreen;

        public Color ImportMarkingBorderColor
        {
            get; set;
        } = Color.Green;

        public bool ImportMarkingIsFontColorEnabled
        {
            get; set;
        }

        public bool ImportMarkingIsBackgroundColorEnabled
        {
            get; set;
        } = true;

        public bool ImportMarkingIsBorderColorEnabled
        {
            get; set;
        }

        public char OvercodeSymbol
        {
            get; set;
        } = '*';

        public IEnumerable<int> CodesNotOvercode
        {
            get; set;
        } = new List<int>();

        /// <summary>
        /// Spaces that one indent level of a cell becomes.
        /// </summary>
        public int SpacesPerIndent
        {
            get; set;
        } = 2;

        public string Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                Changed?.Invoke();
            }
        }

        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                Changed?.Invoke();
            }
        }

        public OriginFormat GetSelectedImportType()
        {
            return SourceFormat;
        }

        public Dictionary<string, string> GetImportTypeParams(OriginFormat format)
        {
            return ImportTypeParams.TryGetValue(format, out var parameters) ? parameters : new Dictionary<string, string>();
        }
    }
}
