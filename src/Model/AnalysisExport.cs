/*
 * Holds one grid row of a county's data: folder, file and workbook paths and names, plus a checked
 * flag and a status text. Only IsChecked and Prompt raise PropertyChanged, so a bound grid
 * refreshes on its own only when those two change; a change to any other property after binding is
 * not shown until the row is rebound.
 */
using System.ComponentModel;

namespace WpfApp1.Model
{
    /// <summary>
    /// One grid row: a county's change data, base gdb, area summary workbook and status.
    /// </summary>
    public class AnalysisExport : INotifyPropertyChanged
    {
        private bool isChecked;
        private string prompt;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so they are meant to be set before the
        /// row reaches a bound view.
        /// </summary>
        public string ParentFolder { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public string XZQDM { get; set; }
        public string ResultType { get; set; }
        public string FullName { get; set; }
        public string BGFWName { get; set; }
        public string BGFWPath { get; set; }
        public string OutputExcelPath { get; set; }
        public string JCSJPath { get; set; }
        public string JCSJName { get; set; }
        public string JCSJExcelName { get; set; }
        public string JCSJExcelPath { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            // The event is raised even when the value is unchanged, so setting the same state
            // again still notifies the view.
            set { isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        public string Prompt
        {
            get { return prompt; }
            set { prompt = value; OnPropertyChanged(nameof(Prompt)); }
        }

        private void OnPropertyChanged(string name)
        {
            // With no handler attached, the null-conditional call raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
