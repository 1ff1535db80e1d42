/*
 * Runs whole jobs through FiscalPrinterExecute against a ThermalPrinter on a pseudo-terminal,
 * checking both the result fields and the lines the printer recorded. Each test builds its own
 * printer, so Lines and the report counters start empty. The bill, report and display cases run
 * under both factory names, and every error case also asserts that nothing was printed.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using FiscalPrinterSelfHosted.FiscalPrinter;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Bill's grossValue of 7.50 is 3.50 + 2 × 2.00, the sum the printer checks at the closing
    /// frame, so changing the items means changing it too.
    /// </summary>
    private const string Items = "<items><item><name>Bread</name><quantity>1</quantity><price>3.50</price><vat>A</vat></item>"
        + "<item><name>Milk</name><quantity>2</quantity><price>2.00</price><vat>B</vat></item></items>";
    private const string Bill = "<documentId>17</documentId><cashier>Anna</cashier><grossValue>7.50</grossValue>" + Items;
    private const string Posnet = "<root><fiscalPrinterFactory>POSNETTHERMAL5</fiscalPrinterFactory><documentType>";
    /// <summary>
    /// Posnet stops inside documentType and PosnetBill stops inside the root, so each case appends
    /// the rest; {0} takes the port name.
    /// </summary>
    private const string PosnetBill = Posnet + "bill</documentType><port>{0}</port>";

    private static ThermalPrinter Started()
    {
        ThermalPrinter printer = new ThermalPrinter();
        printer.Start();
        return printer;
    }

    private static string Request(string factory, string documentType, ThermalPrinter printer, string tags)
    {
        return string.Format("<root><fiscalPrinterFactory>{0}</fiscalPrinterFactory><documentType>{1}</documentType><port>{2}</port>{3}</root>",
            factory, documentType, printer.PortName, tags);
    }

    [Theory]
    [InlineData("POSNETTHERMAL5")]
    [InlineData("ELZAB")]
    public void BillPrintsEveryItemTotalNumberAndCashierOnce(string factory)
    {
        ThermalPrinter printer = Started();
        FiscalPrinterExecute execute = new FiscalPrinterExecute(Request(factory, "bill", printer, Bill));
        FiscalPrinterResult result = execute.Execute();
        Assert.True(string.IsNullOrEmpty(result.errorMessage));
        Assert.Equal(factory + " - wydruk paragonu..", result.stateOpen);
        string[] printed = { "Bread 1 x 3.50 = 3.50 A", "Milk 2 x 2.00 = 4.00 B", "TOTAL 7.50", "BILL 17 CASHIER Anna" };
        Assert.Equal(printed, printer.Lines);
        // Running the same instance again is expected to be refused, and Lines staying unchanged
        // shows that nothing was printed twice.
        Assert.Equal("Dokument już jest zafiskalizowany!", execute.Execute().errorMessage);
        Assert.Equal(printed, printer.Lines);
    }

    [Theory]
    [InlineData("POSNETTHERMAL5")]
    [InlineData("ELZAB")]
    public void DailyReportCountsTheBillsSinceTheLastOne(string factory)
    {
        ThermalPrinter printer = Started();
        new FiscalPrinterExecute(Request(factory, "bill", printer, Bill)).Execute();
        FiscalPrinterResult result = new FiscalPrinterExecute(Request(factory, "dailyReport", printer, "")).Execute();
        Assert.True(string.IsNullOrEmpty(result.errorMessage));
        Assert.Equal(factory + " - wydruk raportu dniowego..", result.stateOpen);
        Assert.Equal("DAILY REPORT 1 bills, total 7.50", printer.Lines[printer.Lines.Count - 1]);
    }

    [Theory]
    [InlineData("POSNETTHERMAL5")]
    [InlineData("ELZAB")]
    public void DisplayShowsTheText(string factory)
    {
        ThermalPrinter printer = Started();
        FiscalPrinterResult result = new FiscalPrinterExecute(Request(factory, "display", printer, "<text>Welcome</text>")).Execute();
        Assert.True(string.IsNullOrEmpty(result.errorMessage));
        Assert.Equal(new[] { "DISPLAY Welcome" }, printer.Lines);
    }

    [Fact]
    public void CheckOpensReadsTheStatusAndCloses()
    {
        ThermalPrinter printer = Started();
        FiscalPrinterResult result = new FiscalPrinterExecute(Request("POSNETTHERMAL5", "check", printer, "")).Execute();
        Assert.Equal("", result.errorMessage);
        Assert.Equal("POSNETTHERMAL5 - check..", result.stateOpen);
        Assert.Empty(printer.Lines);
    }

    [Fact]
    public async Task ListenerAnswersEveryPostWithTheResultXml()
    {
        // Main never returns, so it runs on a background thread and on its own port.
        new Thread(() => Program.Main(new[] { "http://localhost:18080/" })) { IsBackground = true }.Start();
        HttpClient client = new HttpClient();
        string answer = null;
        // Retries while the listener is not yet up: the filter lets 50 failures wait 100 ms each,
        // and the 51st failure propagates.
        for (int attempt = 0; answer == null; attempt++)
        {
            try
            {
                answer = await (await client.PostAsync("http://localhost:18080/", new StringContent("not xml"))).Content.ReadAsStringAsync();
            }
            catch (HttpRequestException) when (attempt < 50)
            {
                await Task.Delay(100);
            }
        }
        // A body that is not XML still gets result XML back, with the XML parser's message in
        // errorMessage.
        Assert.Equal("<root><stateOpen>Budowa xml z posta</stateOpen><stateClose></stateClose><errorMessage>Data at the root level is invalid. Line 1, position 1."
            + "</errorMessage><errorComment></errorComment></root>", answer);
    }

    [Fact]
    public void ResultXmlKeepsAMessageWithALessThanSignAsText()
    {
        // The parser's message quotes '<', so parsing the answer with XDocument shows that toXml
        // kept it as text.
        string xml = new FiscalPrinterExecute("<a><<b/></a>").Execute().toXml();
        Assert.StartsWith("Name cannot begin with the '<' character", XDocument.Parse(xml).Root.Element("errorMessage").Value);
    }

    /// <summary>
    /// With no port tag the expected code is #257, an unopenable device gives #256, and a printer
    /// that was never started lets the status read time out with #258. A missing documentId,
    /// cashier or grossValue gives #260 to #262, and 7.505 gives #263, all before sending. 9.99
    /// reaches the printer, which refuses the closing frame with 27 because the items add up to
    /// 7.50.
    /// </summary>
    [Theory]
    [InlineData("<root><port>{0}</port></root>", true, "Nie zdefiniowany model drukarki fiskalnej")]
    [InlineData(Posnet + "invoice</documentType><port>{0}</port></root>", true, "POSNETTHERMAL5 - nie zdefiniowany documentType")]
    [InlineData("<root><fiscalPrinterFactory>ELZAB</fiscalPrinterFactory><documentType>invoice</documentType><port>{0}</port></root>", true, "ELZAB - nie zdefiniowany documentType")]
    [InlineData(Posnet + "bill</documentType>" + Bill + "</root>", true, "#257")]
    [InlineData(Posnet + "check</documentType><port>/dev/ttyNONE</port></root>", true, "#256")]
    [InlineData(Posnet + "check</documentType><port>{0}</port></root>", false, "#258")]
    [InlineData(PosnetBill + "<documentId>17</documentId><grossValue>7.50</grossValue>" + Items + "</root>", true, "#260")]
    [InlineData(PosnetBill + "<cashier>Anna</cashier><grossValue>7.50</grossValue>" + Items + "</root>", true, "#261")]
    [InlineData(PosnetBill + "<documentId>17</documentId><cashier>Anna</cashier>" + Items + "</root>", true, "#262")]
    [InlineData(PosnetBill + "<documentId>17</documentId><cashier>Anna</cashier><grossValue>7.505</grossValue>" + Items + "</root>", true, "#263")]
    [InlineData(PosnetBill + "<documentId>17</documentId><cashier>Anna</cashier><grossValue>9.99</grossValue>" + Items + "</root>", true, "#27")]
    public void ErrorsAreAnsweredAndNothingIsPrinted(string body, bool answering, string errorMessage)
    {
        ThermalPrinter printer = answering ? Started() : new ThermalPrinter();
        Assert.Equal(errorMessage, new FiscalPrinterExecute(string.Format(body, printer.PortName)).Execute().errorMessage);
        // Lines stays empty even for #27, since the printer adds a bill to Lines only when its
        // closing frame is accepted.
        Assert.Empty(printer.Lines);
    }

    [Fact]
    public void ReadUntilTimesOutAfterWholeSlicesAndRestoresThePort()
    {
        // This printer is never started, so reads get nothing back. NewLine and ReadTimeout are
        // set to values the test can check ReadUntil leaves in place.
        SerialPort port = new SerialPort(new ThermalPrinter().PortName) { NewLine = "X", ReadTimeout = 700 };
        port.Open();
        Stopwatch watch = Stopwatch.StartNew();
        Assert.Throws<TimeoutException>(() => SerialPortHelper.ReadUntil(port, "\u001b\\", 1500));
        // The range admits three whole 700 ms slices (2100 ms), but not two slices (1400 ms) or a
        // stop at the 1500 ms asked for.
        Assert.InRange(watch.ElapsedMilliseconds, 1900, 2900);
        Assert.Equal("X", port.NewLine);
        Assert.Equal(700, port.ReadTimeout);
        port.Close();
    }
}
