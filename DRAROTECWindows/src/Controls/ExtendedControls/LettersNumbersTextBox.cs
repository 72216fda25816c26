using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace DRAROTEC.Windows.Controls.ExtendedControls
{
    /// <summary>
    /// Controllo Grafico TextBox esteso per Lettere e/o Numeri
    /// </summary>
    public class LettersNumbersTextBox : TextBox
    {
        #region Geters/Seters

        /// <summary>
        /// Estensione Accetta vuoto
        /// </summary>
        public static readonly DependencyProperty AcceptsEmptyValueProperty = 
            DependencyProperty.Register("AcceptsEmptyValue", typeof(bool), 
            typeof(LettersNumbersTextBox), 
            new UIPropertyMetadata(true));

        /// <summary>
        /// Caratteri speciali aggiuntivi
        /// </summary>
        public static readonly DependencyProperty AdmittedExtraCharsProperty =
            DependencyProperty.Register("AdmittedExtraChars", typeof(string), typeof(LettersNumbersTextBox), 
            new UIPropertyMetadata(string.Empty));                        

        /// <summary>
        /// Estensione Accetta vuoto
        /// </summary>
        public bool AcceptsEmptyValue
        {
            get { return (bool)GetValue(AcceptsEmptyValueProperty); }
            set { SetValue(AcceptsEmptyValueProperty, value); }
        }

        /// <summary>
        /// Caratteri speciali aggiuntivi
        /// </summary>
        public string AdmittedExtraChars
        {
            get { return (string)GetValue(AdmittedExtraCharsProperty); }
            set { SetValue(AdmittedExtraCharsProperty, value); }
        }

        #endregion

        #region Funzioni

        /// <summary>
        /// Evento generato alla inizializzazione del controllo
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Prec holds the last accepted text, and a rejected edit restores it. It starts from
            // the initial Text so the first bad edit has something to return to.
            Prec = Text;
        }

        /// <summary>
        /// Evento generato al cambio della valore
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // The flag is raised just before this control assigns Text itself. That assignment
            // raises TextChanged again, and this skips it once so the replacement is not validated
            // or reverted.
            if (m_bDontElabTextChanged)
            {
                m_bDontElabTextChanged = false;
                return;
            }

            // When an empty value is not accepted, the box becomes "0" with everything selected,
            // so the next key typed replaces it.
            if (!AcceptsEmptyValue && this.Text.Length == 0)
            {
                m_bDontElabTextChanged = true;
                Text = "0";
                SelectionStart = 0;
                SelectionLength = Text.Length;
                return;
            }
            
            string sPrec = string.Empty;

            // Reperisco il nuovo carattere (solo se è stato aggiunto un nuovo carattere)
            m_sCurrValue = string.Empty;

            // The current value is the part of the source's string form that starts two characters
            // after the first colon. For "X: ab1" the colon is at 1, the start is 3 and the value
            // is "ab1".
            if(e.OriginalSource != null)
            {
                string strTemp = e.OriginalSource.ToString();
            
                int nIndiceFine = strTemp.IndexOf(':');

                if (nIndiceFine >= 0)
                {
                    int nInizio = nIndiceFine + 2;
                    int nLenghtNuovoCarattere = strTemp.Length - nInizio;

                    m_sCurrValue = strTemp.Substring(nInizio, nLenghtNuovoCarattere);

                    if (nLenghtNuovoCarattere > 1)
                    {
                        sPrec = strTemp.Substring(nInizio, nLenghtNuovoCarattere - 1);
                    }
                }
            }

            // The whole current value is checked, not only the typed character. On failure the
            // text goes back to Prec and the caret steps back by one, where it was before the
            // insertion.
            if (!IsValidInputValue(this.m_sCurrValue))
            {
                int nCursore = 0;

                // Devo riposizionare il cursore alla posizione precedente all'inserimento
                if (CaretIndex > 0)
                {
                    nCursore = CaretIndex - 1;
                }

                m_bDontElabTextChanged = true;
                Text = Prec;
                CaretIndex = nCursore;
            }
            else
            {
                // Only accepted text becomes the new Prec.
                Prec = this.Text;
            }
        }

        /// <summary>
        /// Funzione per il controllo del valore aggiunto
        /// </summary>
        /// <param name="strValue">Valore</param>
        /// <returns>Risultato</returns>
        private bool IsValidInputValue(string strValue)
        {
            bool bRet = false;

            try
            {
                // The pattern is one starred character class over the whole string: letters,
                // digits and the extra characters, each escaped. With AdmittedExtraChars "-" it is
                // ^([\p{L}\p{N}\-]*)$, so "a-1" matches and an empty value matches as well.
                const string STRSTARTEXP = @"^([\p{L}\p{N}";
                string STREXTRACHAR = "";
                const string STRENDEXP = @"]*)$";
                                        
                if (AdmittedExtraChars.Length > 0)
                {
                    STREXTRACHAR = Regex.Replace(AdmittedExtraChars, @"[^\p{L}\p{N}]", @"\$0");
                }

                Regex regex = new Regex(STRSTARTEXP + STREXTRACHAR + STRENDEXP, 
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                
                bRet = (regex.IsMatch(strValue));
            }
            catch (ArgumentNullException e)
            {
                // If the pattern cannot be built, bRet stays false and the edit is rejected.
                Debug.Assert(false, "Espressione regolare non valida: " + e.Message, "Vedere LettersNumbersTextBox.IsValidInputValue");
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Assert(false, "Espressione regolare non valida: " + e.Message, "Vedere LettersNumbersTextBox.IsValidInputValue");
            }
            catch (ArgumentException e)
            {
                Debug.Assert(false, "Espressione regolare non valida: " + e.Message, "Vedere LettersNumbersTextBox.IsValidInputValue");
            }

            return bRet;
        }

        #endregion


        #region Membri della classe
        
        /// <summary>
        /// Evita il triggering dell'evento TextChanged
        /// </summary>
        private bool m_bDontElabTextChanged = false;

        /// <summary>
        /// Memorizza il valore precedente
        /// </summary>
        private string Prec = "";

        /// <summary>
        /// Valore attuale
        /// </summary>
        private string m_sCurrValue = "";

        #endregion
    }
}
