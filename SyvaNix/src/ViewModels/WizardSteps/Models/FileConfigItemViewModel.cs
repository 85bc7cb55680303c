/*
 * A bindable entry describing one source file for import: table name, file name, whether to import
 * it (on by default) and multi-file details. Each setter goes through SetProperty, so
 * notifications fire only on a real change.
 */
using SyvaNix.ViewModels.Base;

namespace SyvaNix.ViewModels.WizardSteps.Models
{
    public class FileConfigItemViewModel : ViewModelBase
    {
        private bool _isToImport = true;
        public bool IsToImport
        {
            get => _isToImport;
            set => SetProperty(ref _isToImport, value);
        }

        private string _tableName;
        public string TableName
        {
            get => _tableName;
            set => SetProperty(ref _tableName, value);
        }

        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        private bool _isMultiFile;
        public bool IsMultiFile
        {
            get => _isMultiFile;
            set => SetProperty(ref _isMultiFile, value);
        }

        private int _multiFileCount;
        public int MultiFileCount
        {
            get => _multiFileCount;
            set => SetProperty(ref _multiFileCount, value);
        }
    }
}
