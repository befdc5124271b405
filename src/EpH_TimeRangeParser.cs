using System;


namespace BibliotekaKlasa
{
	public static class EpH_TimeRangeParser
	{
		/// <summary>
		/// This is read once, when the type initializes, so later configuration changes are not
		/// seen. An empty or unreadable configuration 9378 gives "", so parsing gives false and
		/// EpH_ParseAndFormat gives "".
		/// </summary>
		private static string KONFIGURISANO_RADNO_VREME =
			EpH_StaticneStavkeKonfiguracija.EpH_GetStaticnaStavkaKonfiguracijaString(9378);

		/// <summary>
		/// Pokušava da iz stringa "0700~^2000" izvuče from/to TimeSpan-ove.
		/// Vraća true ako je uspelo; out from i to; inače vraća false i from/to = TimeSpan.Zero.
		/// </summary>
		public static bool EpH_TryParseTimeRange(out TimeSpan from, out TimeSpan to)
		{
			from = TimeSpan.Zero;
			to = TimeSpan.Zero;

			try
			{
				// npr. raw = "0700~^2000"
				if (string.IsNullOrEmpty(KONFIGURISANO_RADNO_VREME))
					return false;

				// Nađi delimiter "~^"
				int delimiterIndex = KONFIGURISANO_RADNO_VREME.IndexOf("~^", StringComparison.Ordinal);
				if (delimiterIndex < 0)
					return false;

				// Deo pre "~^" = npr. "0700"
				string leftPart = KONFIGURISANO_RADNO_VREME.Substring(0, delimiterIndex).Trim();
				// Deo posle + 2 karaktera ("~^") = npr. "2000"
				string rightPart = KONFIGURISANO_RADNO_VREME.Substring(delimiterIndex + 2).Trim();

				// Pokušajmo da parsiramo "0700" → sat=7, minut=0
				if (!EpH_TryParseFourDigitTime(leftPart, out TimeSpan fromCandidate))
					return false;

				// Pokušajmo da parsiramo "2000" → sat=20, minut=0
				if (!EpH_TryParseFourDigitTime(rightPart, out TimeSpan toCandidate))
					return false;

				// The range must fall within one day, with the end strictly after the start.
				// "2000~^0700" and equal times are rejected.
				if (toCandidate <= fromCandidate)
					return false;

				from = fromCandidate;
				to = toCandidate;
				return true;
			}
			catch
			{
				// Ako bilo koji korak baci exception, vraćamo false
				return false;
			}
		}

		/// <summary>
		/// Probaj da pretvori string oblika "HHmm" (0000..2359) → TimeSpan.
		/// Npr. "0700" → 07:00, "2000" → 20:00, "0003" → 00:03.
		/// </summary>
		private static bool EpH_TryParseFourDigitTime(string value, out TimeSpan result)
		{
			result = TimeSpan.Zero;
			if (string.IsNullOrEmpty(value))
				return false;

			// 1) parsiraj int: “0700” → 700, “2000” → 2000, “0003” → 3
			if (!int.TryParse(value, out int intVal))
				return false;

			// 2) Proveri da je u rasponu 0000–2359
			if (intVal < 0 || intVal > 2359)
				return false;

			// 3) Razlomi HHmm → sat (intVal / 100) i minut (intVal % 100)
			int hour = intVal / 100;
			int minute = intVal % 100;

			// This catches values that pass the 0-2359 check but are not valid times. For example,
			// 1260 gives hour 12 and minute 60, which is rejected.
			if (hour > 23 || minute > 59)
				return false;

			result = new TimeSpan(hour, minute, 0);
			return true;
		}

		/// <summary>
		/// Formatira TimeSpan u "HH:mm" (2-cifrena: sati, dve: minuta).
		/// Npr. new TimeSpan(7, 0, 0) → "07:00", new TimeSpan(20, 5, 0) → "20:05".
		/// </summary>
		public static string EpH_FormatTimeSpan(TimeSpan ts)
		{
			// "D2" forsira da sat i minut ostanu dvocifreni, npr. "07", "05"
			return $"{ts.Hours:D2}:{ts.Minutes:D2}";
		}

		/// <summary>
		/// Iz konfigurisanog radnog vremena (npr. "0700~^2000") pokušava da pretvori
		/// u “HH:mm - HH:mm”. Ako ne može, vraća string.Empty.
		/// </summary>
		public static string EpH_ParseAndFormat()
		{
			if (!EpH_TryParseTimeRange(out var from, out var to))
				return string.Empty;

			return $"{EpH_FormatTimeSpan(from)} - {EpH_FormatTimeSpan(to)}";
		}

		/// <summary>
		/// Pretvara TimeSpan u DateTime sa datumom 01.01.0001 i zadatim satom i minutom.
		/// </summary>
		public static DateTime EpH_TimeSpanToCalendarDateTime(TimeSpan ts)
		{
			// Only the time of day matters in the result. The fixed date 01.01.0001 and zero
			// seconds mean values from different days compare by time alone.
			return new DateTime(1, 1, 1, ts.Hours, ts.Minutes, 0, 0);
		}
	}
}
