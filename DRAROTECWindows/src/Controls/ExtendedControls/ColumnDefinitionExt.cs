using System.Windows;
using System.Windows.Controls;

namespace DRAROTEC.Windows.Controls.ExtendedControls
{
    /// <summary>
    /// Classe per utilizzare una colonna di una Grid con estensioni
    /// </summary>
    public class ColumnDefinitionExt : ColumnDefinition
    {
        #region Costruttori

        /// <summary>
        /// Costruttore statico
        /// </summary>
        static ColumnDefinitionExt()
        {
            // IsVisible defaults to true, so a column shows until it is set to false; the change
            // callback re-runs both width coercions.
            IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(ColumnDefinitionExt), new PropertyMetadata(true, OnIsVisibleChanged));
            // The default width stays one star. Coercion never alters the stored Width, so showing
            // the column again brings back the declared width.
            ColumnDefinition.WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExt), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
            // MinWidth is coerced too, because a nonzero minimum would keep a hidden column wider
            // than zero.
            ColumnDefinition.MinWidthProperty.OverrideMetadata(typeof(ColumnDefinitionExt), new FrameworkPropertyMetadata(0.0, null, CoerceMinWidth));
        }

        #endregion

        #region Geters/Seters

        /// <summary>
        /// Proprietà della dipendenza - visibilità della colonna
        /// </summary>
        public static DependencyProperty IsVisibleProperty;

        /// <summary>
        /// Visibilità della colonna
        /// </summary>
		public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Imposta la visibilità della colonna
        /// </summary>
        /// <param name="obj">Oggetto</param>
        /// <param name="bIsVisible">Visibilità</param>
		public static void SetIsVisible(DependencyObject obj, bool bIsVisible)
        {
            obj.SetValue(IsVisibleProperty, bIsVisible);
        }

        /// <summary>
        /// Restituisce la visibilità della colonna
        /// </summary>
        /// <param name="obj">Oggetto</param>
        /// <returns>Visibilità</returns>
        public static bool GetIsVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsVisibleProperty);
        }

        #endregion

        #region Funzioni

        /// <summary>
        /// Evento generato al cambio della visibilità della colonna
        /// </summary>
        /// <param name="obj">Oggetto</param>
        /// <param name="e">Argomenti</param>
		private static void OnIsVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
		    // CoerceValue re-applies coercion to the stored base values. Without these calls a
		    // column would only hide or show the next time Width or MinWidth is set.
		    obj.CoerceValue(ColumnDefinition.WidthProperty);
		    obj.CoerceValue(ColumnDefinition.MinWidthProperty);
		}


        /// <summary>
        /// Larghezza della colonna
        /// </summary>
        /// <param name="obj">Oggetto</param>
        /// <param name="nValue">Argomenti</param>
        /// <returns></returns>
		private static object CoerceWidth(DependencyObject obj, object nValue)
		{
		    // If this cell's column should be shown, return the original width.
		    // If the column should be hidden, set the width to zero.
		    return ((ColumnDefinitionExt)obj).IsVisible ? nValue : new GridLength(0);
		}

        /// <summary>
        /// Larghezza minima della colonna
        /// </summary>
        /// <param name="obj">Oggetto</param>
        /// <param name="nValue">Argomenti</param>
        /// <returns></returns>
        private static object CoerceMinWidth(DependencyObject obj, object nValue)
		{
		    // If this cell's column should be shown, return the original
		    // minimum width. If the column should be hidden, set the 
		    // minimum width to zero.
		    return ((ColumnDefinitionExt)obj).IsVisible ? nValue : 0.0;
        }

        #endregion        
    }
}
