/*
 * Drives a bar-graph display on a connected unit. Six fixed tables are built once in the
 * constructor, and each holds ten bar entries (source number, x position, color and text label)
 * for one channel configuration. SetBarGraphDisplay picks the table for the requested
 * configuration and sends it as tab-separated text commands through JSDDataSource.Instance.IOCP.
 * AssignAuditorium must run first, because the send method reads the auditorium's Config and
 * Connection. A send happens only when updates are not deferred and the connection reports
 * connected: ten labels go out, then source and x settings for thirteen bar slots (0 to 12), with
 * colors for the slots taken from the table, and finally a display refresh.
 */
using JSD60Lib.Model;
using static JSD60Lib.Model.Config;

namespace JSD60Lib
{
    /// <summary>
    /// Holds only the six lookup tables and the auditorium reference, so once an auditorium is
    /// assigned the same instance can send layouts any number of times.
    /// </summary>
    public class BarLabelDisplay
    {
        /// <summary>
        /// Size of every table. The constructor writes indices 0 through 9 explicitly, so a smaller
        /// value makes those assignments throw IndexOutOfRangeException. A larger one leaves extra
        /// entries at their defaults (null label, zero source and position), which
        /// SetBarGraphDisplay would still send. The biamp path also assumes at least three entries.
        /// </summary>
        private int NumOfBarSouceLabels = 10;

        #region private enumerations
        /// <summary>
        /// Horizontal positions for bars, sent as the member's integer value in bar_x commands.
        /// Each bar index has a low (_L) and a high (_H) position. Single-bar entries use only the
        /// _L one, and the biamp path uses the _H one for the second bar of entries 0 to 2.
        /// </summary>
        private enum BarPosition
        {
            /// <summary>
            /// The _L values step by 22 (0, 22, 44, ... 198). Of the _H values, only Bar0_H to
            /// Bar2_H are read by any table in this class.
            /// </summary>
            Bar0_L = 0, Bar0_H = 11,
            Bar1_L = 22, Bar1_H = 32,
            Bar2_L = 44, Bar2_H = 55,
            Bar3_L = 66, Bar3_H = 78,
            Bar4_L = 88, Bar4_H = 99,
            Bar5_L = 110, Bar5_H = 121,
            Bar6_L = 132, Bar6_H = 143,
            Bar7_L = 154, Bar7_H = 165,
            Bar8_L = 176, Bar8_H = 187,
            Bar9_L = 198, Bar9_H = 199,
            /// <summary>
            /// Position written for bars that are not placed. It is stored as PositionH of every
            /// single-bar entry and sent as x for slots 10 to 12 in the non-biamp path.
            /// </summary>
            Bar_None = 219
        };

        /// <summary>
        /// Bar colors, cast to int and sent as the value of bar_color commands, so the numbers 0 to
        /// 10 here are the values the unit receives. None (10) is stored as ColorH of single-bar
        /// entries but is never sent, because ColorH is only sent for biamp entries 0 to 2, which
        /// are all Blue.
        /// </summary>
        private enum BarColor
        {
            Black = 0,
            Brown = 1,
            Red = 2,
            Orange = 3,
            Yellow = 4,
            Green = 5,
            Blue = 6,
            Violet = 7,
            Gray = 8,
            White = 9,
            None = 10
        };
        #endregion


        #region private structures
        /// <summary>
        /// One row of a table: a text label plus up to two bars, a low (L) one and a high (H) one,
        /// each with its own source number, x position and color. An entry whose SourceH is -1
        /// describes a single bar.
        /// </summary>
        private struct BarSourceLabel
        {
            /// <summary>
            /// Source number sent with bar_source. 255 marks entries with no source, the same value
            /// the non-biamp path sends for slots 10 to 12.
            /// </summary>
            public int SourceL;
            /// <summary>
            /// -1 in every entry except 0 to 2 of the two biamp tables, where it holds the second
            /// bar's source (16, 18 or 17).
            /// </summary>
            public int SourceH;
            /// <summary>
            /// Cast to int for bar_x. PositionH is read only for biamp entries 0 to 2.
            /// </summary>
            public BarPosition PositionL;
            public BarPosition PositionH;
            /// <summary>
            /// Cast to int for bar_color. ColorH is likewise read only for biamp entries 0 to 2.
            /// </summary>
            public BarColor ColorL;
            public BarColor ColorH;
            /// <summary>
            /// Text sent with bar_label under the entry's index. Blank entries use two spaces.
            /// </summary>
            public string Label;
        }
        #endregion


        #region private variables
        /// <summary>
        /// Must be assigned before SetBarGraphDisplay runs, because that method reads its Config
        /// and Connection directly; while it is null that call throws NullReferenceException.
        /// </summary>
        private Auditorium _auditorium;
        /// <summary>
        /// One ten-entry table per channel configuration, filled in the constructor and only read
        /// afterwards. The switch in SetBarGraphDisplay maps each configuration to one of them.
        /// </summary>
        private BarSourceLabel[] _driveInBarSourceLabels;
        private BarSourceLabel[] _5_1BarSourceLabels;
        private BarSourceLabel[] _5_1BiampBarSourceLabels;
        private BarSourceLabel[] _7_1DSBarSourceLabels;
        private BarSourceLabel[] _7_1SDDSBarSourceLabels;
        private BarSourceLabel[] _7_1DSBiampBarSourceLabels;
        #endregion


