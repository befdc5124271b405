/*
 * Tests EpH_GetPartnerDataFromNBS. The lookup is triggered by Ctrl+Space on its owner form or by a
 * direct Partner_NBS_DataStart call. The component asks the host for a partner id through the
 * start event, reads that partner from the Partner table and reports through the stop event. The
 * constructor reseeds Partner with one partner that has a PIB and one that has none. The keyboard
 * test drives the real X server through libX11 and libXtst, and results are checked both in the
 * stop event and in Framework.HostForma.Otvorene.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Albeno.Forme;
using Albeno.Windows.Controls.HubieDialogs;
using Xunit;
using Tip = Albeno.Prodaja.EpB2B_Helper.EpB2B_TipForme_Cube;

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class NbsPartnerTests
    {
        private class Vlasnik : BaznaFormaApstract
        {
            [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr ime);
            [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr ekran);
            [DllImport("libX11.so.6")] private static extern int XSetInputFocus(IntPtr ekran, IntPtr prozor, int vracanje, IntPtr vreme);
            [DllImport("libX11.so.6")] private static extern int XKeysymToKeycode(IntPtr ekran, IntPtr simbol);
            [DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr ekran, int taster, bool pritisnut, IntPtr kasnjenje);

            /// <summary>Ctrl+Space typed on the X server's keyboard while this window has the input focus.</summary>
            public void PritisniCtrlRazmak()
            {
                IntPtr ekran = XOpenDisplay(IntPtr.Zero);
                // Focus goes to this form's handle, so the faked keys reach it rather than
                // whatever window held the focus before.
                XSetInputFocus(ekran, Handle, 2, IntPtr.Zero);
                // Keysyms are turned into keycodes of the server's current keyboard map, because
                // XTestFakeKeyEvent takes keycodes.
                int ctrl = XKeysymToKeycode(ekran, (IntPtr)0xffe3), razmak = XKeysymToKeycode(ekran, (IntPtr)0x20);
                // Ctrl goes down first and comes up last, so Space is pressed while Ctrl is held
                // and the two arrive as one chord.
                XTestFakeKeyEvent(ekran, ctrl, true, IntPtr.Zero);
                XTestFakeKeyEvent(ekran, razmak, true, IntPtr.Zero);
                XTestFakeKeyEvent(ekran, razmak, false, IntPtr.Zero);
                XTestFakeKeyEvent(ekran, ctrl, false, IntPtr.Zero);
                XCloseDisplay(ekran);
            }
        }

        private readonly ServersFixture srv;
        public NbsPartnerTests(ServersFixture srv)
        {
            this.srv = srv;
            // Partner 42 has both a PIB and a company number; partner 43 has an empty PIB, which
            // drives the fallback test.
            srv.Sql("DELETE FROM Partner; INSERT INTO Partner (id, sifra, naziv, poreski_broj, maticni_broj) VALUES "
                + "(42, '1042', N'Primer d.o.o.', '101234567', '07654321'), (43, '1043', N'Bez PIB-a', '', '08123456')");
        }

        /// <summary>The component on a shown owner form; the start event asks for the partner (0: none).</summary>
        private static EpH_GetPartnerDataFromNBS Komponenta(Vlasnik vlasnik, int fkPartner, bool odustani = false)
        {
            var nbs = new EpH_GetPartnerDataFromNBS { XOwner = vlasnik };
            // Setting Cancel here lets a test stop the lookup before any form is opened.
            nbs.EpGetPartner_NBS_Data_Start += (s, e) => { e.FK_PARTNER = fkPartner; e.Cancel = odustani; };
            // The owner is shown after wiring, so it has a window handle before any key or start
            // call.
            vlasnik.Show();
            return nbs;
        }

        [Fact]
        public void CtrlSpaceOnTheOwnerOpensTheNbsFormForTheKnownPartner()
        {
            using (var vlasnik = new Vlasnik())
            {
                EpGetPartner_NBS_Data_StopEventArtument kraj = null;
                var polje = new TextBox();
                vlasnik.Controls.Add(polje);
                Komponenta(vlasnik, 42).EpGetPartner_NBS_Data_Stop += (s, e) => kraj = e;
                // The keys go to a focused child text box, so the shortcut is expected to work
                // from a control on the owner, not only from the form itself.
                polje.Focus();
                // Pumping messages lets the focus change settle before the X events arrive.
                Prozor.Pumpaj();
                vlasnik.PritisniCtrlRazmak();
                OverlayTests.Cekaj(() => kraj != null);

                Assert.False(kraj.Cancel);
                // The stop event returns the check type, the PIB 101234567 as a number, the sifra
                // "1042" as the number 1042, and the id 42.
                Assert.Equal(new object[] { Tip.ProveraPostojeceKompanije, 101234567, 1042, 42 }, kraj.RETURN_VALUE_FROM_NBS);
                Assert.IsType<Framework.EpPoslovniPartner_B2B_NBS>(Framework.HostForma.Otvorene.Last());
            }
        }

        [Fact]
        public void StartWithoutAPibUsesTheCompanyNumberAndAnUnknownPartnerOpensTheFormEmpty()
        {
            using (var vlasnik = new Vlasnik())
            {
                EpGetPartner_NBS_Data_StopEventArtument kraj = null;
                var nbs = Komponenta(vlasnik, 43);
                nbs.EpGetPartner_NBS_Data_Stop += (s, e) => kraj = e;
                nbs.Partner_NBS_DataStart();
                // With an empty PIB, the company number is passed instead, as the string
                // "08123456", so its leading zero is kept.
                Assert.Equal(new object[] { Tip.ProveraPostojeceKompanije, "08123456", 1043, 43 }, kraj.RETURN_VALUE_FROM_NBS);

                nbs = Komponenta(vlasnik, 99);
                nbs.EpGetPartner_NBS_Data_Stop += (s, e) => kraj = e;
                nbs.Partner_NBS_DataStart();
                // Id 99 is not in Partner, so the return array is empty rather than null.
                Assert.Empty(kraj.RETURN_VALUE_FROM_NBS);
            }
        }

        [Fact]
        public void ACancelledStartOpensNoFormAndAMissingOwnerIsAnError()
        {
            using (var vlasnik = new Vlasnik())
            {
                // The list is cleared first, so the emptiness check below sees only forms this
                // test opens.
                Framework.HostForma.Otvorene.Clear();
                EpGetPartner_NBS_Data_StopEventArtument kraj = null;
                var nbs = Komponenta(vlasnik, 42, odustani: true);
                nbs.EpGetPartner_NBS_Data_Stop += (s, e) => kraj = e;
                nbs.Partner_NBS_DataStart();
                Assert.True(kraj.Cancel);
                // A cancelled start gives a null array, unlike the empty one returned for an
                // unknown partner.
                Assert.Null(kraj.RETURN_VALUE_FROM_NBS);
                Assert.Empty(Framework.HostForma.Otvorene);
            }
            // Without XOwner, the call reports an error message through PorukaDlg instead of
            // throwing.
            new EpH_GetPartnerDataFromNBS().Partner_NBS_DataStart();
            Assert.Contains("GRESKA: XOwner" + Class1.EpH_GetTekstLekseme(18300), PorukaDlg.Poruke);
        }
    }
}
