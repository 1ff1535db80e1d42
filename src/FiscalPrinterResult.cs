namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    public class FiscalPrinterResult
    {
        public string stateOpen { get; set; }

        public string stateClose { get; set; }

        public string errorMessage { get; set; }

        public string errorComment { get; set; }

        /// <summary>
        /// string.Format turns null properties into empty elements, for example
        /// &lt;stateClose&gt;&lt;/stateClose&gt;.
        /// </summary>
        public string toXml()
        {
            return string.Format("<root><stateOpen>{0}</stateOpen><stateClose>{1}</stateClose><errorMessage>{2}</errorMessage><errorComment>{3}</errorComment></root>",
    this.stateOpen, this.stateClose, this.errorMessage, this.errorComment);
        }
    }
}
