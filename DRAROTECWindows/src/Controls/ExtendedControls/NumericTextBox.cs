using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Globalization;

namespace DRAROTEC.Windows.Controls.ExtendedControls
{
        /// <summary>
        /// Controllo Grafico TextBox esteso per valori numerici
        /// </summary>
        public class NumericTextBox : TextBox
        {
            #region Geters/Seters

            /// <summary>
            /// Estensione Accetta vuoto
            /// </summary>
            public static readonly DependencyProperty AcceptsEmptyValueProperty =
                DependencyProperty.Register("AcceptsEmptyValue", typeof(bool), typeof(NumericTextBox),
                new UIPropertyMetadata(true));

            /// <summary>
            /// Estensione Accetta decimali (se true 123,09)
            /// </summary>
            public static readonly DependencyProperty AcceptsDecimalValueProperty =
                DependencyProperty.Register("AcceptsDecimalValue", typeof(bool), typeof(NumericTextBox),
                new UIPropertyMetadata(true));

            /// <summary>
            /// Espressione regolare con cui validare il valore immesso
            /// </summary>
            public static readonly DependencyProperty RegExToValidateProperty =
                DependencyProperty.Register("RegExToValidate", typeof(string), typeof(NumericTextBox),
                new UIPropertyMetadata(""));

            /// <summary>
            /// Estensione Accetta vuoto
            /// </summary>
            public bool AcceptsEmptyValue
            {
                get { return (bool)GetValue(AcceptsEmptyValueProperty); }
                set { SetValue(AcceptsEmptyValueProperty, value); }
            }

            /// <summary>
            /// Estensione Accetta decimali (se true 123,09)
            /// </summary>
            public bool AcceptsDecimalValue
            {
                get { return (bool)GetValue(AcceptsDecimalValueProperty); }
                set { SetValue(AcceptsDecimalValueProperty, value); }
            }

            /// <summary>
            /// Espressione regolare con cui validare il valore immesso
            /// </summary>
            public string RegExToValidate
            {
                get { return (string)GetValue(RegExToValidateProperty); }
                set { SetValue(RegExToValidateProperty, value); }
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

                // With a pattern, OnTextChanged validates the whole text against Prec. Without
                // one, OnTextInput and CheckAndFixValue filter character by character.
                if (RegExToValidate.Length > 0)
                {
                    m_bValidateByRegEx = true;
                    Prec = Text;
                }
            }

            /// <summary>
            /// Evento generato all'immissione dell'input
            /// </summary>
            /// <param name="e"></param>
            protected override void OnTextInput(TextCompositionEventArgs e)
            {
                // Either '.' or ',' is let through only while no separator is present, and a
                // second one is swallowed by the return. On the path without a pattern,
                // CheckAndFixValue later turns a '.' into ','.
                if (AcceptsDecimalValue)
                {
                    // Inserisco il carattere decimale "," a prescindere
                    if ((e.Text == ".") || (e.Text == ","))
                    {
                        if (!HasDecimalSign)
                        {
                            HasDecimalSign = true;
                            base.OnTextInput(e);
                        }

                        return;
                    }
                }

                // Controllo con la regular expressions
                if (!m_bValidateByRegEx && !IsValidInputValue(e.Text))
                {
                    return;
                }

                base.OnTextInput(e);
            }

            /// <summary>
            /// Evento generato al cambio della valore
            /// </summary>
            /// <param name="e"></param>
            protected override void OnTextChanged(TextChangedEventArgs e)
            {
                base.OnTextChanged(e);

                // This runs before OnInitialized, so the mode is worked out here from
                // RegExToValidate for text set during construction.
                if (!this.IsInitialized)
                {
                    // Prima dell'OnInitialized - dopo l'onInit mi gestisco da solo
                    // questo switch (vedi impostazione sopra)
                    m_bValidateByRegEx = (RegExToValidate.Length > 0);
                    m_bDontElabTextChanged = false;
                }

                // The skip flag is honoured only after initialization. Before that, every change
                // goes through validation, and the flag is cleared so that it does not skip the
                // first edit after initialization.
                if ((this.IsInitialized) && (m_bDontElabTextChanged))
                {
                    m_bDontElabTextChanged = false;
                    return;
                }

                if((!AcceptsEmptyValue) && (this.Text.Length == 0))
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

                if(e.OriginalSource != null)
                {
                    
                    // cioè: TextChanged: System.Windows.Controls.TextBox 1.14: A1b2,c3d4e5f6g
                    string strTemp = e.OriginalSource.ToString();
                    int nIndiceFine = strTemp.IndexOf(':');
                    if (nIndiceFine >= 0)
                    {
                        int nInizio = nIndiceFine + 2;
                        int nLenghtNuovoCarattere = strTemp.Length - nInizio;
                        m_sCurrValue = strTemp.Substring(nInizio, nLenghtNuovoCarattere);
                        if (nLenghtNuovoCarattere > 1)
                        {
                            // Memorizzo il valore precedente
                            sPrec = strTemp.Substring(nInizio, nLenghtNuovoCarattere - 1);
                        }
                    }
                }

                // HasDecimalSign is recomputed from Text so it stays in step after deletes or
                // pastes. For example, deleting the ',' clears it and lets a new separator be
                // typed.
                if ((Prec == "") || Prec != sPrec)  
                {
                    //   è possibile posizionarsi in mezzo al numero e aggiungere una "," nello stesso punto senza conseguenze per il controllo
                    //   a quel punto si raddoppia la virgola presente perchè viene solo assegnata
                    
                    HasDecimalSign = Text.IndexOf(',') != -1;
                
                }

                // RegExToValidate is applied to the whole text. With "^\d{0,3}$", "123" is kept
                // and "1234" reverts to Prec.
                if (m_bValidateByRegEx)
                {
                    if (!IsValidInputValue(m_sCurrValue))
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
                        // The reverted text may have lost the separator just typed.
                        HasDecimalSign = Prec.IndexOfAny(new[] { ',', '.' }) != -1;
                    }
                    else
                    {
                        Prec = this.Text;
                    }
                }
                else
                {        
                    CustomTextChanged();
                }
            }

