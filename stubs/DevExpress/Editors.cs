// Replacement for the DevExpress WPF editors, which can't be had here: a multi-select check list
// in a combo box and a check box that raises EditValueChanged, over plain WPF controls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A list of check boxes in a combo box. SelectedItems holds the checked items and is kept in
    /// step both ways with the boxes shown checked.
    /// </summary>
    public class ComboBoxEdit : ContentControl
    {
        private readonly ComboBox combo = new ComboBox { IsEditable = true, IsReadOnly = true };
        private IEnumerable itemsSource;
        private string displayMember;

        public ComboBoxEdit()
        {
            Content = combo;
            SelectedItems.CollectionChanged += (sender, e) => Refresh();
            combo.SelectionChanged += (sender, e) =>
            {
                // A click beside a box toggles it; the list keeps no selection of its own.
                CheckBox box = combo.SelectedItem as CheckBox;
                if (box == null)
                    return;
                combo.SelectedIndex = -1;
                box.IsChecked = box.IsChecked != true;
                Refresh();
            };
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public object StyleSettings { get; set; }

        public bool IsTextEditable
        {
            get { return !combo.IsReadOnly; }
            set { combo.IsReadOnly = !value; }
        }

        public string DisplayMember
        {
            get { return displayMember; }
            set { displayMember = value; Rebuild(); }
        }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; Rebuild(); }
        }

        private void Rebuild()
        {
            combo.Items.Clear();
            foreach (object item in itemsSource ?? new object[0])
            {
                CheckBox box = new CheckBox { Content = TextOf(item), Tag = item };
                box.Checked += (sender, e) => { if (!SelectedItems.Contains(item)) SelectedItems.Add(item); };
                box.Unchecked += (sender, e) => SelectedItems.Remove(item);
                combo.Items.Add(box);
            }
            Refresh();
        }

        private void Refresh()
        {
            foreach (CheckBox box in combo.Items)
                box.IsChecked = SelectedItems.Contains(box.Tag);
            combo.Text = string.Join(", ", SelectedItems.Select(TextOf));
        }

        private string TextOf(object item)
        {
            object value = string.IsNullOrEmpty(displayMember) ? item : item.GetType().GetProperty(displayMember)?.GetValue(item);
            return value?.ToString();
        }
    }

    public class CheckedComboBoxStyleSettings
    {
    }

    public class CheckEditSettings
    {
    }

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    /// <summary>A check box that raises EditValueChanged whenever its state changes.</summary>
    public class CheckEdit : CheckBox
    {
        public event EditValueChangedEventHandler EditValueChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }

        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            base.OnIndeterminate(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }
    }
}
