namespace DRAROTEC.Windows.Controls
{   
    /// <summary>
    /// Tipi di Token dell'HTML
    /// </summary>
	enum HtmlTokenType
	{
		/// <summary>
		/// Every value is set explicitly, so reordering members keeps each token's number.
		/// </summary>
		OpeningTagStart	  = 0, // <tg...
		ClosingTagStart	  = 1, // </tg...
		TagEnd			      = 2, // >
		EmptyTagEnd		    = 3, // />
		EqualSign		      = 4, // =
		Name			        = 5, // NOMETAG
		Atom			        = 6, // "sdfsdfsdf"
		Text			        = 7, // SDFSDF
		Comment			      = 8, // <!-- -->
		EOF			          = 9, // Fine file
	};
}
