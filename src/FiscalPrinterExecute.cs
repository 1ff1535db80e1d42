/*
 * Parses a posted XML request, picks a printer driver from its fiscalPrinterFactory tag, runs the
 * action named by documentType, and returns the outcome as a FiscalPrinterResult. The constructor
 * only parses the XML and stores its tags. Execute then sends the request to the ELZAB or
 * POSNETTHERMAL5 driver and copies errorMessage and stateOpen into a new result. Exceptions from
 * parsing and from the drivers are caught and kept in errorMessage. stateOpen is set before each
 * step, so after a failure it names the step that was running.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    public class FiscalPrinterExecute
    {
        private string errorMessage;
        private string fiscalPrinterFactory;
        private string stateOpen;
        private string stateClose;
        private string errorComment;
        private XmlDocument doc;
        private string body;
        /// <summary>
        /// Starts at 0 and becomes 1 after a bill prints, so a second "bill" call on the same
        /// instance gets an error message instead of a second print.
        /// </summary>
        private int status;

        private FiscalPrinterResult result;

        public string documentType { get; set; }

        public string documentID { get; set; }

        /// <summary>
        /// The name is an XPath relative to the root element, so the tag must be a direct child of
        /// it; for example &lt;root&gt;&lt;documentType&gt;bill&lt;/documentType&gt;&lt;/root&gt;
        /// gives "bill". A missing tag gives "" instead of null.
        /// </summary>
        private string getNode(XmlDocument doc, string name)
        {
          XmlNode node = doc.DocumentElement.SelectSingleNode(name);
          return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// If LoadXml throws, doc and the tag fields stay null, errorMessage holds the parser
        /// message, and stateOpen still names the XML-building step.
        /// </summary>
        private void Init(string body)
        {
            try
            {
                this.stateOpen = "Budowa xml z posta";
                XmlDocument document = new XmlDocument();
                document.LoadXml(body);
                this.stateOpen = "Wyodrebnienie tagów z xml";
                this.fiscalPrinterFactory = this.getNode(document, "fiscalPrinterFactory");
                this.documentType = this.getNode(document, "documentType");
                this.documentID = this.getNode(document, "documentId");
                this.doc = document;
                this.body = body;
            }
            catch (Exception ex)
            {
                this.errorMessage = ex.Message;
            }
        }

        private void ExecuteCommand()
        {
            try
            {
                // A parse error kept by Init skips every driver call, so Execute only reports that
                // error.
                if (string.IsNullOrWhiteSpace(this.errorMessage))
                {
                    // After a successful parse this is never null, because getNode returns ""; an
                    // empty or unknown model reaches the inner else branch.
                    if (this.fiscalPrinterFactory != null)
                    {
                        if (this.fiscalPrinterFactory != "POSNETTHERMAL5")
                        {
                            if (this.fiscalPrinterFactory == "ELZAB")
                            {
                                this.stateOpen = "ELZAB - inicjacja drukarki..";
                                Elzab elzab = new Elzab();
                                this.stateOpen = "ELZAB - pobranie konfiguracji ELZAB..";
                                // Configure reads its settings from the same request document;
                                // anything it throws is caught by the handlers at the end of this
                                // method.
                                elzab.Configure(this.doc);
                                switch (this.documentType)
                                {
                                    case "bill":
                                    this.stateOpen = "ELZAB - wydruk paragonu..";
                                    // PrintBill returns no value here, so status is set to 1
                                    // whenever it returns without throwing.
                                    if (this.status == 0)
                                    {
                                      elzab.PrintBill(this.doc);
                                      this.status = 1;
                                      break;
                                    }
                                    this.errorMessage = "Dokument już jest zafiskalizowany!";
                                    break;
                                case "dailyReport":
                                    this.stateOpen = "ELZAB - wydruk raportu dniowego..";
                                    elzab.PrintDailyReport(this.doc);
                                    break;
                                case "display":
                                    this.stateOpen = "ELZAB - display..";
                                    elzab.Display(this.doc);
                                    break;
                                default:
                                    this.errorMessage = "ELZAB - nie zdefiniowany documentType";
                                    break;
                                }
                            }
                            else
                                this.errorMessage = "Nie zdefiniowany model drukarki fiskalnej";
                        }
                        else
                        {
                            this.stateOpen = "POSNETTHERMAL5 - inicjacja drukarki..";
                            PosnetThermal5 posnetThermal5 = new PosnetThermal5();
                            this.stateOpen = "POSNETTHERMAL5 - pobranie konfiguracji POSNETTHERMAL5..";
                            posnetThermal5.Configure(this.doc);
                            switch (this.documentType)
                            {
                                case "bill":
                                  this.stateOpen = "POSNETTHERMAL5 - wydruk paragonu..";
                                  if (this.status == 0)
                                  {
                                    // This driver reports failure as a returned string, where ""
                                    // means success; status becomes 1 only then, so a failed bill
                                    // can be sent again on this instance.
                                    this.errorMessage = posnetThermal5.PrintBill(this.doc);
                                    this.status = this.errorMessage == "" ? 1 : 0;
                                    break;
                                  }
                                  this.errorMessage = "Dokument już jest zafiskalizowany!";
                                  break;
                                case "dailyReport":
                                  this.stateOpen = "POSNETTHERMAL5 - wydruk raportu dniowego..";
                                  this.errorMessage = posnetThermal5.PrintDailyReport(this.doc);
                                  break;
                                case "display":
                                  this.stateOpen = "POSNETTHERMAL5 - display..";
                                  this.errorMessage = posnetThermal5.Display(this.doc);
                                  break;
                                case "check":
                                  this.stateOpen = "POSNETTHERMAL5 - check..";
                                  // Opens and closes the port without printing anything, which
                                  // tests the connection.
                                  this.errorMessage = posnetThermal5.OpenAndClosePort();
                                  break;
                                default:
                                  this.errorMessage = "POSNETTHERMAL5 - nie zdefiniowany documentType";
                                  break;
                            }
                        }
                    }
                    else
                        this.errorMessage = "Nie zdefiniowany model drukarki fiskalnej";
                }
            }
            catch (FiscalPrinterException ex)
            {
                // This handler comes before the general one, so these failures report only their
                // Id; for example Id 5 gives "#5".
                this.errorMessage = "#" + ex.Id;
            }
            catch (Exception ex)
            {
                this.errorMessage = ex.Message;
            }
        }

        /// <summary>
        /// No code in this class assigns stateClose or errorComment, so they stay null and toXml
        /// writes them as empty elements.
        /// </summary>
        private void PrepareResult()
        {
            this.result = new FiscalPrinterResult();
            this.result.errorMessage = this.errorMessage;
            this.result.errorComment = this.errorComment;
            this.result.stateOpen = this.stateOpen;
            this.result.stateClose = this.stateClose;
            
        }

        public FiscalPrinterExecute(string body)
        {
            this.Init(body);
        }

        /// <summary>
        /// Each call builds a new result, but errorMessage and status stay on the instance: after
        /// any non-blank error, later calls skip the driver and return that same message.
        /// </summary>
        public FiscalPrinterResult Execute()
        {
            this.ExecuteCommand();
            this.PrepareResult();
            return this.result;
        }
    }
}
