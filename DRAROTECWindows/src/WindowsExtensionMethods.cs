/*
 * Extension methods for WPF and Xceed DataGrid code: walking the visual and logical trees, copying
 * text to the clipboard with retries, placing and sizing windows within the work area, converting
 * colors to and from "#AARRGGBB" text, editing ListBox and ComboBox contents, and saving or
 * loading grid layouts as XML. GetListBoxItem and GetParentWindow build on
 * GetVisualTreeObjectParent for their upward search. The Async variants queue work at ContextIdle
 * on a dispatcher, so it runs after pending layout and rendering. Failures to report go into a
 * caller-supplied StringBuilder alongside a false result instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DRAROTEC.Common.General;
using DRAROTEC.Windows.Properties;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;

namespace DRAROTEC.Windows
{
    #region WindowsExtensionMethods
    public static class WindowsExtensionMethods
    {
        /// <summary>
        /// Walks up the visual tree from the object itself and returns the first node whose runtime
        /// type is exactly typeToSearchFor; derived types do not match. Null input, or reaching the
        /// root without a match, returns null; an argument that is not a DependencyObject makes the
        /// cast throw.
        /// </summary>
        public static DependencyObject GetVisualTreeObjectParent(this object VisualTreeObject, Type typeToSearchFor)
        {
            DependencyObject d_o = (DependencyObject)VisualTreeObject;
            while (d_o != null && !d_o.GetType().Equals(typeToSearchFor))
            {
                d_o = VisualTreeHelper.GetParent(d_o);
            }

            if (d_o == null)
                return null;

            return d_o;
        }

        /// <summary>
        /// Logs each visual ancestor, the node included, with whether Window.GetWindow finds a
        /// window for it.
        /// </summary>
        public static void TraceVisualTreeForParentWindow(this DependencyObject node)
        {
            Trace.WriteLine("========= VISUAL TREE DI " + node.GetType().Name + " ============");
            while (node != null)
            {
                string strRes = (Window.GetWindow(node) == null) ? " non ha " : "ha ";
                Trace.WriteLine(node.GetType().Name + strRes + "window.");
                node = VisualTreeHelper.GetParent(node);
            }
        }

        /// <summary>
        /// Same trace over the logical tree; where a node has no logical parent the walk steps to
        /// its visual parent instead, and it stops when neither exists.
        /// </summary>
        public static void TraceLogicalTreeForParentWindow(this DependencyObject node)
        {
            Trace.WriteLine("========= LOGICAL TREE DI " + node.GetType().Name + " ============");
            while (node != null)
            {
                string strRes = (Window.GetWindow(node) == null) ? " non ha " : "ha ";
                Trace.WriteLine(node.GetType().Name + strRes + "window.");
                DependencyObject logicalParent = LogicalTreeHelper.GetParent(node);
                if (logicalParent == null)
                {
                    DependencyObject visualParent = VisualTreeHelper.GetParent(node);
                    if (visualParent != null)
                    {
                        node = visualParent;
                        Trace.WriteLine(node.GetType().Name + " ha visual Parent" + visualParent.GetType().Name);
                    }
                    else
                    {
                        // logicalParent is null on this branch, so the walk ends here.
                        node = logicalParent;
                    }
                }
                else
                {
                    node = logicalParent;
                }
            }
        }

        /// <summary>
        /// Returns true once the text is on the clipboard; an empty string returns false and
        /// touches neither the clipboard nor sbResMsg. A clipboard open failure is retried, five
        /// attempts in all with 200 ms pauses between them, so at most 800 ms of waiting. When
        /// attempts run out the message and a localized hint go to sbResMsg; any other COMException
        /// is reported at once, and other exception types propagate.
        /// </summary>
        public static bool ToClipboard(this String sText, StringBuilder sbResMsg)
        {
            bool bRes = false;
            if (sText.Length > 0)
            {
                int iNumRetry = 5;
                int iWait = 200;
                bool bContinue = true;
                do
                {
                    try
                    {
                        Clipboard.Clear();
                        Clipboard.SetText(sText);
                        bRes = true;
                        bContinue = false;
                    }
                    catch (COMException exComp)
                    {
                        if (GeneralUtility.IsOpenClipboardFailed(exComp))
                        {
                            if (--iNumRetry > 0)
                            {
                                Thread.Sleep(iWait);
                            }
                            else
                            {
                                sbResMsg.AppendLine(exComp.Message);
                                sbResMsg.Append(Resources.USRMSGTXT_OPEN_CLIPBOARD_FAILED_HINT);
                                bContinue = false;
                            }
                        }
                        else
                        {
                            sbResMsg.Append(exComp.Message);
                            bContinue = false;
                        }
                    }
                }
                while (bContinue);
            }
            return bRes;
        }
        /// <summary>
        /// Normal turns on SizeToContent so the restored window fits its content, Maximized sets it
        /// to Manual before the state changes, and Minimized leaves it unchanged.
        /// </summary>
        public static void SetWindowStateAsync(this Window TheWnd, WindowState wndstateNew)
        {
            TheWnd.Dispatcher.BeginInvoke((Action)delegate()
            {
                if (wndstateNew == WindowState.Normal)
                {
                    TheWnd.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                }
                else if (wndstateNew == WindowState.Maximized)
                {
                    TheWnd.SizeToContent = System.Windows.SizeToContent.Manual;
                }
                TheWnd.WindowState = wndstateNew;
            },
            System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Defers CenterOnScreen until the dispatcher is idle, so ActualWidth and ActualHeight
        /// reflect finished layout.
        /// </summary>
        public static void CenterOnScreenAsync(this Window TheWnd, double dMargin = 0)
        {
            Action<double> ActionCenterOnScreen = TheWnd.CenterOnScreen;
            TheWnd.Dispatcher.BeginInvoke(ActionCenterOnScreen, DispatcherPriority.ContextIdle, new object[] { dMargin });
        }

        /// <summary>
        /// Centers each axis independently in SystemParameters.WorkArea, then shifts by dMargin.
        /// Example: a work area 1920 wide starting at 0, a window 800 wide and a margin of 10 give
        /// Left = (1920 - 800) / 2 + 0 + 10 = 570. On an axis where the window is larger than the
        /// work area, it is placed at dMargin and shrunk to the work area minus two resize borders
        /// and two margins.
        /// </summary>
        public static void CenterOnScreen(this Window TheWnd, double dMargin = 0)
        {
            Rect rectWorkArea = SystemParameters.WorkArea;
            if (rectWorkArea.Width >= TheWnd.ActualWidth)
            {
                TheWnd.Left = (rectWorkArea.Width - TheWnd.ActualWidth) / 2 + rectWorkArea.Left;
                TheWnd.Left += dMargin;
            }
            else
            {
                TheWnd.Left = dMargin;
                TheWnd.Width = rectWorkArea.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2;
                TheWnd.Width -= (dMargin * 2);
                TheWnd.RenderSize = new Size(TheWnd.Width, TheWnd.ActualHeight);
            }

            if (rectWorkArea.Height >= TheWnd.ActualHeight)
            {
                TheWnd.Top = (rectWorkArea.Height - TheWnd.ActualHeight) / 2 + rectWorkArea.Top;
                TheWnd.Top += dMargin;
            }
            else
            {
                TheWnd.Top = dMargin;
                TheWnd.Height = rectWorkArea.Height - SystemParameters.ResizeFrameHorizontalBorderHeight * 2;
                TheWnd.Height -= (dMargin * 2);
                TheWnd.RenderSize = new Size(TheWnd.ActualWidth, TheWnd.Height);
            }
            TheWnd.UpdateLayout();
            TheWnd.InvalidateVisual();
        }

        public static void ResizeToScreenWidthAsync(this Window TheWnd, double dMargin = 0)
        {
            Action<double> ActionResizeToScreenWidth = TheWnd.ResizeToScreenWidth;
            TheWnd.Dispatcher.BeginInvoke(ActionResizeToScreenWidth, DispatcherPriority.ContextIdle, new object[] { dMargin });
        }
        /// <summary>
        /// Stretches the window across the work area and keeps its height. A window with
        /// WindowStyle.None has no resize frame to subtract. Example: width 1920, border 4 and
        /// margin 10 give Width = 1920 - 8 - 20 = 1892 and Left = 10.
        /// </summary>
        public static void ResizeToScreenWidth(this Window TheWnd, double dMargin = 0)
        {
            Rect rectWorkArea = SystemParameters.WorkArea;
            double dSlack = 0;
            if (TheWnd.WindowStyle != WindowStyle.None)
                dSlack = SystemParameters.ResizeFrameVerticalBorderWidth;
            TheWnd.Left = dMargin;
            TheWnd.Width = rectWorkArea.Width - dSlack * 2;
            TheWnd.Width -= (dMargin * 2);
            TheWnd.RenderSize = new Size(TheWnd.Width, TheWnd.ActualHeight);
            TheWnd.UpdateLayout();
            TheWnd.InvalidateVisual();
        }

        /// <summary>
        /// Alpha comes first, which is the layout ToColor parses back.
        /// </summary>
        public static String ToARGB(this SolidColorBrush ThisBrush)
        {
            if (ThisBrush == null)
            {
                throw new ArgumentNullException();
            }

            // Get hexadecimal value from color values (including Alpha).
            // e.g. #FF12AB50
            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",
                ThisBrush.Color.A,
                ThisBrush.Color.R,
                ThisBrush.Color.G,
                ThisBrush.Color.B);
        }

        /// <summary>
        /// Accepts only "#AARRGGBB"; any other length or a missing '#' yields transparent white
        /// (A=0, R=G=B=255). byte.TryParse outputs 0 for a pair that is not hex, so "#FFZZ0000"
        /// becomes A=255 with all color channels 0. A null string throws.
        /// </summary>
        public static Color ToColor(this String strARGB)
        {
            byte a = 0;
            byte r = 255;
            byte g = 255;
            byte b = 255;
            if (strARGB.Length == 9 && strARGB[0] == '#')
            {
                byte.TryParse(strARGB.Substring(1, 2), System.Globalization.NumberStyles.HexNumber, null, out a);
                byte.TryParse(strARGB.Substring(3, 2), System.Globalization.NumberStyles.HexNumber, null, out r);
                byte.TryParse(strARGB.Substring(5, 2), System.Globalization.NumberStyles.HexNumber, null, out g);
                byte.TryParse(strARGB.Substring(7, 2), System.Globalization.NumberStyles.HexNumber, null, out b);
            }

            return Color.FromArgb(a, r, g, b);
        }

        public static String ToHTMLColoredLabel(this String sText, String sColorName)
        {
            //"<label style='color:red'>cell date</label>"
            return String.Format("<label style='color:{0}'>{1}</label>",
                sColorName, sText);
        }

        /// <summary>
        /// Replaces every occurrence of each placeholder in turn; an empty placeholder is skipped
        /// because StringBuilder.Replace rejects an empty search string. The second pass runs on
        /// the result of the first, so a placeholder2 inside strTxt1ToReplace is replaced too.
        /// </summary>
        public static void SetText(this TextBlock TXTBLK, String strTxtBase, String strPlaceHolder1, String strTxt1ToReplace, String strPlaceHolder2, String strTxt2ToReplace)
        {
            StringBuilder sbTxtBlk = new StringBuilder();
            sbTxtBlk.Append(strTxtBase);
            if (strPlaceHolder1.Length > 0)
            {
                sbTxtBlk.Replace(strPlaceHolder1, strTxt1ToReplace);
            }
            if (strPlaceHolder2.Length > 0)
            {
                sbTxtBlk.Replace(strPlaceHolder2, strTxt2ToReplace);
            }
            TXTBLK.Text = sbTxtBlk.ToString();
        }

        /// <summary>
        /// The text is set in a later operation on the calling thread's dispatcher, after this
        /// method returns and the selection reset has taken effect.
        /// </summary>
        public static void UnselectItem(this ComboBox CBOX, String strNewTextValue)
        {
            CBOX.SelectedIndex = -1;

            Dispatcher.CurrentDispatcher.BeginInvoke((ThreadStart)delegate()
            {
                CBOX.Text = strNewTextValue;
            });
        }

        /// <summary>
        /// Returns the removed index, or -1 when nothing is selected or the list rejects the
        /// removal. ItemsSource must implement IList. The selection is cleared whenever something
        /// was selected, even if the removal failed.
        /// </summary>
        public static int RemoveSelectedItem(this ListBox LISTBOX)
        {
            int iIdx = LISTBOX.SelectedIndex;
            if (iIdx != -1)
            {
                try
                {
                    (LISTBOX.ItemsSource as IList).RemoveAt(iIdx);
                }
                catch (InvalidOperationException)
                {
                    iIdx = -1;
                }
                catch (ArgumentOutOfRangeException)
                {
                    iIdx = -1;
                }

                LISTBOX.UnselectAll();
            }
            return iIdx;
        }
        /// <summary>
        /// A NotSupportedException from a read-only or fixed-size list is ignored; a null Item
        /// leaves both the list and the selection untouched.
        /// </summary>
        public static void RemoveItem(this ListBox LISTBOX, object Item)
        {
            if (Item != null)
            {
                try
                {
                    (LISTBOX.ItemsSource as IList).Remove(Item);
                }
                catch (NotSupportedException)
                { }
                LISTBOX.UnselectAll();
            }
        }

        /// <summary>
        /// Maps an element inside a row, such as the source of a mouse event, to the data item of
        /// the enclosing ListBoxItem; returns null if there is no such container.
        /// </summary>
        public static object GetListBoxItem(this ListBox LISTBOX, Object VisualTreeObject)
        {
            Type typeToSearchFor = typeof(ListBoxItem);
            DependencyObject dependencyObject = VisualTreeObject.GetVisualTreeObjectParent(typeToSearchFor);

            if (dependencyObject == null)
            {
                return null;
            }
            else
            {
                object objLISTITEM = LISTBOX.ItemContainerGenerator.ItemFromContainer(dependencyObject);
                return objLISTITEM;
            }
        }

        /// <summary>
        /// Null when nothing is selected or the selected item's container has not been generated.
        /// </summary>
        public static System.Object GetSelectedListBoxItemContainer(this ListBox LISTBOX)
        {
            if (LISTBOX.SelectedIndex > -1)
                return LISTBOX.ItemContainerGenerator.ContainerFromItem(LISTBOX.SelectedItem) as ListBoxItem;

            return null;
        }

        /// <summary>
        /// Does nothing unless ItemsSource is a DataGridCollectionView.
        /// </summary>
        public static void Refresh(this DataGridControl XCEED_DG)
        {
            DataGridCollectionView dgView = XCEED_DG.ItemsSource as DataGridCollectionView;
            if (dgView != null)
                dgView.Refresh();
        }
        /// <summary>
        /// The Contains check keeps repeated calls from adding duplicates; the grid gets focus
        /// afterwards.
        /// </summary>
        public static void SelectAll(this DataGridControl XCEED_DG)
        {
            foreach (var item in XCEED_DG.Items)
            {
                if (item != null)
                {
                    if (!XCEED_DG.SelectedItems.Contains(item))
                        XCEED_DG.SelectedItems.Add(item);
                }
            }
            XCEED_DG.Focus();
        }
        public static void ClearSelectedItemsAsync(this DataGridControl XCEED_DG, System.Windows.UIElement uiElem)
        {
            uiElem.Dispatcher.BeginInvoke((Action)delegate()
            {
                XCEED_DG.SelectedItems.Clear();
            },
            System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// Tag holds a percentage as text: a row 400 high with Tag "25" gives a grid height of 100.
        /// Nothing changes when the row has not been laid out (ActualHeight 0), Tag is null, or its
        /// text does not parse to a positive number; parsing uses the current culture's decimal
        /// separator.
        /// </summary>
        public static void BestHeightFitInGridRow(this DataGridControl XCEED_DG, System.Windows.Controls.RowDefinition uiElem)
        {
            if (uiElem.ActualHeight > 0)
            {
                if (uiElem.Tag != null)
                {
                    double dPerc = 0;
                    Double.TryParse(uiElem.Tag.ToString(), out dPerc);
                    if (dPerc > 0)
                    {
                        XCEED_DG.Height = uiElem.ActualHeight * (dPerc / 100);
                    }
                }
            }
        }
        /// <summary>
        /// Columns whose fitted width is 0 or less keep their current width.
        /// </summary>
        public static void AutoSizeColumns(this DataGridControl XCEED_DG)
        {
            XCEED_DG.SelectedItems.Clear();
            for (int iColIdx = 0; iColIdx < XCEED_DG.Columns.Count; iColIdx++)
            {
                ColumnBase dgCol = XCEED_DG.Columns[iColIdx];
                if (dgCol != null)
                {
                    if (dgCol.GetFittedWidth() > 0)
                        dgCol.Width = dgCol.GetFittedWidth();
                }
            }
        }

        /// <summary>
        /// Like CollapseSelectedRow, acts only on a realized DataRow; an item without a generated
        /// container is left as it is.
        /// </summary>
        public static void DisableRowToolTip(this DataGridControl XCEED_DG, Object ITEM)
        {
            var dataRow = XCEED_DG.GetContainerFromItem(ITEM) as DataRow;
            if (dataRow != null)
                System.Windows.Controls.ToolTipService.SetIsEnabled(dataRow, false);
        }

        public static void CollapseSelectedRow(this DataGridControl XCEED_DG, Object ITEM)
        {
            var dataRow = XCEED_DG.GetContainerFromItem(ITEM) as DataRow;
            if (dataRow != null)
                dataRow.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true only when the whole file is written; FileMode.Create overwrites an existing
        /// file. File-system and permission errors put their message in sbResMsg and return false,
        /// while other exceptions, such as serializer errors, propagate.
        /// </summary>
        public static bool SaveUserSettingsToXml(this DataGridControl XCEED_DG, String strOutputFileName, UserSettings KindOfUserSettings, StringBuilder sbResMsg)
        {
            bool bRes = false;
            try
            {
                SettingsRepository Res = new SettingsRepository();
                XCEED_DG.SaveUserSettings(Res, KindOfUserSettings);

                System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingsRepository));
                using (System.IO.FileStream fs = new System.IO.FileStream(strOutputFileName, System.IO.FileMode.Create))
                {
                    Serializer.Serialize(fs, Res);
                }
                bRes = true;
            }
            catch (System.UnauthorizedAccessException exUAE)
            { sbResMsg.Append(exUAE.Message); }
            catch (System.Security.SecurityException secEXC)
            { sbResMsg.Append(secEXC.Message); }
            catch (System.IO.DirectoryNotFoundException dnfEXC)
            { sbResMsg.Append(dnfEXC.Message); }
            catch (System.IO.PathTooLongException ptlEXC)
            { sbResMsg.Append(ptlEXC.Message); }
            catch (System.IO.IOException ioEXC)
            { sbResMsg.Append(ioEXC.Message); }
            return bRes;
        }

        /// <summary>
        /// Always applies all user settings, whatever kinds were saved. A missing file counts as
        /// success and leaves the grid unchanged.
        /// </summary>
        public static bool LoadUserSettingsFromXml(this DataGridControl XCEED_DG, String strInputFileName, StringBuilder sbResMsg)
        {
            bool bRes = false;
            try
            {
                SettingsRepository repo = null;


                using (System.IO.FileStream fs = new System.IO.FileStream(strInputFileName, System.IO.FileMode.Open))
                {
                    System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingsRepository));
                    repo = Serializer.Deserialize(fs) as SettingsRepository;
                }

                XCEED_DG.LoadUserSettings(repo, UserSettings.All);
                bRes = true;
            }
            catch (System.UnauthorizedAccessException exUAE)
            { sbResMsg.Append(exUAE.Message); }
            catch (System.Security.SecurityException secEXC)
            { sbResMsg.Append(secEXC.Message); }
            catch (System.IO.DirectoryNotFoundException dnfEXC)
            { sbResMsg.Append(dnfEXC.Message); }
            catch (System.IO.FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this clause must come before
                // the IOException one to be reached.
                return true;
            }
            catch (System.IO.PathTooLongException ptlEXC)
            { sbResMsg.Append(ptlEXC.Message); }
            catch (System.IO.IOException ioEXC)
            { sbResMsg.Append(ioEXC.Message); }
            return bRes;
        }

        public static void RaiseRoutedEvent(this System.Windows.UIElement uiElem, RoutedEvent rtdEvent)
        {
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = rtdEvent;
            uiElem.RaiseEvent(args);
        }

        /// <summary>
        /// Simulates only a KeyDown of TheKey, with timestamp 0 and the element's presentation
        /// source; no KeyUp or text input follows.
        /// </summary>
        public static void RaiseKeyboardRoutedEvent(this System.Windows.UIElement uiElem, Key TheKey)
        {
            KeyEventArgs args = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(uiElem), 0, TheKey);
            args.RoutedEvent = Keyboard.KeyDownEvent;
            uiElem.RaiseEvent(args);
        }

        /// <summary>
        /// When Window.GetWindow finds nothing, falls back to the visual-tree walk, which matches
        /// only an element whose type is exactly Window. Outside the designer, a missing window
        /// triggers Debug.Assert in debug builds; null can still be returned.
        /// </summary>
        public static Window GetParentWindow(this System.Windows.UIElement uiElem)
        {
            Window Wnd = Window.GetWindow(uiElem);
            if (Wnd == null)
            {
                Type typeToSearchFor = typeof(Window);
                DependencyObject VisualTreeWindowParent = uiElem.GetVisualTreeObjectParent(typeToSearchFor);
                if (VisualTreeWindowParent != null)
                    Wnd = VisualTreeWindowParent as Window;
            }

            if (!DesignerProperties.GetIsInDesignMode(uiElem))
            {
                // Se il debug è attivato accerto che la parent window sia stata troavata
                Debug.Assert(Wnd != null, "*** Non è stata impostata la parent Window per questo UserControl!");
            }
            return Wnd;
        }
        /// <summary>
        /// Clears logical focus in the element's focus scope, then keyboard focus, so neither
        /// remains on any element.
        /// </summary>
        public static void ResetFocus(this System.Windows.UIElement uiElem)
        {
            DependencyObject focusScope = FocusManager.GetFocusScope(uiElem);
            FocusManager.SetFocusedElement(focusScope, null);
            Keyboard.ClearFocus();
        }
    }
    #endregion
}
