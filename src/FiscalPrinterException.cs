/*
 * Carries a FiscalExceptionId as the numeric Id, with the enum member's name as the message.
 */
using System;

namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    public class FiscalPrinterException : Exception
    {
        public int Id { get; private set; }

        public FiscalPrinterException(FiscalExceptionId id) : base(id.ToString())
        {
            this.Id = (int)id;
        }
    }
}
