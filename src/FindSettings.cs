/*
 * Looks up and rewrites values in the shared FormStart.SETTINGS table, whose row 0 holds setting
 * names and row 1 their values, one setting per column. All four methods walk the columns with the
 * same case-insensitive compare and stop at the first match. The getters return that value or an
 * empty string, and the setters overwrite it and report true or false. When no column matches, the
 * operator is shown a notice to add the setting, and the overloads with hidemessage can suppress
 * it.
 */
using System;
using System.Windows.Forms;

namespace AutoTester3
{
    public class FindSettings
    {
        public int line;

        public FindSettings()
        {
        }

        ~FindSettings()
        {
        }
        /// <summary>
        /// Finds value of setting by reading SETTINGS. If not found nor in settingsfile, throws MessageBox.
        /// </summary>
        /// <param name="parameter">Searched parameter.</param>
        public string FindValueOf(string parameter)
        {
            // Length counts every element of the two-dimensional array, so i runs past the last
            // column; with 3 columns Length is 6, and at i = 3 the indexer throws, which sends
            // control to the catch that shows the notice and ends the search.
            for (int i = 0; i < FormStart.SETTINGS.Length; i++)
            {
                try
                {
                    // Both sides are lowered so that names match regardless of case; a null name
                    // in the table or a null parameter also throws here and ends the search at
                    // that column, before any later columns are checked.
                    if (FormStart.SETTINGS[0, i].ToLower() == parameter.ToLower())
                    {
                        return FormStart.SETTINGS[1, i];
                    }
                }
                catch
                {
                    MessageBox.Show("Nebyl nalezen nastavovací parametr:\r\n\r\n" + parameter + "\r\n\r\nDoplňte do nastavovací tabulky.");
                    break;
                }
            }
            // Reached after the catch breaks out, or with no notice at all when the table has no
            // columns and Length is zero.
            return "";
        }


        /// <summary>
        /// Finds value of setting by reading SETTINGS. If not found nor in settingsfile, throws MessageBox.
        /// </summary>
        /// <param name="parameter">Searched parameter.</param>
        /// <param name="hidemessage">If true, doesn t show the messagebox.</param>
        public string FindValueOf(string parameter, bool hidemessage)
        {
            // Searches exactly like the overload above, but passing true keeps a failed lookup
            // silent.
            for (int i = 0; i < FormStart.SETTINGS.Length; i++)
            {
                try
                {
                    if (FormStart.SETTINGS[0, i].ToLower() == parameter.ToLower())
                    {
                        return FormStart.SETTINGS[1, i];
                    }
                }
                catch
                {
                    if (!hidemessage)
                    {
                        MessageBox.Show("Nebyl nalezen nastavovací parametr:\r\n\r\n" + parameter + "\r\n\r\nDoplňte do nastavovací tabulky.");
                    }
                    break;
                }
            }
            return "";
        }


        /// <summary>
        /// Sets new value into array
        /// </summary>
        public bool SetValueOf(string parameter, string value)
        {
            for (int i = 0; i < FormStart.SETTINGS.Length; i++)
            {
                try
                {
                    if (FormStart.SETTINGS[0, i].ToLower() == parameter.ToLower())
                    {
                        // The value is written into the shared table in place, so later
                        // FindValueOf calls for this name return it.
                        FormStart.SETTINGS[1, i] = value;
                        return true;
                    }
                }
                catch
                {
                    MessageBox.Show("Nebyl nalezen nastavovací parametr:\r\n\r\n" + parameter + "\r\n\r\nDoplňte do nastavovací tabulky.");
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets new value into array
        /// </summary>
        /// <param name="hidemessage">If true, doesn t show the messagebox.</param>
        public bool SetValueOf(string parameter, string value, bool hidemessage)
        {
            for (int i = 0; i < FormStart.SETTINGS.Length; i++)
            {
                try
                {
                    if (FormStart.SETTINGS[0, i].ToLower() == parameter.ToLower())
                    {
                        FormStart.SETTINGS[1, i] = value;
                        return true;
                    }
                }
                catch
                {
                    // Passing true lets callers probe for optional settings without a notice
                    // popping up.
                    if (!hidemessage)
                    {
                        MessageBox.Show("Nebyl nalezen nastavovací parametr:\r\n\r\n" + parameter + "\r\n\r\nDoplňte do nastavovací tabulky.");
                    }
                    break;
                }
            }
            return false;
        }
    }
}
