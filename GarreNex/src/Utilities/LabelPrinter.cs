/*
 * Prints a three-line visitor badge through System.Drawing printing on the default printer and
 * reports failure as false instead of throwing. The paper size comes from the running window's
 * settings, which must be loaded before printBadge is called.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace GarreNex.Utilities
{
    /// <summary>
    /// Prints visitor badges on the system's default printer, on the paper size named by the
    /// labelTypeForPrintBadges setting when the printer has it.
    /// </summary>
    public class LabelPrinter
    {
        /// <summary>
        /// One shared instance serves the whole kiosk.
        /// </summary>
        private static readonly LabelPrinter instance = new LabelPrinter();

        public static LabelPrinter Instance
        {
            get { return instance; }
        }

        public bool HasPrinterConnected()
        {
            try
            {
                // Printers may be installed while no valid default exists. A new PrinterSettings
                // refers to the default printer, so both checks are needed.
                return PrinterSettings.InstalledPrinters.Count > 0 && new PrinterSettings().IsValid;
            }
            catch (Exception e)
            {
                LoggingManager.log.Error("Could not list the printers : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Prints the three lines, the last one smaller; false when printing failed.
        /// </summary>
        public bool printBadge(string firstLine, string secondLine, string footerLine)
        {
            try
            {
                using (var document = new PrintDocument())
                using (var large = new Font("Arial", 14, FontStyle.Bold))
                using (var small = new Font("Arial", 8))
                {
                    string labelType = Switcher.pageSwitcher.Settings.labelTypeForPrintBadges;
                    // The paper name is matched ignoring case. With no match, or no setting, the
                    // printer keeps its default paper.
                    PaperSize label = document.PrinterSettings.PaperSizes.Cast<PaperSize>()
                        .FirstOrDefault(p => string.Equals(p.PaperName, labelType, StringComparison.OrdinalIgnoreCase));
                    if (label != null)
                    {
                        document.DefaultPageSettings.PaperSize = label;
                    }
                    document.PrintPage += (s, e) =>
                    {
                        float x = e.MarginBounds.Left;
                        float y = e.MarginBounds.Top;
                        e.Graphics.DrawString(firstLine, large, Brushes.Black, x, y);
                        // Each line starts one large-font line height below the previous one, and
                        // the footer sits half a line further down.
                        y += large.GetHeight(e.Graphics);
                        e.Graphics.DrawString(secondLine, large, Brushes.Black, x, y);
                        y += large.GetHeight(e.Graphics) * 1.5f;
                        e.Graphics.DrawString(footerLine, small, Brushes.Black, x, y);
                        // Everything fits on one page, so printing stops after it.
                        e.HasMorePages = false;
                    };
                    // Any failure while printing is caught below and gives false. True only means
                    // the job was sent.
                    document.Print();
                }
                return true;
            }
            catch (Exception e)
            {
                LoggingManager.log.Error("Could not print the badge : " + e.Message);
                return false;
            }
        }
    }
}