        #region constructor
        /// <summary>
        /// Builds all six tables. Each entry is written field by field through the array index,
        /// which updates the element stored in the array because elements of a struct array are
        /// variables. Copying an entry into a local first would change only the copy.
        /// </summary>
        public BarLabelDisplay()
        {
            _driveInBarSourceLabels = new BarSourceLabel[NumOfBarSouceLabels];
            for (int i = 0; i < _driveInBarSourceLabels.Length; i++)
            {
                // Stores a default-valued struct in each slot before the fields below are filled
                // in.
                _driveInBarSourceLabels[i] = new BarSourceLabel();
            }

            #region Drive-in labels
            // Drive-in entries are all single green bars: SourceH -1, PositionH Bar_None and
            // ColorH None. Entry i uses position Bar{i}_L, a pattern every table follows.
            _driveInBarSourceLabels[0].SourceL = 20;
            _driveInBarSourceLabels[0].SourceH = -1;
            _driveInBarSourceLabels[0].PositionL = BarPosition.Bar0_L;
            _driveInBarSourceLabels[0].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[0].ColorL = BarColor.Green;
            _driveInBarSourceLabels[0].ColorH = BarColor.None;
            _driveInBarSourceLabels[0].Label = "Lt";

            _driveInBarSourceLabels[1].SourceL = 21;
            _driveInBarSourceLabels[1].SourceH = -1;
            _driveInBarSourceLabels[1].PositionL = BarPosition.Bar1_L;
            _driveInBarSourceLabels[1].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[1].ColorL = BarColor.Green;
            _driveInBarSourceLabels[1].ColorH = BarColor.None;
            _driveInBarSourceLabels[1].Label = "Rt";

            _driveInBarSourceLabels[2].SourceL = 24;
            _driveInBarSourceLabels[2].SourceH = -1;
            _driveInBarSourceLabels[2].PositionL = BarPosition.Bar2_L;
            _driveInBarSourceLabels[2].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[2].ColorL = BarColor.Green;
            _driveInBarSourceLabels[2].ColorH = BarColor.None;
            _driveInBarSourceLabels[2].Label = "FD";

            _driveInBarSourceLabels[3].SourceL = 25;
            _driveInBarSourceLabels[3].SourceH = -1;
            _driveInBarSourceLabels[3].PositionL = BarPosition.Bar3_L;
            _driveInBarSourceLabels[3].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[3].ColorL = BarColor.Green;
            _driveInBarSourceLabels[3].ColorH = BarColor.None;
            _driveInBarSourceLabels[3].Label = "SB";

            _driveInBarSourceLabels[4].SourceL = 26;
            _driveInBarSourceLabels[4].SourceH = -1;
            _driveInBarSourceLabels[4].PositionL = BarPosition.Bar4_L;
            _driveInBarSourceLabels[4].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[4].ColorL = BarColor.Green;
            _driveInBarSourceLabels[4].ColorH = BarColor.None;
            _driveInBarSourceLabels[4].Label = "MN";

            // Entries 5 to 7 are blanks with source 255 and a two-space label. They are still
            // placed at their _L positions and colored green.
            _driveInBarSourceLabels[5].SourceL = 255;
            _driveInBarSourceLabels[5].SourceH = -1;
            _driveInBarSourceLabels[5].PositionL = BarPosition.Bar5_L;
            _driveInBarSourceLabels[5].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[5].ColorL = BarColor.Green;
            _driveInBarSourceLabels[5].ColorH = BarColor.None;
            _driveInBarSourceLabels[5].Label = "  ";

            _driveInBarSourceLabels[6].SourceL = 255;
            _driveInBarSourceLabels[6].SourceH = -1;
            _driveInBarSourceLabels[6].PositionL = BarPosition.Bar6_L;
            _driveInBarSourceLabels[6].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[6].ColorL = BarColor.Green;
            _driveInBarSourceLabels[6].ColorH = BarColor.None;
            _driveInBarSourceLabels[6].Label = "  ";

            _driveInBarSourceLabels[7].SourceL = 255;
            _driveInBarSourceLabels[7].SourceH = -1;
            _driveInBarSourceLabels[7].PositionL = BarPosition.Bar7_L;
            _driveInBarSourceLabels[7].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[7].ColorL = BarColor.Green;
            _driveInBarSourceLabels[7].ColorH = BarColor.None;
            _driveInBarSourceLabels[7].Label = "  ";

            // Entries 8 and 9 (sources 28 and 29, labels HI and VI) are identical in all six
            // tables.
            _driveInBarSourceLabels[8].SourceL = 28;
            _driveInBarSourceLabels[8].SourceH = -1;
            _driveInBarSourceLabels[8].PositionL = BarPosition.Bar8_L;
            _driveInBarSourceLabels[8].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[8].ColorL = BarColor.Green;
            _driveInBarSourceLabels[8].ColorH = BarColor.None;
            _driveInBarSourceLabels[8].Label = "HI";

            _driveInBarSourceLabels[9].SourceL = 29;
            _driveInBarSourceLabels[9].SourceH = -1;
            _driveInBarSourceLabels[9].PositionL = BarPosition.Bar9_L;
            _driveInBarSourceLabels[9].PositionH = BarPosition.Bar_None;
            _driveInBarSourceLabels[9].ColorL = BarColor.Green;
            _driveInBarSourceLabels[9].ColorH = BarColor.None;
            _driveInBarSourceLabels[9].Label = "VI";
            #endregion
            #region 5.1 labels
            // The 5.1 table, also used by the switch's default branch for any configuration it
            // does not list. Entries 0 to 2 are labeled L, C, R while their sources are 20, 22,
            // 21, so index order differs from source-number order.
            _5_1BarSourceLabels = new BarSourceLabel[NumOfBarSouceLabels];
            for (int i = 0; i < _5_1BarSourceLabels.Length; i++)
            {
                _5_1BarSourceLabels[i] = new BarSourceLabel();
            }
            _5_1BarSourceLabels[0].SourceL = 20;
            _5_1BarSourceLabels[0].SourceH = -1;
            _5_1BarSourceLabels[0].PositionL = BarPosition.Bar0_L;
            _5_1BarSourceLabels[0].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[0].ColorL = BarColor.Green;
            _5_1BarSourceLabels[0].ColorH = BarColor.None;
            _5_1BarSourceLabels[0].Label = "L";

            _5_1BarSourceLabels[1].SourceL = 22;
            _5_1BarSourceLabels[1].SourceH = -1;
            _5_1BarSourceLabels[1].PositionL = BarPosition.Bar1_L;
            _5_1BarSourceLabels[1].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[1].ColorL = BarColor.Green;
            _5_1BarSourceLabels[1].ColorH = BarColor.None;
            _5_1BarSourceLabels[1].Label = "C";

            _5_1BarSourceLabels[2].SourceL = 21;
            _5_1BarSourceLabels[2].SourceH = -1;
            _5_1BarSourceLabels[2].PositionL = BarPosition.Bar2_L;
            _5_1BarSourceLabels[2].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[2].ColorL = BarColor.Green;
            _5_1BarSourceLabels[2].ColorH = BarColor.None;
            _5_1BarSourceLabels[2].Label = "R";

            _5_1BarSourceLabels[3].SourceL = 24;
            _5_1BarSourceLabels[3].SourceH = -1;
            _5_1BarSourceLabels[3].PositionL = BarPosition.Bar3_L;
            _5_1BarSourceLabels[3].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[3].ColorL = BarColor.Green;
            _5_1BarSourceLabels[3].ColorH = BarColor.None;
            _5_1BarSourceLabels[3].Label = "Ls";

            _5_1BarSourceLabels[4].SourceL = 25;
            _5_1BarSourceLabels[4].SourceH = -1;
            _5_1BarSourceLabels[4].PositionL = BarPosition.Bar4_L;
            _5_1BarSourceLabels[4].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[4].ColorL = BarColor.Green;
            _5_1BarSourceLabels[4].ColorH = BarColor.None;
            _5_1BarSourceLabels[4].Label = "Rs";

            _5_1BarSourceLabels[5].SourceL = 255;
            _5_1BarSourceLabels[5].SourceH = -1;
            _5_1BarSourceLabels[5].PositionL = BarPosition.Bar5_L;
            _5_1BarSourceLabels[5].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[5].ColorL = BarColor.Green;
            _5_1BarSourceLabels[5].ColorH = BarColor.None;
            _5_1BarSourceLabels[5].Label = "  ";

            _5_1BarSourceLabels[6].SourceL = 255;
            _5_1BarSourceLabels[6].SourceH = -1;
            _5_1BarSourceLabels[6].PositionL = BarPosition.Bar6_L;
            _5_1BarSourceLabels[6].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[6].ColorL = BarColor.Green;
            _5_1BarSourceLabels[6].ColorH = BarColor.None;
            _5_1BarSourceLabels[6].Label = "  ";

            // Entry 7 is the only yellow bar in this table; the drive-in table leaves this entry
            // blank.
            _5_1BarSourceLabels[7].SourceL = 23;
            _5_1BarSourceLabels[7].SourceH = -1;
            _5_1BarSourceLabels[7].PositionL = BarPosition.Bar7_L;
            _5_1BarSourceLabels[7].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[7].ColorL = BarColor.Yellow;
            _5_1BarSourceLabels[7].ColorH = BarColor.None;
            _5_1BarSourceLabels[7].Label = "LF";

            _5_1BarSourceLabels[8].SourceL = 28;
            _5_1BarSourceLabels[8].SourceH = -1;
            _5_1BarSourceLabels[8].PositionL = BarPosition.Bar8_L;
            _5_1BarSourceLabels[8].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[8].ColorL = BarColor.Green;
            _5_1BarSourceLabels[8].ColorH = BarColor.None;
            _5_1BarSourceLabels[8].Label = "HI";

            _5_1BarSourceLabels[9].SourceL = 29;
            _5_1BarSourceLabels[9].SourceH = -1;
            _5_1BarSourceLabels[9].PositionL = BarPosition.Bar9_L;
            _5_1BarSourceLabels[9].PositionH = BarPosition.Bar_None;
            _5_1BarSourceLabels[9].ColorL = BarColor.Green;
            _5_1BarSourceLabels[9].ColorH = BarColor.None;
            _5_1BarSourceLabels[9].Label = "VI";
            #endregion
            #region 5.1 biamp labels
            // Same labels and sources as the 5.1 table, except that entries 0 to 2 describe two
            // bars each. SetBarGraphDisplay sends those three pairs into six consecutive slots.
            _5_1BiampBarSourceLabels = new BarSourceLabel[NumOfBarSouceLabels];
            for (int i = 0; i < _5_1BiampBarSourceLabels.Length; i++)
            {
                _5_1BiampBarSourceLabels[i] = new BarSourceLabel();
            }
            // Biamp pair under one label: the low bar (source 20, yellow, Bar0_L = 0) and the high
            // bar (source 16, blue, Bar0_H = 11).
            _5_1BiampBarSourceLabels[0].SourceL = 20;
            _5_1BiampBarSourceLabels[0].SourceH = 16;
            _5_1BiampBarSourceLabels[0].PositionL = BarPosition.Bar0_L;
            _5_1BiampBarSourceLabels[0].PositionH = BarPosition.Bar0_H;
            _5_1BiampBarSourceLabels[0].ColorL = BarColor.Yellow;
            _5_1BiampBarSourceLabels[0].ColorH = BarColor.Blue;
            _5_1BiampBarSourceLabels[0].Label = "L";

            _5_1BiampBarSourceLabels[1].SourceL = 22;
            _5_1BiampBarSourceLabels[1].SourceH = 18;
            _5_1BiampBarSourceLabels[1].PositionL = BarPosition.Bar1_L;
            _5_1BiampBarSourceLabels[1].PositionH = BarPosition.Bar1_H;
            _5_1BiampBarSourceLabels[1].ColorL = BarColor.Yellow;
            _5_1BiampBarSourceLabels[1].ColorH = BarColor.Blue;
            _5_1BiampBarSourceLabels[1].Label = "C";

            _5_1BiampBarSourceLabels[2].SourceL = 21;
            _5_1BiampBarSourceLabels[2].SourceH = 17;
            _5_1BiampBarSourceLabels[2].PositionL = BarPosition.Bar2_L;
            _5_1BiampBarSourceLabels[2].PositionH = BarPosition.Bar2_H;
            _5_1BiampBarSourceLabels[2].ColorL = BarColor.Yellow;
            _5_1BiampBarSourceLabels[2].ColorH = BarColor.Blue;
            _5_1BiampBarSourceLabels[2].Label = "R";

            // From entry 3 on, the entries match the 5.1 table exactly.
            _5_1BiampBarSourceLabels[3].SourceL = 24;
            _5_1BiampBarSourceLabels[3].SourceH = -1;
            _5_1BiampBarSourceLabels[3].PositionL = BarPosition.Bar3_L;
            _5_1BiampBarSourceLabels[3].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[3].ColorL = BarColor.Green;
            _5_1BiampBarSourceLabels[3].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[3].Label = "Ls";

            _5_1BiampBarSourceLabels[4].SourceL = 25;
            _5_1BiampBarSourceLabels[4].SourceH = -1;
            _5_1BiampBarSourceLabels[4].PositionL = BarPosition.Bar4_L;
            _5_1BiampBarSourceLabels[4].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[4].ColorL = BarColor.Green;
            _5_1BiampBarSourceLabels[4].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[4].Label = "Rs";

            _5_1BiampBarSourceLabels[5].SourceL = 255;
            _5_1BiampBarSourceLabels[5].SourceH = -1;
            _5_1BiampBarSourceLabels[5].PositionL = BarPosition.Bar5_L;
            _5_1BiampBarSourceLabels[5].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[5].ColorL = BarColor.Green;
            _5_1BiampBarSourceLabels[5].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[5].Label = "  ";

            _5_1BiampBarSourceLabels[6].SourceL = 255;
            _5_1BiampBarSourceLabels[6].SourceH = -1;
            _5_1BiampBarSourceLabels[6].PositionL = BarPosition.Bar6_L;
            _5_1BiampBarSourceLabels[6].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[6].ColorL = BarColor.Green;
            _5_1BiampBarSourceLabels[6].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[6].Label = "  ";

            _5_1BiampBarSourceLabels[7].SourceL = 23;
            _5_1BiampBarSourceLabels[7].SourceH = -1;
            _5_1BiampBarSourceLabels[7].PositionL = BarPosition.Bar7_L;
            _5_1BiampBarSourceLabels[7].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[7].ColorL = BarColor.Yellow;
            _5_1BiampBarSourceLabels[7].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[7].Label = "LF";

            _5_1BiampBarSourceLabels[8].SourceL = 28;
            _5_1BiampBarSourceLabels[8].SourceH = -1;
            _5_1BiampBarSourceLabels[8].PositionL = BarPosition.Bar8_L;
            _5_1BiampBarSourceLabels[8].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[8].ColorL = BarColor.Green;
            _5_1BiampBarSourceLabels[8].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[8].Label = "HI";

            _5_1BiampBarSourceLabels[9].SourceL = 29;
            _5_1BiampBarSourceLabels[9].SourceH = -1;
            _5_1BiampBarSourceLabels[9].PositionL = BarPosition.Bar9_L;
            _5_1BiampBarSourceLabels[9].PositionH = BarPosition.Bar_None;
            _5_1BiampBarSourceLabels[9].ColorL = BarColor.Green;
            _5_1BiampBarSourceLabels[9].ColorH = BarColor.None;
            _5_1BiampBarSourceLabels[9].Label = "VI";
            #endregion
            #region 7.1 digital sound labels
            // The 7.1 table uses the 5.1 layout but fills entries 5 and 6 with sources 26 and 27
            // instead of blanks, so it has no blank entries.
            _7_1DSBarSourceLabels = new BarSourceLabel[NumOfBarSouceLabels];
            for (int i = 0; i < _7_1DSBarSourceLabels.Length; i++)
            {
                _7_1DSBarSourceLabels[i] = new BarSourceLabel();
            }
            _7_1DSBarSourceLabels[0].SourceL = 20;
            _7_1DSBarSourceLabels[0].SourceH = -1;
            _7_1DSBarSourceLabels[0].PositionL = BarPosition.Bar0_L;
            _7_1DSBarSourceLabels[0].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[0].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[0].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[0].Label = "L";

            _7_1DSBarSourceLabels[1].SourceL = 22;
            _7_1DSBarSourceLabels[1].SourceH = -1;
            _7_1DSBarSourceLabels[1].PositionL = BarPosition.Bar1_L;
            _7_1DSBarSourceLabels[1].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[1].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[1].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[1].Label = "C";

            _7_1DSBarSourceLabels[2].SourceL = 21;
            _7_1DSBarSourceLabels[2].SourceH = -1;
            _7_1DSBarSourceLabels[2].PositionL = BarPosition.Bar2_L;
            _7_1DSBarSourceLabels[2].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[2].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[2].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[2].Label = "R";

            _7_1DSBarSourceLabels[3].SourceL = 24;
            _7_1DSBarSourceLabels[3].SourceH = -1;
            _7_1DSBarSourceLabels[3].PositionL = BarPosition.Bar3_L;
            _7_1DSBarSourceLabels[3].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[3].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[3].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[3].Label = "Ls";

            _7_1DSBarSourceLabels[4].SourceL = 25;
            _7_1DSBarSourceLabels[4].SourceH = -1;
            _7_1DSBarSourceLabels[4].PositionL = BarPosition.Bar4_L;
            _7_1DSBarSourceLabels[4].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[4].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[4].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[4].Label = "Rs";

            // Sources 26 and 27 appear here as Lr and Rr; the SDDS table uses the same two numbers
            // for Lc and Rc.
            _7_1DSBarSourceLabels[5].SourceL = 26;
            _7_1DSBarSourceLabels[5].SourceH = -1;
            _7_1DSBarSourceLabels[5].PositionL = BarPosition.Bar5_L;
            _7_1DSBarSourceLabels[5].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[5].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[5].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[5].Label = "Lr";

            _7_1DSBarSourceLabels[6].SourceL = 27;
            _7_1DSBarSourceLabels[6].SourceH = -1;
            _7_1DSBarSourceLabels[6].PositionL = BarPosition.Bar6_L;
            _7_1DSBarSourceLabels[6].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[6].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[6].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[6].Label = "Rr";

            _7_1DSBarSourceLabels[7].SourceL = 23;
            _7_1DSBarSourceLabels[7].SourceH = -1;
            _7_1DSBarSourceLabels[7].PositionL = BarPosition.Bar7_L;
            _7_1DSBarSourceLabels[7].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[7].ColorL = BarColor.Yellow;
            _7_1DSBarSourceLabels[7].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[7].Label = "LF";

            _7_1DSBarSourceLabels[8].SourceL = 28;
            _7_1DSBarSourceLabels[8].SourceH = -1;
            _7_1DSBarSourceLabels[8].PositionL = BarPosition.Bar8_L;
            _7_1DSBarSourceLabels[8].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[8].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[8].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[8].Label = "HI";

            _7_1DSBarSourceLabels[9].SourceL = 29;
            _7_1DSBarSourceLabels[9].SourceH = -1;
            _7_1DSBarSourceLabels[9].PositionL = BarPosition.Bar9_L;
            _7_1DSBarSourceLabels[9].PositionH = BarPosition.Bar_None;
            _7_1DSBarSourceLabels[9].ColorL = BarColor.Green;
            _7_1DSBarSourceLabels[9].ColorH = BarColor.None;
            _7_1DSBarSourceLabels[9].Label = "VI";
            #endregion
            #region SDDS labels
            // The SDDS table places labels L, Lc, C, Rc, R, Ls, Rs across entries 0 to 6, so
            // sources 20 to 27 land at different indices than in the other 7.1 tables. Entries 7
            // to 9 match them.
            _7_1SDDSBarSourceLabels = new BarSourceLabel[NumOfBarSouceLabels];
            for (int i = 0; i < _7_1SDDSBarSourceLabels.Length; i++)
            {
                _7_1SDDSBarSourceLabels[i] = new BarSourceLabel();
            }
            _7_1SDDSBarSourceLabels[0].SourceL = 20;
            _7_1SDDSBarSourceLabels[0].SourceH = -1;
            _7_1SDDSBarSourceLabels[0].PositionL = BarPosition.Bar0_L;
            _7_1SDDSBarSourceLabels[0].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[0].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[0].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[0].Label = "L";

            _7_1SDDSBarSourceLabels[1].SourceL = 26;
            _7_1SDDSBarSourceLabels[1].SourceH = -1;
            _7_1SDDSBarSourceLabels[1].PositionL = BarPosition.Bar1_L;
            _7_1SDDSBarSourceLabels[1].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[1].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[1].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[1].Label = "Lc";

            _7_1SDDSBarSourceLabels[2].SourceL = 22;
            _7_1SDDSBarSourceLabels[2].SourceH = -1;
            _7_1SDDSBarSourceLabels[2].PositionL = BarPosition.Bar2_L;
            _7_1SDDSBarSourceLabels[2].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[2].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[2].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[2].Label = "C";

            _7_1SDDSBarSourceLabels[3].SourceL = 27;
            _7_1SDDSBarSourceLabels[3].SourceH = -1;
            _7_1SDDSBarSourceLabels[3].PositionL = BarPosition.Bar3_L;
            _7_1SDDSBarSourceLabels[3].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[3].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[3].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[3].Label = "Rc";

            _7_1SDDSBarSourceLabels[4].SourceL = 21;
            _7_1SDDSBarSourceLabels[4].SourceH = -1;
            _7_1SDDSBarSourceLabels[4].PositionL = BarPosition.Bar4_L;
            _7_1SDDSBarSourceLabels[4].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[4].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[4].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[4].Label = "R";

            _7_1SDDSBarSourceLabels[5].SourceL = 24;
            _7_1SDDSBarSourceLabels[5].SourceH = -1;
            _7_1SDDSBarSourceLabels[5].PositionL = BarPosition.Bar5_L;
            _7_1SDDSBarSourceLabels[5].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[5].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[5].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[5].Label = "Ls";

            _7_1SDDSBarSourceLabels[6].SourceL = 25;
            _7_1SDDSBarSourceLabels[6].SourceH = -1;
            _7_1SDDSBarSourceLabels[6].PositionL = BarPosition.Bar6_L;
            _7_1SDDSBarSourceLabels[6].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[6].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[6].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[6].Label = "Rs";

            _7_1SDDSBarSourceLabels[7].SourceL = 23;
            _7_1SDDSBarSourceLabels[7].SourceH = -1;
            _7_1SDDSBarSourceLabels[7].PositionL = BarPosition.Bar7_L;
            _7_1SDDSBarSourceLabels[7].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[7].ColorL = BarColor.Yellow;
            _7_1SDDSBarSourceLabels[7].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[7].Label = "LF";

            _7_1SDDSBarSourceLabels[8].SourceL = 28;
            _7_1SDDSBarSourceLabels[8].SourceH = -1;
            _7_1SDDSBarSourceLabels[8].PositionL = BarPosition.Bar8_L;
            _7_1SDDSBarSourceLabels[8].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[8].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[8].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[8].Label = "HI";

            _7_1SDDSBarSourceLabels[9].SourceL = 29;
            _7_1SDDSBarSourceLabels[9].SourceH = -1;
            _7_1SDDSBarSourceLabels[9].PositionL = BarPosition.Bar9_L;
            _7_1SDDSBarSourceLabels[9].PositionH = BarPosition.Bar_None;
            _7_1SDDSBarSourceLabels[9].ColorL = BarColor.Green;
            _7_1SDDSBarSourceLabels[9].ColorH = BarColor.None;
            _7_1SDDSBarSourceLabels[9].Label = "VI";
            #endregion
            #region 7.1 biamp digital sound labels
            // The 7.1 biamp table: entries 0 to 2 are the same bar pairs as in the 5.1 biamp
            // table, and entries 3 to 9 match the 7.1 table.
            _7_1DSBiampBarSourceLabels = new BarSourceLabel[NumOfBarSouceLabels];
            for (int i = 0; i < _7_1DSBiampBarSourceLabels.Length; i++)
            {
                _7_1DSBiampBarSourceLabels[i] = new BarSourceLabel();
            }
            _7_1DSBiampBarSourceLabels[0].SourceL = 20;
            _7_1DSBiampBarSourceLabels[0].SourceH = 16;
            _7_1DSBiampBarSourceLabels[0].PositionL = BarPosition.Bar0_L;
            _7_1DSBiampBarSourceLabels[0].PositionH = BarPosition.Bar0_H;
            _7_1DSBiampBarSourceLabels[0].ColorL = BarColor.Yellow;
            _7_1DSBiampBarSourceLabels[0].ColorH = BarColor.Blue;
            _7_1DSBiampBarSourceLabels[0].Label = "L";

            _7_1DSBiampBarSourceLabels[1].SourceL = 22;
            _7_1DSBiampBarSourceLabels[1].SourceH = 18;
            _7_1DSBiampBarSourceLabels[1].PositionL = BarPosition.Bar1_L;
            _7_1DSBiampBarSourceLabels[1].PositionH = BarPosition.Bar1_H;
            _7_1DSBiampBarSourceLabels[1].ColorL = BarColor.Yellow;
            _7_1DSBiampBarSourceLabels[1].ColorH = BarColor.Blue;
            _7_1DSBiampBarSourceLabels[1].Label = "C";

            _7_1DSBiampBarSourceLabels[2].SourceL = 21;
            _7_1DSBiampBarSourceLabels[2].SourceH = 17;
            _7_1DSBiampBarSourceLabels[2].PositionL = BarPosition.Bar2_L;
            _7_1DSBiampBarSourceLabels[2].PositionH = BarPosition.Bar2_H;
            _7_1DSBiampBarSourceLabels[2].ColorL = BarColor.Yellow;
            _7_1DSBiampBarSourceLabels[2].ColorH = BarColor.Blue;
            _7_1DSBiampBarSourceLabels[2].Label = "R";

            _7_1DSBiampBarSourceLabels[3].SourceL = 24;
            _7_1DSBiampBarSourceLabels[3].SourceH = -1;
            _7_1DSBiampBarSourceLabels[3].PositionL = BarPosition.Bar3_L;
            _7_1DSBiampBarSourceLabels[3].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[3].ColorL = BarColor.Green;
            _7_1DSBiampBarSourceLabels[3].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[3].Label = "Ls";

            _7_1DSBiampBarSourceLabels[4].SourceL = 25;
            _7_1DSBiampBarSourceLabels[4].SourceH = -1;
            _7_1DSBiampBarSourceLabels[4].PositionL = BarPosition.Bar4_L;
            _7_1DSBiampBarSourceLabels[4].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[4].ColorL = BarColor.Green;
            _7_1DSBiampBarSourceLabels[4].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[4].Label = "Rs";

            _7_1DSBiampBarSourceLabels[5].SourceL = 26;
            _7_1DSBiampBarSourceLabels[5].SourceH = -1;
            _7_1DSBiampBarSourceLabels[5].PositionL = BarPosition.Bar5_L;
            _7_1DSBiampBarSourceLabels[5].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[5].ColorL = BarColor.Green;
            _7_1DSBiampBarSourceLabels[5].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[5].Label = "Lr";

            _7_1DSBiampBarSourceLabels[6].SourceL = 27;
            _7_1DSBiampBarSourceLabels[6].SourceH = -1;
            _7_1DSBiampBarSourceLabels[6].PositionL = BarPosition.Bar6_L;
            _7_1DSBiampBarSourceLabels[6].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[6].ColorL = BarColor.Green;
            _7_1DSBiampBarSourceLabels[6].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[6].Label = "Rr";

            _7_1DSBiampBarSourceLabels[7].SourceL = 23;
            _7_1DSBiampBarSourceLabels[7].SourceH = -1;
            _7_1DSBiampBarSourceLabels[7].PositionL = BarPosition.Bar7_L;
            _7_1DSBiampBarSourceLabels[7].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[7].ColorL = BarColor.Yellow;
            _7_1DSBiampBarSourceLabels[7].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[7].Label = "LF";

            _7_1DSBiampBarSourceLabels[8].SourceL = 28;
            _7_1DSBiampBarSourceLabels[8].SourceH = -1;
            _7_1DSBiampBarSourceLabels[8].PositionL = BarPosition.Bar8_L;
            _7_1DSBiampBarSourceLabels[8].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[8].ColorL = BarColor.Green;
            _7_1DSBiampBarSourceLabels[8].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[8].Label = "HI";

            _7_1DSBiampBarSourceLabels[9].SourceL = 29;
            _7_1DSBiampBarSourceLabels[9].SourceH = -1;
            _7_1DSBiampBarSourceLabels[9].PositionL = BarPosition.Bar9_L;
            _7_1DSBiampBarSourceLabels[9].PositionH = BarPosition.Bar_None;
            _7_1DSBiampBarSourceLabels[9].ColorL = BarColor.Green;
            _7_1DSBiampBarSourceLabels[9].ColorH = BarColor.None;
            _7_1DSBiampBarSourceLabels[9].Label = "VI";
            #endregion
        }
        #endregion

