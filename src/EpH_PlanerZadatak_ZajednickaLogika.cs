using Albeno.Forme;
using Albeno.Kontroleri;
using Albeno.PoslovneKlase;
using Albeno.Windows.Controls.HubieDialogs;
using System;

namespace BibliotekaKlasa
{
	/// <summary>
	/// Both entry points check the event id before the permission flag. A null item throws
	/// NullReferenceException here because the checks run outside any try.
	/// </summary>
	public static class EpH_PlanerZadatak_ZajednickaLogika
	{
		#region OdustajanjeOdZadatka

		/// <summary>
		/// Podiže formu za odustajanje od zadatka.
		/// Vraća povratnu vrednost i DialogResult forme, ili null.
		/// </summary>
		public static object[] OdustajanjeOdZadatka(EpH_CalendarItem item, BaznaFormaApstract owner)
		{
			if (item.Fk_Event <= 0)
			{
				PorukaDlg.PrikaziGresku(Class1.EpH_GetTekstPoruke(8604));
				return null;
			}
			if (!item.DozvoljenoOdustani)
			{
				PorukaDlg.PrikaziGresku(Class1.EpH_GetTekstPoruke(8641));
				return null;
			}

			return PodigniFormu("EpH_PlanerZadataka_Odustajanje", new object[] { item.Fk_Event }, owner);
		}

		#endregion OdustajanjeOdZadatka

		#region ZavrsetakZadatka

		/// <summary>
		/// Podiže formu za završetak zadatka prema vrsti zadatka.
		/// Vraća povratnu vrednost i DialogResult forme, ili null.
		/// </summary>
		public static object[] ZavrsetakZadatka(EpH_CalendarItem item, BaznaFormaApstract owner)
		{
			if (item.Fk_Event <= 0)
			{
				PorukaDlg.PrikaziGresku(Class1.EpH_GetTekstPoruke(8604));
				return null;
			}
			if (!item.DozvoljenoZavrsi)
			{
				PorukaDlg.PrikaziGresku(Class1.EpH_GetTekstPoruke(8640));
				return null;
			}
			// Only 9349 and 9354 open a form. Any other value returns null with no message, the
			// same result as a failed check.
			switch (item.Fk_st_849)
			{
				case 9349: // Zadatak — realizacija
					return PodigniFormu(
						"EpH_PlanerZadataka_ZavrsetakDogadjaja",
						new object[] { item.Fk_Event },
						owner);

				case 9354: // Trebovanje
					return PodigniFormu(
						"FrmFormiranjeTrebovanjaPredlogom_NEW",
						new object[] { item },
						owner);
			}
			return null;
		}
		#endregion ZavrsetakZadatka


		#region PodigniFormu

		/// <summary>
		/// Podiže formu po nazivu kao dijalog i vraća njenu povratnu vrednost i DialogResult, ili null.
		/// </summary>
		private static object[] PodigniFormu(string nazivForme, object[] parametri, BaznaFormaApstract owner)
		{
			try
			{
				FormaHubie f = Administracija.NadjiFormuPoNazivu(nazivForme);
				if (f == null)
				{
					PorukaDlg.PrikaziGresku("Nisam nasao formu: " + nazivForme);
					return null;
				}
				string tipForme = f.NamespaceForme.Trim() + "." + nazivForme.Trim();
				// The form is disposed when the using block ends, so RETURN_VALUE and DialogResult
				// are read before that. The result is always [RETURN_VALUE, DialogResult].
				using (var forma = Albeno.Factory.FormFactory.KreirajFormu(f.NamespaceForme, tipForme, parametri) as BaznaFormaApstract)
				{
					if (forma != null)
					{
						// If the form's start precondition is not met, this returns null without
						// showing any message here.
						if (forma.IspunjenPreduslovZaStartovanje)
						{
							forma.Owner = owner;
							forma.ShowDialog(owner);
							return new object[]{ forma.RETURN_VALUE,
												 forma.DialogResult};
						}
						return null;
					}
				}
			}
			catch (Exception ex)
			{
				PorukaDlg.PrikaziGresku(ex.Message);
			}
			return null;
		}

		#endregion PodigniFormu
	}

}
