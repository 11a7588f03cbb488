/*
 * Turns RFC 822 date strings into DateTime values shifted to UTC, and writes DateTime values back
 * out in that layout with a numeric zone offset. FromString first tries the general parser. Only
 * if that throws does it split off the last space-separated token and apply it as a numeric
 * offset, a military zone letter or a US zone abbreviation. ToString takes its offset from the
 * machine's local zone, not from the value's Kind.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace GBPVR.RSS 
{
	public static class Rfc822DateTime 
	{
		public static DateTime FromString(string date)
		{
			DateTime temp;

			// The zone token is everything after this space; with no space the index is -1 and the
			// suffix checks see the whole string.
			int lastSpace = date.LastIndexOf(" ");

			try 
			{
				temp = Convert.ToDateTime(date);
				// The parser turns Z and GMT times into local time, so converting back yields UTC.
				if (date.Substring(lastSpace+1) == "Z")
				{
					temp = temp.ToUniversalTime();
				}
				else if (date.Substring(lastSpace+1) == "GMT")
				{
					temp = temp.ToUniversalTime();
				}
				else if (temp.Kind == DateTimeKind.Local)
				{
					temp = temp.ToUniversalTime();
				}
				return temp;
			} 
			catch (Exception ex) 
			{
				// The failure is only traced; control falls through to the manual zone handling
				// below.
				Trace.WriteLine(ex.Message);
			}

			// Only the text before the zone token is parsed, with the invariant culture, so the
			// result carries no offset yet.
			temp = Convert.ToDateTime(date.Substring(0, lastSpace), CultureInfo.InvariantCulture);
			// Hours sit at positions 2–3 after the space and minutes at 4–5, and the offset is
			// undone: 10:00 +0530 becomes 04:30.
			if (date[lastSpace+1] == '+') 
			{
				int hours       = Convert.ToInt32(date.Substring(lastSpace + 2, 2));
				temp            = temp.AddHours(-hours);
				int minutes     = Convert.ToInt32(date.Substring(lastSpace + 4, 2));
				temp            = temp.AddMinutes(-minutes);
			} 
			else if (date[lastSpace+1] == '-') 
			{
				int hours       = Convert.ToInt32(date.Substring(lastSpace + 2, 2));
				temp            = temp.AddHours(hours);
				int minutes     = Convert.ToInt32(date.Substring(lastSpace + 4, 2));
				temp            = temp.AddMinutes(minutes);
			}
				//military time zones
			else if (date.Substring(lastSpace+1) == "A")   
			{
				// Letters A to M add 1 to 12 hours (J has no branch).
				temp = temp.AddHours(1);
			}
			else if (date.Substring(lastSpace+1) == "B")  
			{
				temp = temp.AddHours(2);
			}
			else if (date.Substring(lastSpace+1) == "C")  
			{
				temp = temp.AddHours(3);
			}
			else if (date.Substring(lastSpace+1) == "D")  
			{
				temp = temp.AddHours(4);
			}
			else if (date.Substring(lastSpace+1) == "E")  
			{
				temp = temp.AddHours(5);
			}
			else if (date.Substring(lastSpace+1) == "F")  
			{
				temp = temp.AddHours(6);
			}
			else if (date.Substring(lastSpace+1) == "G")  
			{
				temp = temp.AddHours(7);
			}
			else if (date.Substring(lastSpace+1) == "H")  
			{
				temp = temp.AddHours(8);
			}
			else if (date.Substring(lastSpace+1) == "I")  
			{
				temp = temp.AddHours(9);
			}
			else if (date.Substring(lastSpace+1) == "K")  
			{
				temp = temp.AddHours(10);
			}
			else if (date.Substring(lastSpace+1) == "L")  
			{
				temp = temp.AddHours(11);
			}
			else if (date.Substring(lastSpace+1) == "M")  
			{
				temp = temp.AddHours(12);
			}
			else if (date.Substring(lastSpace+1) == "N")  
			{
				// Letters N to Y subtract 1 to 12 hours.
				temp = temp.AddHours(-1);
			}
			else if (date.Substring(lastSpace+1) == "O")  
			{
				temp = temp.AddHours(-2);
			}
			else if (date.Substring(lastSpace+1) == "P")  
			{
				temp = temp.AddHours(-3);
			}
			else if (date.Substring(lastSpace+1) == "Q")  
			{
				temp = temp.AddHours(-4);
			}
			else if (date.Substring(lastSpace+1) == "R")  
			{
				temp = temp.AddHours(-5);
			}
			else if (date.Substring(lastSpace+1) == "S")  
			{
				temp = temp.AddHours(-6);
			}
			else if (date.Substring(lastSpace+1) == "T")  
			{
				temp = temp.AddHours(-7);
			}
			else if (date.Substring(lastSpace+1) == "U")  
			{
				temp = temp.AddHours(-8);
			}
			else if (date.Substring(lastSpace+1) == "V")  
			{
				temp = temp.AddHours(-9);
			}
			else if (date.Substring(lastSpace+1) == "W")  
			{
				temp = temp.AddHours(-10);
			}
			else if (date.Substring(lastSpace+1) == "X")  
			{
				temp = temp.AddHours(-11);
			}
			else if (date.Substring(lastSpace+1) == "Y")  
			{
				temp = temp.AddHours(-12);
			}
				//us time zones
			else if (date.Substring(lastSpace+1) == "EST")  
			{
				// Each US abbreviation adds the zone's hours behind UTC, so 09:41 EST becomes
				// 14:41.
				temp = temp.AddHours(5);
			}
			else if (date.Substring(lastSpace+1) == "EDT")  
			{
				temp = temp.AddHours(4);
			}
			else if (date.Substring(lastSpace+1) == "CST") 
			{
				temp = temp.AddHours(6);
			}
			else if (date.Substring(lastSpace+1) == "CDT") 
			{
				temp = temp.AddHours(5);
			}
			else if (date.Substring(lastSpace+1) == "MST") 
			{
				temp = temp.AddHours(7);
			}
			else if (date.Substring(lastSpace+1) == "MDT") 
			{
				temp = temp.AddHours(6);
			}
			else if (date.Substring(lastSpace+1) == "PST") 
			{
				temp = temp.AddHours(8);
			}
			else if (date.Substring(lastSpace+1) == "PDT") 
			{
				temp = temp.AddHours(7);
			}
			// An unrecognised token leaves the parsed time unchanged.
			return temp;
		}

		public static string ToString(DateTime date) 
		{
			// The offset comes from the local zone for that date, so daylight saving applies,
			// whatever the date's Kind.
			TimeSpan utcOffset = TimeZoneInfo.Local.GetUtcOffset(date);
			// An offset of 5:30 gives 530, padded to "+0530"; -5:30 gives -530.
			int offset = utcOffset.Hours * 100 + utcOffset.Minutes;
			string postfix = "+" + offset.ToString().PadLeft(4, '0');

			if (offset < 0)
			{
				// The sign is dropped before padding so the result reads "-0530", not "0-530".
				postfix = "-" + ((offset * -1).ToString().PadLeft(4, '0'));
			}
			// The invariant culture keeps the day and month names in English.
			return (date.ToString("ddd, dd MMM yyyy HH:mm:ss " + postfix, CultureInfo.InvariantCulture));
		}
	}
}
