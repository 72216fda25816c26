// Stand-in for the Xceed WPF data grid (not served by any package registry here): the members
// that DRAROTEC.Windows calls, with rows as DataRow containers and the columns' user settings
// saved to and loaded from a SettingsRepository. It draws no cells, so a column has no fitted
// width.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.DataGrid.Settings;

namespace Xceed.Wpf.DataGrid
{
    [Flags]
    public enum UserSettings
    {
        None = 0,
        ColumnWidths = 1,
        ColumnVisibilities = 2,
        ColumnPositions = 4,
        All = ColumnWidths | ColumnVisibilities | ColumnPositions
    }

    public class ColumnBase : DependencyObject
    {
        public string FieldName { get; set; }
        public double Width { get; set; }
        public bool Visible { get; set; } = true;
        public int VisiblePosition { get; set; }

        /// <summary>The width that fits the column's cells; -1, since the stand-in draws none.</summary>
        public double GetFittedWidth()
        {
            return -1;
        }
    }

    public class DataRow : ContentControl
    {
    }

    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IList list) : base(list)
        {
        }
    }

    public class DataGridControl : ItemsControl
    {
        /// <summary>
        /// Nothing in this stub selects rows, so this list holds only what callers add, unlike
        /// Xceed's grid, where it follows the user's selection.
        /// </summary>
        public IList SelectedItems { get; } = new ObservableCollection<object>();
        public ObservableCollection<ColumnBase> Columns { get; } = new ObservableCollection<ColumnBase>();

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRow;
        }

        public DependencyObject GetContainerFromItem(object item)
        {
            return ItemContainerGenerator.ContainerFromItem(item);
        }

        public void SaveUserSettings(SettingsRepository settingsRepository, UserSettings settings)
        {
            settingsRepository.Columns.Clear();
            foreach (ColumnBase column in Columns)
            {
                var saved = new ColumnSettings { FieldName = column.FieldName };
                if (settings.HasFlag(UserSettings.ColumnWidths)) saved.Width = column.Width;
                if (settings.HasFlag(UserSettings.ColumnVisibilities)) saved.Visible = column.Visible;
                if (settings.HasFlag(UserSettings.ColumnPositions)) saved.VisiblePosition = column.VisiblePosition;
                settingsRepository.Columns.Add(saved);
            }
        }

        public void LoadUserSettings(SettingsRepository settingsRepository, UserSettings settings)
        {
            foreach (ColumnSettings saved in settingsRepository.Columns)
            {
                ColumnBase column = Columns.FirstOrDefault(c => c.FieldName == saved.FieldName);
                if (column == null)
                    continue;
                if (settings.HasFlag(UserSettings.ColumnWidths) && saved.Width.HasValue) column.Width = saved.Width.Value;
                if (settings.HasFlag(UserSettings.ColumnVisibilities) && saved.Visible.HasValue) column.Visible = saved.Visible.Value;
                if (settings.HasFlag(UserSettings.ColumnPositions) && saved.VisiblePosition.HasValue) column.VisiblePosition = saved.VisiblePosition.Value;
            }
        }
    }
}

namespace Xceed.Wpf.DataGrid.Settings
{
    public class ColumnSettings
    {
        public string FieldName { get; set; }
        public double? Width { get; set; }
        public bool? Visible { get; set; }
        public int? VisiblePosition { get; set; }
    }

    public class SettingsRepository
    {
        public List<ColumnSettings> Columns { get; set; } = new List<ColumnSettings>();
    }
}
