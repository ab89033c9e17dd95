// Replacement for the DevExpress WPF grid, which can't be had here: the rows are shown in a WPF
// DataGrid, a column per GridColumn.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    public class GridControl : ContentControl
    {
        private readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };

        public GridControl()
        {
            Content = grid;
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public TableView View { get; set; }

        public IEnumerable ItemsSource
        {
            get { return grid.ItemsSource; }
            set { grid.ItemsSource = value; }
        }

        /// <summary>Makes the DataGrid's columns once the XAML has set View and Columns.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            bool viewEditable = View == null || View.AllowEditing;
            if (View != null && View.AutoWidth)
                grid.ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);
            // Columns are turned into DataGrid columns only here, once; columns added later are
            // never shown, unlike DevExpress, which follows changes to Columns.
            foreach (GridColumn column in Columns)
            {
                bool editable = viewEditable && column.AllowEditing;
                DataGridBoundColumn shown = column.EditSettings is CheckEditSettings ? (DataGridBoundColumn)new DataGridCheckBoxColumn() : new DataGridTextColumn();
                shown.Binding = new Binding(column.FieldName) { Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                shown.Header = column.Header;
                shown.HeaderTemplate = column.HeaderTemplate;
                shown.IsReadOnly = !editable;
                if (column.Width > 0)
                    shown.Width = column.Width;
                grid.Columns.Add(shown);
            }
        }
    }

    public class TableView
    {
        public bool AutoWidth { get; set; }
        /// <summary>
        /// Ignored here, so no group panel ever shows, unlike DevExpress, whose TableView shows one
        /// unless set false.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
        public bool AllowEditing { get; set; }
    }

    public class GridColumn
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public double Width { get; set; }
        public bool AllowEditing { get; set; }
        public object EditSettings { get; set; }
    }
}
