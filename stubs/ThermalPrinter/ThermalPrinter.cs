// Stand-in for the fiscal printer, which can't be had here: a pseudo-terminal that answers the
// POSNET Thermal protocol as the drivers speak it, and prints to the console and to Lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    public class ThermalPrinter
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);

        [DllImport("libc")]
        private static extern IntPtr ttyname(int fd);

        private readonly FileStream master;
        private List<string> bill;
        private decimal billTotal;
        private int reportBills;
        private decimal reportTotal;

        /// <summary>The slave's path, which a SerialPort opens.</summary>
        public string PortName { get; private set; }

        public List<string> Lines { get; private set; }

        /// <summary>Opens the pty; the slave stays open here, so the master never reads EIO.</summary>
        public ThermalPrinter()
        {
            if (openpty(out int masterFd, out int slaveFd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
                throw new IOException("openpty failed: " + Marshal.GetLastWin32Error());
            this.master = new FileStream(new SafeFileHandle((IntPtr)masterFd, true), FileAccess.ReadWrite, 0);
            this.PortName = Marshal.PtrToStringAnsi(ttyname(slaveFd));
            this.Lines = new List<string>();
        }

        /// <summary>Answers on a background thread from now on.</summary>
        public void Start()
        {
            new Thread(this.Answer) { IsBackground = true }.Start();
        }

        private void Answer()
        {
            int code = 0;
            while (true)
            {
                int b = this.master.ReadByte();
                if (b == 0x10)
                    this.master.Write(new byte[] { 0x74 }, 0, 1);
                if (b != 0x1b || this.master.ReadByte() != 'P')
                    continue;
                List<byte> frame = new List<byte>();
                while (frame.Count < 2 || frame[frame.Count - 2] != 0x1b || frame[frame.Count - 1] != '\\')
                    frame.Add((byte)this.master.ReadByte());
                int cc = 255;
                for (int i = 0; i < frame.Count - 4; i++)
                    cc ^= frame[i];
                string text = Encoding.Latin1.GetString(frame.ToArray(), 0, frame.Count - 2);
                string body = text.Substring(0, text.Length - 2);
                if (text.Substring(text.Length - 2) != cc.ToString("X2"))
                    code = 2;
                else if (body == "1#n")
                {
                    byte[] reply = Encoding.Latin1.GetBytes("\u001bP1#E" + code + "\u001b\\");
                    this.master.Write(reply, 0, reply.Length);
                }
                else
                    code = this.Execute(body);
            }
        }

        /// <summary>Runs one command and gives back its error code, 0 for none.</summary>
        private int Execute(string body)
        {
            Match command = Regex.Match(body, @"^[\d;]*(\$h|\$l|\$e|\$d|#r)(.*)$", RegexOptions.Singleline);
            string[] fields = command.Groups[2].Value.Split('\r', '/');
            switch (command.Groups[1].Value)
            {
                case "$h":
                    this.bill = new List<string>();
                    this.billTotal = 0;
                    return 0;
                case "$l":
                    if (this.bill == null)
                        return 21;
                    decimal quantity = decimal.Parse(fields[1], CultureInfo.InvariantCulture);
                    decimal price = decimal.Parse(fields[3], CultureInfo.InvariantCulture);
                    decimal gross = decimal.Parse(fields[4], CultureInfo.InvariantCulture);
                    if (gross != Math.Round(quantity * price, 2, MidpointRounding.AwayFromZero))
                        return 20;
                    this.bill.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} x {2:0.00} = {3:0.00} {4}", fields[0], quantity, price, gross, fields[2]));
                    this.billTotal += gross;
                    return 0;
                case "$e":
                    if (this.bill == null)
                        return 21;
                    if (decimal.Parse(fields[2], CultureInfo.InvariantCulture) != this.billTotal)
                        return 27;
                    this.bill.Add(string.Format(CultureInfo.InvariantCulture, "TOTAL {0:0.00}", this.billTotal));
                    this.bill.Add("BILL " + fields[0] + " CASHIER " + fields[1]);
                    this.bill.ForEach(this.Print);
                    this.reportBills++;
                    this.reportTotal += this.billTotal;
                    this.bill = null;
                    return 0;
                case "#r":
                    this.Print(string.Format(CultureInfo.InvariantCulture, "DAILY REPORT {0} bills, total {1:0.00}", this.reportBills, this.reportTotal));
                    this.reportBills = 0;
                    this.reportTotal = 0;
                    return 0;
                case "$d":
                    this.Print("DISPLAY " + command.Groups[2].Value);
                    return 0;
                default:
                    return 255;
            }
        }

        private void Print(string line)
        {
            Console.WriteLine(line);
            this.Lines.Add(line);
        }

        /// <summary>Starts one, links args[0] (when given) to its pty and runs until stopped.</summary>
        public static void Main(string[] args)
        {
            ThermalPrinter printer = new ThermalPrinter();
            printer.Start();
            string path = printer.PortName;
            if (args.Length > 0)
            {
                File.Delete(args[0]);
                File.CreateSymbolicLink(args[0], printer.PortName);
                path = args[0] + " -> " + path;
            }
            Console.WriteLine("ThermalPrinter stand-in on " + path);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
