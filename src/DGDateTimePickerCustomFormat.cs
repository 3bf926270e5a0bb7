using System;
using System.Windows.Forms;
using System.Resources;
using DG.Resources;

namespace DG.Controls
{
    /// <summary>
    /// Defines the available custom formatting options for a DGDateTimePicker control.
    /// </summary>
    /// <remarks>Use this enumeration to specify how date and time values are displayed in a DGDateTimePicker
    /// control. Each member represents a predefined format that controls the appearance of the selected date and
    /// time.</remarks>
    public enum DGDateTimePickerCustomFormat : int
	{
		/// <summary>
		/// None carries an empty language key, so it has no localised format text; Default and
		/// Short are pinned to 1 and 2 and the later members count on from there, so inserting a
		/// member shifts every following value.
		/// </summary>
		[DG.Resources.DGLanguageKey("")]
		None = 0,

		// Long Date String
		[DG.Resources.DGLanguageKey("DateTimeFormatLong")]
		Default = 1,

		// Short Date String
		[DG.Resources.DGLanguageKey("DateTimeFormatShort")]
		Short = 2,

		// Year entered date only
		[DG.Resources.DGLanguageKey("DateTimeFormatYear")]
		Year,

		// Month and Year Only
		[DG.Resources.DGLanguageKey("DateTimeFormatMonthAndYear")]
		MonthAndYear,

		// Time String
		[DG.Resources.DGLanguageKey("DateTimeFormatTime")]
		Time,

		// Time String with seconds
		[DG.Resources.DGLanguageKey("DateTimeFormatTimeWithSeconds")]
		TimeWithSeconds,

		// Verbose
		[DG.Resources.DGLanguageKey("DateTimeFormatVerbose")]
		Verbose,

		// Verbose with Time
		[DG.Resources.DGLanguageKey("DateTimeFormatVerboseWithTime")]
		VerboseWithTime,

		// Compact Verbose
		[DG.Resources.DGLanguageKey("DateTimeFormatCompactVerbose")]
		CompactVerbose,

		// Compact Verbose with Time
		[DG.Resources.DGLanguageKey("DateTimeFormatCompactVerboseWithTime")]
		CompactVerboseWithTime
	}
}
