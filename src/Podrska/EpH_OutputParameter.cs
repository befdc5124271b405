namespace BibliotekaKlasa
{
    /// <summary>
    /// Izlazni parametar procedure: naziv, dužina (0 = kako je zadat) i vrednost vraćena posle izvršenja.
    /// </summary>
    public class EpH_OutputParameter
    {
        public string PARAMETER_NAME { get; set; }
        public int PARAMETER_LEN { get; set; }
        public object OUTPUT_VALUE { get; set; }
    }
}
