/*
 * Shares one list of suggested values among the Info combo fields of all AdditionInfoItem objects
 * built for the same engine. Each item writes its current text into a static per-engine Dict keyed
 * by the item. The Dict's List merges two localized defaults with every stored value, and a static
 * event pushes the new list to each item of that engine. A language change raises the same event,
 * so the defaults follow the current language. Remove detaches the item's handlers before asking
 * its owner to drop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teldetix.Ntable.MainWizard {
    internal class AdditionInfoItem : BaseModel {
        public AdditionInfoItem(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine) {
            Info = new SmartComboField();

            DictionaryChanged += OnDictionaryChanged;
			
	        // The Dict and its language-change subscription are created only for the first item of
	        // an engine; later items reuse them.
	        if (!_dictionary.ContainsKey(mainWizardEngine)) {
				var dict = new Dict(mainWizardEngine);
				_dictionary[mainWizardEngine] = dict;

		        LangResource.Changed += () => DictionaryChanged?.Invoke(mainWizardEngine, dict.List);
	        }

			Info.PossibleValues = _dictionary[mainWizardEngine].List;

            Info.ValueChanged += Info_ValueChanged;
        }

		private void Info_ValueChanged(string val) { SetDictionary(_mainWizardEngine, this, val); }

        public void AddNewItemAfterThis() { AddItemAfterThisRequest?.Invoke(this); }

        public event Action<AdditionInfoItem> AddItemAfterThisRequest;

        public void Remove() {
            Info.ValueChanged -= Info_ValueChanged;
            DictionaryChanged -= OnDictionaryChanged;
            RemoveThisItemRequest?.Invoke(this);
        }

        public event Action<AdditionInfoItem> RemoveThisItemRequest;

        private bool _canBeRemoved = true;

        public bool CanBeRemoved {
            get { return _canBeRemoved; }
            set {
                _canBeRemoved = value;
                NotifyPropertyChanged(nameof(CanBeRemoved));
            }
        }

        public SmartComboField Info { get; }

		#region Dictionary management static

		/// <summary>
		/// Keyed by engine so that separate wizards keep separate suggestion lists; nothing in this
		/// class removes an entry.
		/// </summary>
		private static readonly Dictionary<IMainWizardEngine, Dict> _dictionary = new Dictionary<IMainWizardEngine, Dict>();

		private static event Action<IMainWizardEngine, string[]> DictionaryChanged;

		/// <summary>
		/// The event is static and reaches items of every engine, so each item ignores lists meant
		/// for another engine.
		/// </summary>
		private void OnDictionaryChanged(IMainWizardEngine engine, string[] newList) { if (engine == _mainWizardEngine) Info.PossibleValues = newList; }

		private static void SetDictionary(IMainWizardEngine mainWizardEngine, AdditionInfoItem key, string value) {
			var dictionary = _dictionary[mainWizardEngine];
			dictionary.SetDictionary(key, value);

			DictionaryChanged?.Invoke(mainWizardEngine, dictionary.List);
		}

		private class Dict {
			private readonly IMainWizardEngine _mainWizardEngine;
			public Dict(IMainWizardEngine mainWizardEngine) { _mainWizardEngine = mainWizardEngine; }

			private readonly Dictionary<AdditionInfoItem, string> _dictionary = new Dictionary<AdditionInfoItem, string>();

			public void SetDictionary(AdditionInfoItem key, string value) { _dictionary[key] = value; }

			/// <summary>
			/// Union already drops duplicates: with values "Note" and "X" stored for two items, the
			/// list is Filter, Note, X.
			/// </summary>
			public string[] List
				=> new List<string> {_mainWizardEngine.LangResource.Filter, _mainWizardEngine.LangResource.Note}.Union(_dictionary.Values).Distinct().ToArray();
		}

		#endregion
	}
}