        #region public methods
        /// <summary>
        /// Stores the auditorium whose Config and Connection SetBarGraphDisplay will use. Any value
        /// is accepted, including null, and assigning a different auditorium later sends later
        /// layouts over its connection instead.
        /// </summary>
        public void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        /// <summary>
        /// Sends the layout for chConfig to the unit. It returns without sending anything when the
        /// config defers unit updates or the connection is not connected, and nothing is kept for a
        /// later attempt. Command order is: ten bar_label lines, then bar_source, bar_x and (where
        /// sent) bar_color for each slot, then display_refresh.
        /// </summary>
        public void SetBarGraphDisplay(ChannelConfiguration chConfig)
        {
            BarSourceLabel[] table;
            string markup = "";

            // The deferral check comes first, so a deferred update sends nothing even when
            // connected. The layout reaches the unit only on a later call made after deferral
            // ends.
            if (!_auditorium.Config.DeferUnitUpdate)
            {
                // Connected is read once here; every command below is built against this same
                // Connection even though each is dispatched separately.
                if (_auditorium.Connection.Connected)
                {
                    // Maps the configuration to its table. The tables are arrays, so table refers
                    // to the stored entries rather than to a copy.
                    switch (chConfig)
                    {
                        case ChannelConfiguration.chConfigDriveIn:
                            table = _driveInBarSourceLabels;
                            break;
                        case ChannelConfiguration.ChConfig5_1:
                            table = _5_1BarSourceLabels;
                            break;
                        case ChannelConfiguration.ChConfig5_1Biamp:
                            table = _5_1BiampBarSourceLabels;
                            break;
                        case ChannelConfiguration.ChConfig7_1SDDS:
                            table = _7_1SDDSBarSourceLabels;
                            break;
                        case ChannelConfiguration.ChConfig7_1DS:
                            table = _7_1DSBarSourceLabels;
                            break;
                        case ChannelConfiguration.chConfig7_1DSBiamp:
                            table = _7_1DSBiampBarSourceLabels;
                            break;
                        // Any configuration not listed above gets the 5.1 layout rather than an
                        // error.
                        default:
                            table = _5_1BarSourceLabels;
                            break;
                    }

                    // Labels go out by entry index 0 to 9 in every configuration, before any bar
                    // settings. In the biamp layouts the label index follows the entry, not the
                    // bar slot: label 3 is Ls, while Ls's bar is slot 6.
                    for (int i = 0; i < table.Length; i++)
                    {
                        // Message format is the command name, a tab, the index, a tab, then the
                        // value. For example, entry 1 of the 5.1 table yields jsd60.sys.bar_label,
                        // tab, 1, tab, C.
                        markup = string.Format("jsd60.sys.bar_label\t{0}\t{1}", i, table[i].Label);
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, markup);
                        // Each command is a new JSDCommand bound to the current connection and
                        // handed to the shared IOCP dispatcher in the order written here.
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    }

                    // Only the two biamp configurations split entries 0 to 2 into two bars each.
                    // Slot numbers then run ahead of entry indices, which is why a separate
                    // counter is used.
                    if (chConfig == JSD60Lib.Model.Config.ChannelConfiguration.ChConfig5_1Biamp ||
                        chConfig == JSD60Lib.Model.Config.ChannelConfiguration.chConfig7_1DSBiamp)
                    {
                        // j is the bar slot number. It advances twice per entry in the first loop
                        // and once per entry in the second, ending at 13: slots 0 to 5 hold the
                        // three pairs and slots 6 to 12 hold entries 3 to 9.
                        int j = 0;
                        // Exactly three entries are treated as pairs. This count is fixed in code
                        // rather than taken from SourceH, so a pair placed at entry 3 or later in
                        // a biamp table would have only its low bar sent.
                        for (int i = 0; i < 3; i++)
                        {
                            // Low bar of entry i: its source, x position and color all go to slot
                            // j.
                            markup = string.Format("jsd60.sys.bar_source\t{0}\t{1}", j, table[i].SourceL);
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                            
                            markup = string.Format("jsd60.sys.bar_x\t{0}\t{1}", j, (int)table[i].PositionL);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            // j++ is a post-increment, so this color uses the same slot as the two
                            // lines above and j moves on only afterwards. Moving the increment to
                            // another line would put colors or positions onto the wrong bar.
                            markup = string.Format("jsd60.sys.bar_color\t{0}\t{1}", j++, (int)table[i].ColorL);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);


                            // High bar of the same entry, in the next slot. For i = 0 this sends
                            // source 16, x 11 and color 6 (Blue) to slot 1, right after source 20,
                            // x 0 and color 4 (Yellow) went to slot 0.
                            markup = string.Format("jsd60.sys.bar_source\t{0}\t{1}", j, table[i].SourceH);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                            
                            markup = string.Format("jsd60.sys.bar_x\t{0}\t{1}", j, (int)table[i].PositionH);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            markup = string.Format("jsd60.sys.bar_color\t{0}\t{1}", j++, (int)table[i].ColorH);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                        // Remaining entries have one bar each and continue from slot 6. Entry 3
                        // sends source 24, x 66 and color 5 to slot 6, and entry 9 ends at slot
                        // 12. SourceH and PositionH of these entries are not sent.
                        for (int i = 3; i < table.Length; i++)
                        {
                            markup = string.Format("jsd60.sys.bar_source\t{0}\t{1}", j, table[i].SourceL);
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            markup = string.Format("jsd60.sys.bar_x\t{0}\t{1}", j, (int)table[i].PositionL);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            markup = string.Format("jsd60.sys.bar_color\t{0}\t{1}", j++, (int)table[i].ColorL);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }
                    else
                    {
                        // Non-biamp layouts map entry i straight to slot i using only the low
                        // bar's fields, so slots 0 to 9 are written.
                        for (int i = 0; i < table.Length; i++)
                        {
                            markup = string.Format("jsd60.sys.bar_source\t{0}\t{1}", i, table[i].SourceL);
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            markup = string.Format("jsd60.sys.bar_x\t{0}\t{1}", i, (int)table[i].PositionL);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            markup = string.Format("jsd60.sys.bar_color\t{0}\t{1}", i, (int)table[i].ColorL);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                        // Writes slots 10 to 12, the three slots beyond the table that the biamp
                        // layout fills, with source 255 and x Bar_None (219). No color is sent for
                        // them. The bound table.Length + 3 keeps both paths at thirteen slots.
                        for (int i = table.Length; i < table.Length + 3; i++)
                        {
                            markup = string.Format("jsd60.sys.bar_source\t{0}\t{1}", i, 255);
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                            markup = string.Format("jsd60.sys.bar_x\t{0}\t{1}", i, (int)BarPosition.Bar_None);
                            cmd = new JSDCommand(_auditorium.Connection, markup);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }

                    // Sent last, after every label and bar command has been dispatched, and only
                    // in the connected, non-deferred case.
                    markup = "jsd60.sys.display_refresh";
                    JSDCommand cmd1 = new JSDCommand(_auditorium.Connection, markup);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd1);
                }
            }
        }
        #endregion

    }
}
