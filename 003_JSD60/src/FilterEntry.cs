using System;

//	display - the text presented for a configuration file type in the save file dialog,
//	for instance "CL5610-Patron/Chorus (CL5610 - PC.ini)".
//	extension - a string containing the valid extension for the type of configuration file,
//	for instance "*.ini".

namespace JSD60
{
    /// <summary>
    /// One file-type choice for the save dialog: the text the user sees plus its extension pattern.
    /// </summary>
    public class FilterEntry
    {
      
        private String display;
        public String Display
        {
            get { return display; }
        }

        /// <summary>
        /// The field and property names are spelled "Extention", but the constructor parameter is
        /// spelled "extension".
        /// </summary>
        private string extention;
        public string Extention
        {
	        get { return extention; }
        }
        
        public FilterEntry(string display, string  extension)
        {
            this.display = display;
            this.extention = extension;
        }
    }
}
