using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlServerCe;


using OpenNETCF.Windows.Forms;
using System.Security.Permissions;
using OpenNETCF.WindowsCE;



namespace com.bratanix
{
	static class Program
	{

		[MTAThread]
		static void Main()
		{
            Application.Run(new MainForm());
		}
	}

	/// <summary>
	/// This class offer support for multiple languages.
	/// </summary>
	public class MyStrings
	{
		/// <summary>
		/// Keyed by English text, the value is the Greek text. Lookups match whole strings exactly,
		/// so "Send" and "Send data" are separate entries.
		/// </summary>
		private static System.Collections.SortedList strListEn = new System.Collections.SortedList();
		/// <summary>
		/// This is the reverse of strListEn, keyed by Greek text with the English text as value.
		/// </summary>
		private static System.Collections.SortedList strListGr = new System.Collections.SortedList();

		static MyStrings() 
		{
			addToList("Concentration", "Συγκέντρωση");
			addToList("None", "Καμία");
			addToList("Per subcode/warehouse", "Ανά υποκωδ.(barcode) && αποθήκη");
			addToList("Per code/warehouse", "Ανά κωδικό && αποθήκη");
			addToList("File", "Αρχείο");
			addToList("Exit", "Εξοδος");
			addToList("Close", "Κλείσιμο");
			addToList("Login", "Χρήστης");
			addToList("Shelf", "Ραφι");
			addToList("Password", "Κλειδί");
			addToList("Get all", "Λήψη όλων");
			addToList("Get single(s)", "Λήψη μερικών");
			addToList("Send", "Αποστολή");
			addToList("Send data", "Αποστολή δεδομένων");
			addToList("Send WEB", "Αποστολή WEB");
			addToList("Export Ascii", "Εξαγωγή Ascii");
			addToList("Edit", "Διόρθωση");
			addToList("Preferences", "Προτιμήσεις");
			addToList("License", "Αδεια χρήσης");
			addToList("View", "Εμφάνιση");
			addToList("Preview", "Προεπισκόπιση");
			addToList("Items", "Είδη");
			addToList("Subitems", "Υποκωδικοί");
			addToList("Current", "Τρέχουσες");
			addToList("Current transactions", "Τρέχουσες κινήσεις");
			addToList("Previous transactions", "Προηγούμενες κινήσεις");
			addToList("All", "Ολα");
			addToList("All transactions", "Ολες οι κινήσεις");
			addToList("Tools", "Εργαλεία");
			addToList("Help", "Βοήθεια");
			addToList("About", "Σχετικά");
			addToList("Save", "Σώσιμο");
			addToList("Synchronization", "Συγχρονισμός");
			addToList("Sync", "Λήψη");
			addToList("Sync WEB", "Λήψη WEB");
			addToList("Import Ascii", "Εισαγωγή Ascii");
			addToList("Please wait...", "Περιμένετε...");
			addToList("Table info", "Εμφάνιση αρχείων");
			addToList("Drop file", "Διαγραφή αρχείου");
			addToList("Search item", "Ανεύρεση είδους");
			addToList("W/anything", "Με οτιδήποτε");
			addToList("W/code", "Με κωδικό");
			addToList("W/code-B", "Με B' κωδικό");
			addToList("W/barcode", "Με barcode");
			addToList("W/description", "Με περιγραφή");
			addToList("Wharehouse", "Αποθήκη");
			addToList("Item code", "Κωδ.είδους");
			addToList("Ask for self", "Εισαγωγή ραφιού");
			addToList("Quantity", "Ποσότητα");
			addToList("Page", "Σελίδα");
			addToList("Search", "Ανεύρεση");
			addToList("Method", "Μέθοδος");
			addToList("Delete on success", "Διαγραφή μετά από επιτυχία");
			addToList("File already exists! Overwrite?", "Το αρχείο ήδη υπάρχει! Να ξαναγραφεί;");
			
		}

		private static void addToList(string s1, string s2)
		{
			// Each pair goes into both lists, so the same text can be looked up from either
			// language. SortedList.Add throws on a duplicate key, so repeating an English or a
			// Greek text in the constructor makes the class fail to initialise.
			MyStrings.strListEn.Add(s1, s2);
			MyStrings.strListGr.Add(s2, s1);
		}


		public static string getString(int langId, string key)
		{
			string ret;
			// Only langId 0 uses the Greek-keyed list, which turns Greek text into English. Any
			// other value turns English text into Greek.
			if(langId==0)
			{
				ret = (string) strListGr[key];
			}
			else
			{
				ret = (string) strListEn[key];
			}
			// Text with no entry comes back unchanged, so untranslated strings still show. A null
			// key is not covered, because the SortedList indexer throws on null.
			if(ret==null || ret == string.Empty)
			{
				ret=key;
			}
			return(ret);
		}

	}



}
