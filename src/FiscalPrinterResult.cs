using System.Security;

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
        /// &lt;stateClose&gt;&lt;/stateClose&gt;. Values are escaped, so a message with '&lt;' or '&amp;' stays text.
        /// </summary>
        public string toXml()
        {
            return string.Format("<root><stateOpen>{0}</stateOpen><stateClose>{1}</stateClose><errorMessage>{2}</errorMessage><errorComment>{3}</errorComment></root>",
    SecurityElement.Escape(this.stateOpen), SecurityElement.Escape(this.stateClose), SecurityElement.Escape(this.errorMessage), SecurityElement.Escape(this.errorComment));
        }
    }
}