            /// <summary>
            /// Evento generato al cambio della valore
            /// </summary>
            public void CustomTextChanged()
            {
                // "*" means the current value was empty, and then nothing is rewritten. Text is
                // replaced only when filtering changed it, and the caret moves to the end.
                string strVerificato = CheckAndFixValue();
                if ((strVerificato != this.Text) && (strVerificato != "*"))
                {
                    m_bDontElabTextChanged = true;
                    Text = strVerificato;
                    SelectionStart = Text.Length;
                }
            }

            /// <summary>
            /// This keeps each character that parses as Int32 and turns the first '.' or ',' into
            /// ','. For example, "1a2.3,4" gives "12,34". When decimals are off, both separators
            /// are dropped and the result is "1234". The local HasDecimalSign hides the field of
            /// the same name, which stays untouched.
            /// </summary>
            public string CheckAndFixValue()
            {
                bool HasDecimalSign = false;
                string strSolValido = "";

                if (m_sCurrValue.Length == 0)
                    return "*";

                foreach (char ch in m_sCurrValue.ToCharArray())
                {
                    if (AcceptsDecimalValue)
                    {
                        // Inserisco il carattere decimale "," a prescindere
                        if ((ch == '.') || (ch == ','))
                        {
                            if (!HasDecimalSign)
                            {
                                HasDecimalSign = true;
                                strSolValido += ",";
                            }
                        }
                    }

                    // Controllo con la regular expressions
                    if (IsValidInputValue(ch.ToString()))
                        strSolValido += ch.ToString();
                }

                // The filtered result becomes the previous value that later edits are compared
                // with.
                Prec = strSolValido;
                return strSolValido;
            }

            /// <summary>
            /// Funzione per il controllo del valore aggiunto
            /// </summary>
            /// <param name="strValue">Valore</param>
            /// <returns>Risultato</returns>
            private bool IsValidInputValue(string strValue)
            {
                // possibilità di avere valori vuoti
                if (strValue.Length == 0)
                {
                    // An empty value is always valid, in both modes.
                    return true;
                }

                bool bRet = false;
                // A local copy lets a pattern that fails to build fall back to the numeric check
                // for this call only; m_bValidateByRegEx stays set.
                bool lValidateByRegEx = this.m_bValidateByRegEx;

                if (lValidateByRegEx)
                {
                    try
                    {
                        // The pattern is used as given, with no anchors added, so "\d" also
                        // matches "a1". Use ^ and $ to test the whole text.
                        Regex regex = new Regex(RegExToValidate,
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        bRet = (regex.IsMatch(strValue));

                    }
                    catch (ArgumentNullException e)
                    {
                        Debug.Assert(false, "Espressione regolare non valida: " + e.Message, "Vedere proprietà NumericTextBox.RegExToValidate");
                        lValidateByRegEx = false;
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        Debug.Assert(false, "Espressione regolare non valida: " + e.Message, "Vedere proprietà NumericTextBox.RegExToValidate");
                        lValidateByRegEx = false;
                    }
                    catch (ArgumentException e)
                    {
                        Debug.Assert(false, "Espressione regolare non valida: " + e.Message, "Vedere proprietà NumericTextBox.RegExToValidate");
                        lValidateByRegEx = false;
                    }
                }

                // Non riuscendo a validare con la regular expressions controllo nel modo classico
                if (!lValidateByRegEx)
                {
                    bRet = IsNumeric(strValue);
                }

                return bRet;
            }

            public bool IsNumeric(string s)
            {
                int n = 0;
                // Int32 range applies: "2147483648" does not parse and counts as not numeric.
                return (Int32.TryParse(s, out n));
            }

            /// <summary>
            /// Restituisce il valore 
            /// </summary>
            /// <returns>Valore inserito</returns>
            public double GetValue()
            {
                double dblRet = 0;

                // Empty text gives 0, and so does a lone separator. The control writes ',' as its
                // decimal separator whatever the culture (a pattern may let '.' through too).
                if (Text != "")
                {
                    string strTest = Text.Replace('.', ',');
                    double.TryParse(strTest, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out dblRet);
                }

                return dblRet;
            }

            #endregion

            #region Membri della classe

            /// <summary>
            /// Se true - Contiene la virgola
            /// </summary>
            private bool HasDecimalSign = false;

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

            /// <summary>
            /// Lo imposto a true se devo eseguire la virifica con EP
            /// </summary>
            private bool m_bValidateByRegEx = false;

            #endregion
        }
}
