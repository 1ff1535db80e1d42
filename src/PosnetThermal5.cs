/*
 * Turns request XML into POSNET Thermal frames and sends them over a serial port. Configure stores
 * the port name and baud rate that Send reads, so it must run before any print call. PrintBill
 * checks its required tags and the precision of every number while it builds its frames, so bad
 * input fails before the port is opened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Xml;

namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    /// <summary>
    /// Prints over a serial port in POSNET Thermal framing. Returns "" once the printer took every
    /// frame; every failure is thrown as FiscalPrinterException.
    /// </summary>
    public class PosnetThermal5
    {
        private const string ESC = "\u001b";
        private string portName;
        private int baudRate;

        /// <summary>
        /// The name is an XPath relative to the root element, and an absent tag and an empty one
        /// both give "", so callers treat them alike.
        /// </summary>
        private string getNode(XmlDocument doc, string name)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode(name);
            return node == null ? "" : node.InnerText;
        }

        public void Configure(XmlDocument doc)
        {
            this.portName = this.getNode(doc, "port");
            if (this.portName == "")
                throw new FiscalPrinterException(FiscalExceptionId.DriverIsNotConfiguredError);
            string baudRate = this.getNode(doc, "baudRate");
            this.baudRate = baudRate == "" ? 9600 : int.Parse(baudRate);
        }

        /// <summary>
        /// Validates the whole bill before anything is sent.
        /// </summary>
        public string PrintBill(XmlDocument doc)
        {
            string documentId = this.getNode(doc, "documentId");
            string cashier = this.getNode(doc, "cashier");
            string grossValue = this.getNode(doc, "grossValue");
            if (documentId == "")
                throw new FiscalPrinterException(FiscalExceptionId.MissingBillNumberError);
            if (cashier == "")
                throw new FiscalPrinterException(FiscalExceptionId.MissingCashierError);
            if (grossValue == "")
                throw new FiscalPrinterException(FiscalExceptionId.MissingGrossValueError);
            // Each item frame takes frames.Count as its number before it is added, so after the
            // 0$h header the items are numbered 1, 2 and so on in document order.
            List<string> frames = new List<string> { "0$h" };
            foreach (XmlNode item in doc.DocumentElement.SelectNodes("items/item"))
            {
                decimal quantity = this.parse(item["quantity"].InnerText, 3);
                decimal price = this.parse(item["price"].InnerText, 2);
                // Bread with quantity 1, price 3.50 and VAT A gives 1$lBread, CR, 1, CR,
                // A/3.50/3.50/. The last field is quantity times price rounded half away from
                // zero, so 0.333 × 1.50 = 0.4995 is sent as 0.50.
                frames.Add(string.Format(CultureInfo.InvariantCulture, "{0}$l{1}\r{2}\r{3}/{4:0.00}/{5:0.00}/",
                    frames.Count, item["name"].InnerText, quantity, item["vat"].InnerText, price,
                    Math.Round(quantity * price, 2, MidpointRounding.AwayFromZero)));
            }
            // The result is dropped: this only rejects a grossValue with more than two decimals,
            // and the closing frame carries the text as given.
            this.parse(grossValue, 2);
            frames.Add("1;0$e" + documentId + "\r" + cashier + "\r" + grossValue + "/");
            return this.Send(frames.ToArray());
        }

        public string PrintDailyReport(XmlDocument doc)
        {
            return this.Send("#r");
        }

        public string Display(XmlDocument doc)
        {
            return this.Send("1$d" + this.getNode(doc, "text"));
        }

        public string OpenAndClosePort()
        {
            return this.Send();
        }

        /// <summary>
        /// Rejects extra digits rather than rounding them: 7.505 rounded to two places differs from
        /// 7.505 and throws, while 3.500 equals 3.50 as a decimal and passes.
        /// </summary>
        private decimal parse(string value, int decimals)
        {
            decimal number = decimal.Parse(value, CultureInfo.InvariantCulture);
            if (Math.Round(number, decimals) != number)
                throw new FiscalPrinterException(FiscalExceptionId.PrinterPrecisionError);
            return number;
        }

        private void WriteFrame(SerialPort port, string body)
        {
            // The check value starts at 255 and is XORed with each encoded body byte. For "0$h"
            // the bytes 0x30, 0x24 and 0x68 take it to 0xCF, then 0xEB, then 0x83, written as
            // "83".
            int cc = 255;
            foreach (byte b in port.Encoding.GetBytes(body))
                cc ^= b;
            port.Write(ESC + "P" + body + cc.ToString("X2") + ESC + "\\");
        }

        /// <summary>
        /// Opens the port, reads the DLE status, then sends each frame and asks for its error code;
        /// a non-zero code stops the document there. The port is closed on every way out.
        /// </summary>
        private string Send(params string[] frames)
        {
            SerialPort port = new SerialPort(this.portName, this.baudRate);
            port.ReadTimeout = 5000;
            try
            {
                try
                {
                    port.Open();
                }
                catch (Exception)
                {
                    throw new FiscalPrinterException(FiscalExceptionId.UnableToConnectToPrinterError);
                }
                port.Write(new byte[] { 0x10 }, 0, 1);
                if (port.ReadByte() != 0x74)
                    throw new FiscalPrinterException(FiscalExceptionId.PrinterDLEError);
                foreach (string frame in frames)
                {
                    this.WriteFrame(port, frame);
                    // After each frame, the 1#n query asks for that frame's error code, so a
                    // rejected frame stops the loop before the next one is written.
                    this.WriteFrame(port, "1#n");
                    string answer = SerialPortHelper.ReadUntil(port, ESC + "\\");
                    // The digits after #E are the code, and a non-zero one is cast straight to
                    // FiscalExceptionId, so printer code 27 becomes an exception with Id 27.
                    int code = int.Parse(answer.Substring(answer.IndexOf("#E") + 2));
                    if (code != 0)
                        throw new FiscalPrinterException((FiscalExceptionId)code);
                }
                return "";
            }
            catch (System.TimeoutException)
            {
                throw new FiscalPrinterException(FiscalExceptionId.TimeoutException);
            }
            finally
            {
                port.Close();
            }
        }
    }
}
