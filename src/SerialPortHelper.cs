/*
 * Reads one terminated line from a serial port with an overall timeout, made by retrying
 * one-second reads. The port's NewLine and ReadTimeout are changed for the call and restored
 * afterwards, even when the read throws.
 */
using System.IO.Ports;

namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    public class SerialPortHelper
    {

        private const int DEFAULT_TIMEOUT = 5000;

        public static string ReadUntil(SerialPort port, string terminatingCharacter)
        {
            return ReadUntil(port, terminatingCharacter, DEFAULT_TIMEOUT);
        }

        public static string ReadUntil(SerialPort port, string terminatingCharacter, int timeoutInMilliseconds)
        {
            string lineRead = null;
            bool done = false;
            int iteration = 0;

            int maxIterations;

            string oldNewLine = port.NewLine;
            int oldTimeout = port.ReadTimeout;
            port.NewLine = terminatingCharacter;
            // The overall timeout is spent in one-second reads, and a single timed-out read
            // triggers another try rather than failing the call.
            port.ReadTimeout = 1000;

            // This rounds up, so 5000 ms gives 5 tries and 2500 ms gives 2 + 1 = 3. A timeout of 0
            // gives 0, yet one read still runs before the first TimeoutException is rethrown.
            maxIterations = (timeoutInMilliseconds / port.ReadTimeout)
                + (timeoutInMilliseconds % port.ReadTimeout == 0 ? 0 : 1);

            try
            {
                while (!done)
                {
                    try
                    {
                        lineRead = port.ReadLine();
                        done = true;
                    }
                    catch (System.TimeoutException)
                    {
                        iteration += 1;
                        if (iteration >= maxIterations)
                        {
                            // The rethrow keeps the original stack trace, and the finally block
                            // still restores the port settings.
                            throw;
                        }
                    }
                }
            }
            finally
            {
                port.ReadTimeout = oldTimeout;
                port.NewLine = oldNewLine;
            }

            return lineRead;
        }
    }
}
