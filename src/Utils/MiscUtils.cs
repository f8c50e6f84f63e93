/*
 * Builds a local cache folder path on first use and provides checks that match a two-letter region
 * code against fixed lists. The path is kept in a static field after the first successful build,
 * while the checks share no state.
 */
using System;
using TelroLia.Managers;
using System.IO;

namespace TelroLia.Utils
{
	public static class MiscUtils
	{
		/// <summary>
		/// Log tag made of the shared global prefix followed by the class name.
		/// </summary>
		public static string TAG = GlobalVariable.TAG + "MiscUtils";

        private static string LocalDataPath = string.Empty; 
		public static string GetLocalDataPath() // third area 不會有 Cache 讀取的問題 所以這區只需要讀一次寫路徑就好
		{
			try
			{
					// The path is computed only while the field is empty; if building it fails,
					// the error is logged and an empty string is returned, so the next call tries
					// again.
					if (string.IsNullOrWhiteSpace(LocalDataPath))
					{
						// Combines the per-user local application data folder with a fixed
						// three-level subfolder written with backslashes.
						LocalDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRIVERIA\\MuseTree\\CacheFile");
					}						
			}
			catch (Exception e)
			{
				LogManager.Log(TAG, string.Format("GetLocalDataPath has Exception, Message is {0}, Stack is {1}", e.Message, e.StackTrace), "GetLocalDataPath");
			}

			return LocalDataPath;
		}
		
	   public static bool LocationIsThailandForPP(string location)
		{
			bool locationIsThailand = false;
			// Each of these checks is an exact, case-sensitive comparison, so "th" or null gives
			// false.
			if (location == "TH")
			{
			   locationIsThailand = true;
			}
			return locationIsThailand;
		}
		public static bool LocationIsCNForPP(string location)
		{
			bool locationIsCN = false;
			if (location == "CN")
			{
			   locationIsCN = true;
			}
			return locationIsCN;
		}
		
		public static bool LocationIsKoreaForPP(string location)
		{
			bool locationIsKorea = false;
			if (location == "KR")
			{
			   locationIsKorea = true;
			}
			return locationIsKorea;
		}

		public static bool LocationIsSouthAfricaForPP(string location)
		{
			bool locationIsSouthAfrica = false;
			if (location == "ZA")
			{
			   locationIsSouthAfrica = true;
			}
			return locationIsSouthAfrica;
		}

		public static bool LocationIsBrazilForPP(string location)
		{
			bool locationIsBrazil = false;
			if (location == "BR")
			{
			   locationIsBrazil = true;
			}
			return locationIsBrazil;
		}

		public static bool LocationIsEUForPP(string location)
		{ 
			bool locationIsEU = false;
			// Accepts 32 fixed codes; null or any other value falls to default and stays false.
			switch(location)
			{ 
				case "AT":
				case "IT":
				case "LT":
				case "MT":
				case "PT":
				case "BE":
				case "DE":
				case "EE":
				case "IE":
				case "SE":
				case "BG":
				case "CH":
				case "CY":
				case "CZ":
				case "DK":
				case "SK":
				case "ES":
				case "IS":
				case "FI":
				case "LI":
				case "SI":
				case "FR":
				case "GR":
				case "HR":
				case "GB":
				case "HU":
				case "LU":
				case "LV":
				case "NL":
				case "PL":
				case "NO":
				case "RO":
							locationIsEU = true;
							break;
			    default:
					break;
			}
			return locationIsEU;
		}
	}
}
