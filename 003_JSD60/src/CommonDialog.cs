using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace JSD60
{
    /// <summary>
    /// Open and save file dialogs over Microsoft.Win32's. Filter lists the file types offered, in
    /// order; FileName holds the chosen file after ShowOpen or ShowSave returns true.
    /// </summary>
    public class CommonDialog
    {
        private readonly List<FilterEntry> _filter = new List<FilterEntry>();

        public List<FilterEntry> Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// Given as a pattern such as "*.ini"; the dialog gets it without the "*.".
        /// </summary>
        public string DefaultExtension { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public bool ShowOpen(Window owner)
        {
            return Show(new OpenFileDialog(), owner);
        }

        public bool ShowSave(Window owner)
        {
            return Show(new SaveFileDialog(), owner);
        }

        /// <summary>
        /// FileName changes only when the user confirms a file; a cancelled dialog returns false.
        /// </summary>
        private bool Show(FileDialog dialog, Window owner)
        {
            // "Display|Extention|Display|Extention", one pair per entry.
            StringBuilder filter = new StringBuilder();
            foreach (FilterEntry entry in _filter)
            {
                if (filter.Length > 0)
                    filter.Append('|');
                filter.Append(entry.Display).Append('|').Append(entry.Extention);
            }
            dialog.Filter = filter.ToString();

            if (DefaultExtension != null)
                dialog.DefaultExt = DefaultExtension.TrimStart('*', '.');
            if (InitialDirectory != null)
                dialog.InitialDirectory = InitialDirectory;
            if (FileName != null)
                dialog.FileName = FileName;

            if (dialog.ShowDialog(owner) != true)
                return false;

            FileName = dialog.FileName;
            return true;
        }
    }
}
