namespace BibliotekaKlasa
{
    /// <summary>
    /// Drugo ime za tekstove leksema (isti tekstovi kao Class1).
    /// </summary>
    public static class EpCoreMethodes
    {
        public static string EpH_GetTekstLekseme(int id)
        {
            return Class1.EpH_GetTekstLekseme(id);
        }
    }
}
