/*
 * Declares one column of a custom list: a read-only Index, a settable DisplayIndex, and its header
 * text, width, text alignment, tag and format hint.
 */
using System;
using System.Windows.Forms;
using DG.Common.Utils.Format;

namespace DG.Controls.CustomLists
{
    public interface ListColumn
    {

	    #region Public Properties	
        int Index { get; }

        int DisplayIndex { get; set; }

        string Text { get; set; }

        int Width { get; set; }

        object Tag { get; set; }

        HorizontalAlignment TextAlign { get; set; }

        DataFormatHint FormatHint { get; set; }

	    #endregion Public Properties	
	}


}
