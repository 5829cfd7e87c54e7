// Stand-in für License.UI.Error.ErrorHandler aus der Lizenzbibliothek des Herstellers.
namespace License.UI.Error
{
    using System;
    using System.Windows.Forms;

    public class ErrorHandler
    {
        private Serilog.ILogger logger;

        /// <summary>
        /// Ein Handler, der Fehler in den Serilog Logger schreibt statt sie anzuzeigen.
        /// </summary>
        public ErrorHandler Serilog(Serilog.ILogger logger)
        {
            return new ErrorHandler { logger = logger };
        }

        public void Run(Exception ex)
        {
            if (logger != null)
                logger.Error(ex, "Fehler: {Message}", ex.Message);
            else
                MessageBox.Show(ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
