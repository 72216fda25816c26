/*
 * Static WPF helpers that fix the thread and UI culture to Italian, search a visual tree
 * depth-first for a descendant of a given type, wrap the Win32 open-file dialog, and support
 * drag-and-drop in items controls. For dropping, HasVerticalOrientation reads the layout direction
 * of the panel that holds an item container, IsInFirstHalf uses it to decide whether a point falls
 * before or after that item, and IsMovementBigEnough applies the system drag threshold.
 * InsertDataInItemsControl and RemoveDataFromItemsControl edit either Items or the ItemsSource
 * collection, whichever the control uses.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DRAROTEC.Windows
{
    #region WindowsUtility
    public static class WindowsUtility
    {
        /// <summary>
        /// Always uses the it-IT culture; the parameter only decides whether the user's Windows
        /// overrides of that culture apply. WPF elements format bound dates and numbers by their
        /// Language property, which defaults to en-US regardless of CurrentCulture, so the default
        /// of FrameworkElement.LanguageProperty is overridden to match. Metadata for a type can be
        /// overridden only once, so a second call throws; call this once at startup.
        /// </summary>
        public static void SetCurrentCulture(bool bUserSettingsOverrideDefaultCultureSettings = true)
        {
            CultureInfo ci = new CultureInfo("it-IT", bUserSettingsOverrideDefaultCultureSettings);
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;

            // Adesso setto la lingua/cultura dell'applicazione per la visualizzazione della
            // formattazione della data e ora nella user interface:
            string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            XmlLanguage xmlLanguage = XmlLanguage.GetLanguage(cultureName);
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(xmlLanguage);
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), metadata);
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested, then its whole subtree, before the
        /// next sibling, and the first match wins. depObj itself is never tested; null input or no
        /// match returns null.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                T result = (child as T) ?? WindowsUtility.GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Shows the dialog modally over ParentWnd; bRes is true only when the user confirms,
        /// because ShowDialog returns a nullable bool. On cancel the result is an empty array,
        /// never null. Filter takes "description|pattern" pairs, and FilterIndex counts from 1.
        /// </summary>
        public static String[] OpenFileDialog(Window ParentWnd, String sTitle, String sFilter, int iFilterIndex, out bool bRes, bool bRestoreDir = true, bool bMultiSel = true, bool bCheckFileExists = true, bool bCheckPathExists = true)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.RestoreDirectory = bRestoreDir;
            openFileDlg.Title = sTitle;
            openFileDlg.Multiselect = bMultiSel;
            openFileDlg.Filter = sFilter;
            openFileDlg.FilterIndex = iFilterIndex;
            openFileDlg.CheckFileExists = bCheckFileExists;
            openFileDlg.CheckPathExists = bCheckPathExists;
            bRes = openFileDlg.ShowDialog(ParentWnd) == true;
            return bRes == true ? openFileDlg.FileNames : new String[0];
        }

        // to find the orientation of container that holds the given item
        public static bool HasVerticalOrientation(FrameworkElement itemContainer)
        {
            // Defaults to vertical when there is no container or its parent panel is neither a
            // StackPanel nor a WrapPanel; a VirtualizingStackPanel does not derive from
            // StackPanel, so it also reports vertical.
            bool hasVerticalOrientation = true;

            // to get the panel that holds the container/item
            if (itemContainer != null)
            {
                // get the parent of the container (StackPanel/WrapPanel)
                var itemsHost = VisualTreeHelper.GetParent(itemContainer) as Panel;

                // for StackPanel, check it's orientation and set the flag
                StackPanel stackPanel = itemsHost as StackPanel;
                if (stackPanel != null)
                {
                    hasVerticalOrientation = stackPanel.Orientation == Orientation.Vertical;
                }
                else
                {
                    // for WrapPanel, check it's orientation and set the flag
                    WrapPanel wrapPanel = itemsHost as WrapPanel;
                    if (wrapPanel != null)
                    {
                        hasVerticalOrientation = wrapPanel.Orientation == Orientation.Vertical;
                    }
                }
            }

            // orientation of ListBox is Vertical
            return hasVerticalOrientation;
        }

        // to insert the specified data at the given position in the given items control
        public static void InsertDataInItemsControl(ItemsControl itemsControl, object DataToInsert, int insertionIndex)
        {
            // A null item is ignored. With no ItemsSource the item goes into Items directly. With
            // an IList source, data that itself implements IList<T>, such as an array or list of
            // dragged items, is spread out in order: inserting [a, b] at 2 puts a at 2 and b at 3.
            // Other sources that implement IList<T> are reached through reflection; if no path
            // applies, nothing happens.
            if (DataToInsert != null)
            {
                IEnumerable sourceCollection = itemsControl.ItemsSource;
                if (sourceCollection == null)
                {
                    itemsControl.Items.Insert(insertionIndex, DataToInsert);
                }
                else if (sourceCollection is IList)
                {
                    Type dataToInsertType = DataToInsert.GetType();
                    Type listInterfaceOfDataType = dataToInsertType.GetInterface("IList`1");
                    if (listInterfaceOfDataType != null)
                    {
                        List<object> lstObjToInsert;
                        if (DataToInsert is List<object>)
                            lstObjToInsert = DataToInsert as List<object>;
                        else                           
                            lstObjToInsert = (DataToInsert as IEnumerable).Cast<object>().ToList();

                        foreach (var objToInsert in lstObjToInsert)
                        {                            
                            (sourceCollection as IList).Insert(insertionIndex, objToInsert);
                            // Advancing the index keeps the inserted elements in their original
                            // order.
                            insertionIndex++;
                        }
                    }
                    else
                    {
                        (sourceCollection as IList).Insert(insertionIndex, DataToInsert);
                    }                   
                }
                else
                {
                    // there may be other types of source collection as well
                    Type sourceCollectionType = sourceCollection.GetType();
                    Type listInterfaceOfSourceCollection = sourceCollectionType.GetInterface("IList`1");
                    if (listInterfaceOfSourceCollection != null)
                    {
                        sourceCollectionType.GetMethod("Insert").Invoke(sourceCollection, new object[] { insertionIndex, DataToInsert });
                    }
                }
            }
        }

        // to delete the specified data fom the given items control
#pragma warning disable
        public static int RemoveDataFromItemsControl(ItemsControl itemsControl, object DataToRemove)
#pragma warning restore
        {
            // Returns the index from the last lookup: for a single item, where it was removed or
            // -1; for a list of items, the last element's index, so -1 if that one was absent even
            // when earlier ones were removed. Example: removing [x, z] from source [x, y, z]
            // removes x at 0, leaving [y, z], then z at 1, and returns 1. An empty list or null
            // data returns -1.
            int iFoundIndex = -1;
            if (DataToRemove != null)
            {
                IEnumerable sourceCollection = itemsControl.ItemsSource;
                if (sourceCollection == null)
                {
                    iFoundIndex = itemsControl.Items.IndexOf(DataToRemove);
                    if (iFoundIndex != -1)
                    {
                        itemsControl.Items.RemoveAt(iFoundIndex);
                    }
                }
                else if (sourceCollection is IList)
                {
                    Type dataToRemoveType = DataToRemove.GetType();
                    Type listInterfaceOfDataType = dataToRemoveType.GetInterface("IList`1");
                    if (listInterfaceOfDataType != null)
                    {
                        List<object> lstObjToRemove;
                        if (DataToRemove is List<object>)
                            lstObjToRemove = DataToRemove as List<object>;
                        else
                            lstObjToRemove = (DataToRemove as IEnumerable).Cast<object>().ToList();

                        int iEndListSubRemove = -1;
                        while (++iEndListSubRemove < lstObjToRemove.Count)
                        {
                            object objSubItemToRemove = lstObjToRemove[iEndListSubRemove];
                            // Each element is looked up again after earlier removals, so shifted
                            // indices do not matter. Indices come from the source list itself, not
                            // from the Items view, which may be sorted or filtered.
                            iFoundIndex = (sourceCollection as IList).IndexOf(objSubItemToRemove);
                            if (iFoundIndex != -1)
                            {
                                (sourceCollection as IList).RemoveAt(iFoundIndex);
                            }
                        }                        
                    }
                    else
                    {
                        iFoundIndex = (sourceCollection as IList).IndexOf(DataToRemove);
                        if (iFoundIndex != -1)
                        {
                            (sourceCollection as IList).RemoveAt(iFoundIndex);
                        }
                    }
                }
                else
                {
                    // there may be other types of source collection as well
                    Type sourceCollectionType = sourceCollection.GetType();
                    Type listInterfaceOfSourceCollection = sourceCollectionType.GetInterface("IList`1");
                    if (listInterfaceOfSourceCollection != null)
                    {
                        iFoundIndex = (int)listInterfaceOfSourceCollection.GetMethod("IndexOf").Invoke(sourceCollection, new object[] { DataToRemove });
                        if (iFoundIndex != -1)
                        {
                            sourceCollectionType.GetMethod("RemoveAt").Invoke(sourceCollection, new object[] { iFoundIndex });
                        }
                    }
                }
            }
            return iFoundIndex;
        }

        // to check if the given clicked point is at first half 
        // of the given height or width of an item,
        public static bool IsInFirstHalf(FrameworkElement container, Point clickedPoint, bool hasVerticalOrientation)
        {
            // depending on the orientation of the ListBox
            if (hasVerticalOrientation)
                return clickedPoint.Y < container.ActualHeight / 2;
            else
                return clickedPoint.X < container.ActualWidth / 2;
        }

        //to check for the minimum distance that must be moved before a drag operation starts
        public static bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            // Either axis alone reaching its system minimum drag distance is enough; absolute
            // differences make movement in any direction count.
            return (Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance);
        }
    }
    #endregion
}
