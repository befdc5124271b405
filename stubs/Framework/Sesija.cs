// Stand-in of the host framework's session (Albeno.Init): the host sets the active user,
// company, language and year after login; the library only reads them. Europos.Init names the same
// classes (derived, so the static members are shared).
namespace Albeno.Init
{
    public class AktivanKorisnik
    {
        public static int ID { get; set; }
        public static string Ime { get; set; } = "";
        public static AktivanKorisnik GetAktivniKorisnik { get; set; } = new AktivanKorisnik();

        public int Id { get { return ID; } }

        /// <summary>Rights of the active user (the host loads them at login).</summary>
        public static System.Collections.Generic.HashSet<int> Prava { get; } = new System.Collections.Generic.HashSet<int>();

        public bool ImaPravo(int pravo) { return Prava.Contains(pravo); }
    }

    public class AktivnoPreduzece
    {
        public static int ID { get; set; }
        public static int Sifra { get; set; }
        public static string Naziv { get; set; } = "";
    }

    public class AktivanJezik
    {
        public static int ID { get; set; }
    }

    public class AktivnaGodina
    {
        public static int ID { get; set; }
        public static int BrojGodine { get; set; }
    }
}

namespace Europos.Init
{
    public class AktivanKorisnik : Albeno.Init.AktivanKorisnik { }

    public class AktivnoPreduzece : Albeno.Init.AktivnoPreduzece { }

    public class AktivanJezik : Albeno.Init.AktivanJezik { }

    public class AktivnaGodina : Albeno.Init.AktivnaGodina { }
}
