/*
 * Shows a license dialog for a host program while it borrows the caller's menu and toolbar, and
 * returns the result of the dialog's Validate call. Both show_form overloads go through
 * inner_show_form, and the static field lets UpdateLanguage reach the dialog only while it is
 * open.
 */
using System;

namespace com.bratanix
{
	public class cOF_LICENSE
	{
		/// <summary>
		/// Set only inside inner_show_form; at any other time it is null.
		/// </summary>
		static private LicForm f1;
		static public void UpdateLanguage(int lang)
		{
			if (f1 == null) return;
			f1.UpdateLanguage(lang);
		}
		static public cOF_LICRET show_form(
			bool always, 
			int lang, 
			string program_name, 
			string version_str,
			System.Windows.Forms.MainMenu mm1,
			System.Windows.Forms.ToolBar tb)
		{
			return inner_show_form(always, lang, program_name, version_str, mm1, tb, null, null);
		}
		static public cOF_LICRET show_form(
			bool always, 
			int lang, 
			string program_name, 
			string version_str,
			System.Windows.Forms.MainMenu mm1,
			System.Windows.Forms.ToolBar tb,
			EventHandler load_delegate,
			EventHandler save_delegate)
		{
			return inner_show_form(always, lang, program_name, version_str, mm1, tb, load_delegate, save_delegate);
		}
		static private cOF_LICRET inner_show_form(
			bool always, 
			int lang, 
			string program_name, 
			string version_str,
			System.Windows.Forms.MainMenu mm1,
			System.Windows.Forms.ToolBar tb,
			EventHandler load_delegate,
			EventHandler save_delegate)
		{
			cOF_LICRET ret;
			System.Windows.Forms.Control parent = null;
			System.Windows.Forms.ImageList imagelist = null;
			
			if (tb != null) 
			{
				parent = tb.Parent;
				imagelist = tb.ImageList;
			}
			
			f1 = new LicForm(lang);
			f1.UpdateLanguage();

			// With no menu passed in, the dialog gets an empty one.
			if (mm1 == null) f1.Menu = new System.Windows.Forms.MainMenu();
			else f1.Menu = mm1;
			if (tb != null) 
			{
				// The image list is detached around each move of the toolbar and then put back.
				tb.ImageList = null;
				f1.Controls.Add(tb);
				tb.ImageList = imagelist;
			}

			f1.textBoxProg.Text = program_name;
			f1.textBoxVer.Text = version_str;
			ret = f1.Validate(always, load_delegate, save_delegate);
			// A toolbar that had no parent stays on the dialog.
			if (parent != null) 
			{
				tb.ImageList = null;
				parent.Controls.Add(tb);
				tb.ImageList = imagelist;
			}
			
			// Menu is detached before Dispose, and f1 is cleared so that UpdateLanguage does
			// nothing again.
			f1.Menu = null;
			f1.Dispose();
			f1 = null;
			System.GC.Collect();
			return ret;
		}
	}
}
