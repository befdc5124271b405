/*
 * Four interchangeable factories each build one concrete RacunZaFiskalizaciju subtype behind
 * IRacunZaFiskalizacijuFactory, so callers choose the document kind once by picking a factory and
 * then call the same methods. Each factory offers an empty document, a document built from an id
 * and FkSt726, a document for subsequent fiscalization with a reason, and lookup of an already
 * fiscalized object by verify URL. Operations a kind does not handle throw NotSupportedException
 * instead of returning null, so callers must know which factory they hold before calling those
 * methods.
 */
using System;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Builds DokumentZaFiskalizaciju instances. The overload taking DodatniPodaciFiskalizacije is
    /// not supported here.
    /// </summary>
    public class DokumentZaFiskalizacijuFactory : IRacunZaFiskalizacijuFactory
    {
        /// <summary>
        /// Returns an instance built with the parameterless constructor, with no id or FkSt726
        /// supplied.
        /// </summary>
        public RacunZaFiskalizaciju FormirajPrazanRacunZaFiskalizaciju()
        {
            return new DokumentZaFiskalizaciju();
        }

        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726)
        {
            return new DokumentZaFiskalizaciju(id_racuna, FkSt726);
        }

        /// <summary>
        /// Passes the SubseqDelivTypeSType reason into the constructor alongside the id and
        /// FkSt726.
        /// </summary>
        public RacunZaFiskalizaciju FormirajRacunZaNaknadnuFiskalizaciju(long id_racuna, int FkSt726, Europos.Fiscal.Common.FiscalServiceCG.SubseqDelivTypeSType razlog)
        {
            return new DokumentZaFiskalizaciju(id_racuna, FkSt726, razlog);
        }

        /// <summary>
        /// Throws NotSupportedException, so callers holding this factory must use the overload
        /// without DodatniPodaciFiskalizacije.
        /// </summary>
        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726, DodatniPodaciFiskalizacije Dodatno)
        {
            throw new NotSupportedException();
        }

         /// <summary>
         /// Has no lookup logic of its own: it creates a throwaway empty DokumentZaFiskalizaciju
         /// only to call its instance method, and returns that method's result unchanged.
         /// </summary>
         public object VratiFiskalizovaniObjekatSaPU(string verifyUrl, PrikazGreskeNedostupnostiServisa prikazGreskeNedostupnostiServisa)
        {
            return new DokumentZaFiskalizaciju().VratiFiskalizovaniObjekatSaPU(verifyUrl, prikazGreskeNedostupnostiServisa);
        }
    }

    /// <summary>
    /// Mirrors DokumentZaFiskalizacijuFactory member for member, but every method constructs a
    /// FakturaZaFiskalizaciju.
    /// </summary>
    public class FakturaZaFiskalizacijuFactory : IRacunZaFiskalizacijuFactory
    {
        public RacunZaFiskalizaciju FormirajPrazanRacunZaFiskalizaciju()
        {
            return new FakturaZaFiskalizaciju();
        }

        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726)
        {
            return new FakturaZaFiskalizaciju(id_racuna, FkSt726);
        }

        public RacunZaFiskalizaciju FormirajRacunZaNaknadnuFiskalizaciju(long id_racuna, int FkSt726, Europos.Fiscal.Common.FiscalServiceCG.SubseqDelivTypeSType razlog)
        {
            return new FakturaZaFiskalizaciju(id_racuna, FkSt726, razlog);
        }

        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726, DodatniPodaciFiskalizacije Dodatno)
        {
            throw new NotSupportedException();
        }
          /// <summary>
          /// Delegates through a new empty FakturaZaFiskalizaciju in the same way as the other
          /// factories.
          /// </summary>
          public object VratiFiskalizovaniObjekatSaPU(string verifyUrl, PrikazGreskeNedostupnostiServisa prikazGreskeNedostupnostiServisa)
        {
            return new FakturaZaFiskalizaciju().VratiFiskalizovaniObjekatSaPU(verifyUrl, prikazGreskeNedostupnostiServisa);
        }
    }

    /// <summary>
    /// Mirrors the other factories but builds POSRacunZaFiskalizaciju, again without support for
    /// the DodatniPodaciFiskalizacije overload.
    /// </summary>
    public class POSRacunZaFiskalizacijuFactory : IRacunZaFiskalizacijuFactory
    {
        public RacunZaFiskalizaciju FormirajPrazanRacunZaFiskalizaciju()
        {
            return new POSRacunZaFiskalizaciju();
        }

        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726)
        {
            return new POSRacunZaFiskalizaciju(id_racuna, FkSt726);
        }

        public RacunZaFiskalizaciju FormirajRacunZaNaknadnuFiskalizaciju(long id_racuna, int FkSt726, Europos.Fiscal.Common.FiscalServiceCG.SubseqDelivTypeSType razlog)
        {
            return new POSRacunZaFiskalizaciju(id_racuna, FkSt726, razlog);
        }

        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726, DodatniPodaciFiskalizacije Dodatno)
        {
            throw new NotSupportedException();
        }
        
         public object VratiFiskalizovaniObjekatSaPU(string verifyUrl, PrikazGreskeNedostupnostiServisa prikazGreskeNedostupnostiServisa)
        {
            return new POSRacunZaFiskalizaciju().VratiFiskalizovaniObjekatSaPU(verifyUrl, prikazGreskeNedostupnostiServisa);
        }
    }

    /// <summary>
    /// Differs from the other three factories in which methods it supports: it accepts
    /// DodatniPodaciFiskalizacije but does not support lookup by verify URL.
    /// </summary>
    public class DokumentZaFiskalizacijuSrbijaFactory : IRacunZaFiskalizacijuFactory
    {
        public RacunZaFiskalizaciju FormirajPrazanRacunZaFiskalizaciju()
        {
            return new DokumentZaFiskalizacijuSrbija();
        }

        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726)
        {
            return new DokumentZaFiskalizacijuSrbija(id_racuna, FkSt726);
        }

        public RacunZaFiskalizaciju FormirajRacunZaNaknadnuFiskalizaciju(long id_racuna, int FkSt726, Europos.Fiscal.Common.FiscalServiceCG.SubseqDelivTypeSType razlog)
        {
            return new DokumentZaFiskalizacijuSrbija(id_racuna, FkSt726);
        }

        /// <summary>
        /// This is the only factory in this file that forwards DodatniPodaciFiskalizacije to a
        /// constructor.
        /// </summary>
        public RacunZaFiskalizaciju FormirajRacunZaFiskalizaciju(long id_racuna, int FkSt726, DodatniPodaciFiskalizacije Dodatno)
        {
            return new DokumentZaFiskalizacijuSrbija(id_racuna, FkSt726, Dodatno);
        }

             /// <summary>
             /// Throws NotSupportedException, so this document kind cannot be looked up through
             /// this method.
             /// </summary>
             public object VratiFiskalizovaniObjekatSaPU(string verifyUrl, PrikazGreskeNedostupnostiServisa prikazGreskeNedostupnostiServisa)
        {
            throw new NotSupportedException();
        }
    }
}
