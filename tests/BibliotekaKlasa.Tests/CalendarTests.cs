/*
 * Checks EpH_CalendarItem and the two plan-task types that fill themselves from a DataRow through
 * SetCustomPodatak. For a calendar item it covers duration, overlap, all-day spreading, cloning
 * and an XML round trip. The rows are built in memory with string-typed columns, so the code under
 * test must convert text to numbers, dates, booleans and colours itself. The last test then reads
 * the CALENDAR_ITEM that an EpH_PlanZadatakEvent derives from its row.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class CalendarTests
    {
        [Fact]
        public void CalendarItemTimingConflictsAllDayAndClone()
        {
            var d = new DateTime(2026, 12, 1);
            var a = new EpH_CalendarItem { Start = d.AddHours(9), End = d.AddHours(10), NazivEventa = "Sastanak", Fk_Event = 5 };
            // b starts at exactly the moment a ends, and the next assert shows that touching
            // intervals (9–10 and 10–11) do not count as a conflict.
            var b = new EpH_CalendarItem { Start = d.AddHours(10), End = d.AddHours(11) };
            Assert.Equal(TimeSpan.FromHours(1), a.Duration);
            Assert.False(a.ConflictsWith(b));
            // Moving b's start to 9:30, before a's 10:00 end, makes the two intervals overlap.
            b.Start = d.AddHours(9.5);
            Assert.True(a.ConflictsWith(b));

            // SetAsAllDay takes any moment of the day, here 15:00, and spreads the item from
            // midnight to the last tick of that same day, as the two asserts below show.
            b.SetAsAllDay(d.AddHours(15));
            Assert.True(b.IsAllDay);
            Assert.Equal(d, b.Start);
            Assert.Equal(d.AddDays(1).AddTicks(-1), b.End);
            Assert.True(b.IsExpired);
            Assert.False(b.IsActive);

            // The clone keeps the name but gets a new Event_ID and an Fk_Event reset to 0, so the
            // copy is not tied to the original's event.
            var c = a.Clone();
            Assert.NotEqual(a.Event_ID, c.Event_ID);
            Assert.Equal("Sastanak", c.NazivEventa);
            Assert.Equal(0, c.Fk_Event);

            // Built from DateTime.Now, so the window of five minutes either side always contains
            // the current moment; an item starting a day later counts as upcoming instead.
            var sada = new EpH_CalendarItem { Start = DateTime.Now.AddMinutes(-5), End = DateTime.Now.AddMinutes(5) };
            Assert.True(sada.IsActive);
            Assert.False(sada.IsUpcoming);
            Assert.True(new EpH_CalendarItem { Start = DateTime.Now.AddDays(1), End = DateTime.Now.AddDays(2) }.IsUpcoming);
        }

        [Fact]
        public void CalendarItemColoursTravelThroughXml()
        {
            // Only BackColor is set; ForeColor keeps its default, which is checked after
            // deserialization.
            var a = new EpH_CalendarItem { BackColor = System.Drawing.Color.FromArgb(10, 20, 30) };
            var xs = new XmlSerializer(typeof(EpH_CalendarItem));
            var sw = new StringWriter();
            xs.Serialize(sw, a);
            // The colour is written as the integer from ToArgb inside a BackColor element, not as
            // a Color structure, because that structure has no public settable members for
            // XmlSerializer to write.
            Assert.Contains("<BackColor>" + System.Drawing.Color.FromArgb(10, 20, 30).ToArgb() + "</BackColor>", sw.ToString());
            var b = (EpH_CalendarItem)xs.Deserialize(new StringReader(sw.ToString()));
            Assert.Equal(a.BackColor.ToArgb(), b.BackColor.ToArgb());
            // An unset ForeColor comes back as ForeColorArgb -1.
            Assert.Equal(-1, b.ForeColorArgb);
            // Event_ID survives the round trip, so deserialization keeps the stored id rather than
            // issuing a new one.
            Assert.Equal(a.Event_ID, b.Event_ID);
        }

        [Fact]
        public void PlanTaskFromRowCanGenerateOnlyWhenActive()
        {
            var dt = new DataTable();
            foreach (var c in new[] { "id", "Broj", "DatumEvidencije", "Fk_St_849", "Naziv_Fk_St_849", "Naziv", "Opis", "Fk_St_851", "Naziv_Fk_St_851", "Fk_St_714", "Naziv_Fk_St_714" })
                dt.Columns.Add(c);
            // The id and Broj are text; Fk_St_714 "1" is the value under which the task may be
            // generated.
            dt.Rows.Add("3", "12", "2026-12-01", null, null, "Nabavka", null, null, null, "1", "Aktivan");
            var z = new EpH_PlanZadatak();
            z.SetCustomPodatak(dt.Rows[0]);
            Assert.Equal(3, z.ID);
            Assert.True(z.MozeGenerisanje);
            // The title joins three captions from Class1.EpH_GetTekstLekseme with the number, the
            // ISO date text reformatted as dd.MM.yyyy, and the name.
            Assert.Equal(Class1.EpH_GetTekstLekseme(151) + ": 12, " + Class1.EpH_GetTekstLekseme(2067) + ": 01.12.2026, "
                + Class1.EpH_GetTekstLekseme(26) + ": Nabavka", z.Naslov_Zadatka);

            // Changing Fk_St_714 to "2" and reloading the same row turns MozeGenerisanje off, so
            // the flag is recomputed on every SetCustomPodatak.
            dt.Rows[0]["Fk_St_714"] = "2";
            z.SetCustomPodatak(dt.Rows[0]);
            Assert.False(z.MozeGenerisanje);
            // A task never loaded gives an empty title, not null.
            Assert.Equal("", new EpH_PlanZadatak().Naslov_Zadatka);
        }

        [Fact]
        public void PlanTaskEventBecomesACalendarItem()
        {
            var dt = new DataTable();
            foreach (var c in new[] { "pk_id", "fk_event", "fk_eventzadatak", "Datum", "Start", "End", "NazivEventa", "OpisEventa", "IsAllDay", "fk_st_714",
                "fk_st_714_naziv", "BojaEventa", "fk_st_849", "fk_st_849_naziv", "fk_orgJedinica", "sifra_orgJedinica", "naziv_orgJedinica", "fk_specifikacija",
                "fk_st_851", "DozvoljenoZavrsi", "DozvoljenoOdustani", "CimeZavrsavam" })
                dt.Columns.Add(c);
            // Only Event_ID is typed, as Guid; every other column holds text or boxed values that
            // the event must convert.
            dt.Columns.Add("Event_ID", typeof(Guid));
            var id = Guid.NewGuid();
            // IsAllDay and the permission flags arrive as the strings "false" and "true", and the
            // colour as a hex string.
            var r = dt.Rows.Add(1, 77, 78, "2026-12-01", "2026-12-01 08:00", "2026-12-01 09:30", "Prijem robe", "", "false", 1, "Aktivan", "#336699",
                2, "Nabavka", 4, 40, "Magacin", 0, 0, "true", "false", 1);
            r["Event_ID"] = id;
            var e = new EpH_PlanZadatakEvent();
            e.SetCustomPodatak(r);
            Assert.Equal(1, e.ID);
            Assert.Equal("Prijem robe", e.Naziv);

            var item = e.CALENDAR_ITEM;
            Assert.Equal(id, item.Event_ID);
            Assert.Equal(77, item.Fk_Event);
            // 08:00 to 09:30 gives 90 minutes.
            Assert.Equal(TimeSpan.FromMinutes(90), item.Duration);
            // The hex string "#336699" is read as red 0x33, green 0x66, blue 0x99.
            Assert.Equal(System.Drawing.Color.FromArgb(0x33, 0x66, 0x99).ToArgb(), item.BackColor.ToArgb());
            // The numeric sifra_orgJedinica 40 is carried over as the string "40".
            Assert.Equal("40", item.Sifra_OJ);
            Assert.True(item.DozvoljenoZavrsi);
            // CimeZavrsavam 1 in the row maps to the enum member EksternoTrebovanjePredlogom.
            Assert.Equal(EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom, item.CimeZavrsavam);
        }
    }
}
