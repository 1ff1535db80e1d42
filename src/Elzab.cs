namespace FiscalPrinterSelfHosted.FiscalPrinter
{
    // ELZAB is reached through the same protocol and configuration, so it takes the POSNETTHERMAL5 driver whole.
    public class Elzab : PosnetThermal5 { }
}
